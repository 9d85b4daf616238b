/*
 * Wraps one SQL Server connection, opened by the constructor and closed by Dispose, with at most
 * one transaction at a time. BeginTransaction stores the transaction, and GetDataReader attaches
 * it to every command it runs. Commit or Rollback then clear it, so later commands run outside any
 * transaction.
 */
using System;
using System.Data.SqlClient;

namespace TBLib
{
    // TBDBSQL: one open SQL Server connection, with its transaction
    public class TBDBSQL : IDisposable
    {
        public SqlConnection SQLDBConnection { get; private set; }
        public SqlTransaction SQLDBTransaction { get; private set; }
        public bool WriteSQLLog { get; set; } = true;

        public TBDBSQL(string connectionString)
        {
            SQLDBConnection = new SqlConnection(connectionString);
            SQLDBConnection.Open();
        }

        public void BeginTransaction()
        {
            SQLDBTransaction = SQLDBConnection.BeginTransaction();
        }

        public void Commit()
        {
            // Needs a prior BeginTransaction: unlike Rollback, there is no null check here.
            SQLDBTransaction.Commit();
            SQLDBTransaction = null;
        }

        public void Rollback()
        {
            if (SQLDBTransaction == null) return;
            SQLDBTransaction.Rollback();
            SQLDBTransaction = null;
        }

        // GetDataReader: runs the SQL, inside the open transaction if there is one
        public SqlDataReader GetDataReader(string sql)
        {
            if (WriteSQLLog) TBLog.AddSQLLog(sql);
            SqlCommand cmd = new SqlCommand(sql, SQLDBConnection, SQLDBTransaction);
            return cmd.ExecuteReader();
        }

        public void Dispose()
        {
            SQLDBConnection.Dispose();
        }
    }//TBDBSQL
}
