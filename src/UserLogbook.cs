/*
 * Writes user activity records to a Userlogbook table. Its connection strings are static, so one
 * PrepareLogBook call at startup sets them for the whole process. Until then LogDB is empty and
 * AddLogAsync returns without writing. Each entry is inserted in its own transaction. A failure is
 * rolled back and only logged, so a logging error never reaches the page that called it.
 */
using System;
using System.Threading.Tasks;
using System.Data.SqlClient;

using TBLib;

namespace TBWebLib
{
    // UserLogbook
    public class UserLogbook
    {
        /// <summary>
        /// These are shared by every caller in the process, and PrepareLogBook must run before
        /// entries are written.
        /// </summary>
        public static string LogDB { get; set; }
        public static string WorkingDB { get; set; }

        // PrepareLogBook
        public static void PrepareLogBook(string dbConnectionString, string dbDefConnectionString)
        {
            LogDB = dbConnectionString;
            WorkingDB = dbDefConnectionString;
        }

        // AddLogAsync
        public static async Task AddLogAsync(LogData? logData)
        {
            if (string.IsNullOrEmpty(LogDB)) return;
            if (logData == null) return;

            LogData logRec = (LogData)logData;
            using (TBDBSQL dbSQL = new TBDBSQL(LogDB))
            {
                TBMakeSQL m = new TBMakeSQL("Userlogbook");

                dbSQL.WriteSQLLog = false;
                
                try
                {
                    // The insert runs in a transaction on the same TBDBSQL connection, and the
                    // connection and transaction objects are passed to ExecuteInsertAsync.
                    dbSQL.BeginTransaction();

                    m.Add("DataID", logRec.DataID,TBDBType.nvarchar);
                    m.Add("WorkType", logRec.WorkType, TBDBType.nvarchar);
                    // DataKey is passed with the nvarchar type; the -1 used for create entries
                    // goes through the same path.
                    m.Add("DataKey", logRec.DataKey, TBDBType.nvarchar);
                    m.Add("DataCode", logRec.DataCode, TBDBType.nvarchar);
                    m.Add("UserId", logRec.UserID, TBDBType.nvarchar);
                    m.Add("UserName", logRec.UserName, TBDBType.nvarchar);
                    m.Add("Remark", logRec.Remark, TBDBType.nvarchar);

                    await m.ExecuteInsertAsync(dbSQL.SQLDBConnection,dbSQL.SQLDBTransaction);
                    dbSQL.Commit();
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown, so callers such as BasePageModel.AddCreateLog
                    // always complete even when the entry is lost.
                    dbSQL.Rollback();
                    TBLog.AddErrLog("UserLogbook::AddLogAsync()-->" + ex.Message);
                }
            }//using

            if (string.IsNullOrEmpty(WorkingDB) == false)
            {
                using (TBDBSQL dbSQL = new TBDBSQL(WorkingDB))
                {

                }//using
            }//if (string.IsNullOrEmpty(WorkingDB) == false)
        }
    }//UserLogbook
}
