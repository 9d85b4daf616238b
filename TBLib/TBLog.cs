using System;
using System.IO;

namespace TBLib
{
    // TBLog: daily log files in the logs folder under the program's base directory
    public static class TBLog
    {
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
                lock (typeof(TBLog))
                {
                    File.AppendAllText(Path.Combine(path, kind + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // a log must never stop its caller
            }
        }//AddLog
    }//TBLog
}
