// The stand-in for SQL Server (see TdsServer.cs):
// dotnet run --project stubs/SqlServerStub -- PORT DBFILE [SQLFILE...]
using System;
using System.IO;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStub PORT DBFILE [SQLFILE...]");
                Environment.Exit(2);
            }

            TdsServer server = new TdsServer(args[1]);
            for (int i = 2; i < args.Length; i++)
            {
                try
                {
                    server.RunScript(File.ReadAllText(args[i]));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(args[i] + ": " + ex.Message);
                }
            }
            server.Start(int.Parse(args[0]));
            Console.WriteLine("SQL Server stand-in listens on 127.0.0.1," + server.Port + " with " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }//Main
    }//Program
}
