using System;
using System.IO;

namespace TBLib
{
    // TBLog: daily log files in the logs folder under the program's base directory
    public static class TBLog
    {
        private static readonly object FileLock = new object();

        public static void AddErrLog(string text)
        {
            AddLog("err", text);
        }

        public static void AddSQLLog(string text)
        {
            AddLog("sql", text);
        }

        private static void AddLog(string kind, string text)
        {
            try
            {
                string path = Path.Combine(AppContext.BaseDirectory, "logs");
                Directory.CreateDirectory(path);
                DateTime now = DateTime.Now;
                lock (FileLock)
                {
                    File.AppendAllText(Path.Combine(path, kind + now.ToString("yyyyMMdd") + ".log"),
                        now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // a log must never stop its caller
            }
        }//AddLog
    }//TBLog
}
