using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace TBLib
{
    // TBMakeSQL: an insert of one record, its values sent as parameters
    public class TBMakeSQL
    {
        private readonly string tableName;
        private readonly List<string> columns = new List<string>();
        private readonly List<string> values = new List<string>();
        private readonly List<SqlParameter> parameters = new List<SqlParameter>();

        public TBMakeSQL(string tableName)
        {
            this.tableName = tableName;
        }

        // Add: an SQL expression, such as getdate(), written as it is
        public void Add(string column, string sqlExpression)
        {
            columns.Add(column);
            values.Add(sqlExpression);
        }

        // Add: a value, sent as a parameter of that type
        public void Add(string column, object value, TBDBType dbType)
        {
            string name = "@p" + parameters.Count;
            columns.Add(column);
            values.Add(name);
            parameters.Add(new SqlParameter(name, (SqlDbType)dbType) { Value = value ?? DBNull.Value });
        }

        public async Task<int> ExecuteInsertAsync(SqlConnection connection, SqlTransaction transaction)
        {
            string sql = "insert into " + tableName + " (" + string.Join(",", columns) +
                ") values (" + string.Join(",", values) + ")";
            using (SqlCommand cmd = new SqlCommand(sql, connection, transaction))
            {
                cmd.Parameters.AddRange(parameters.ToArray());
                return await cmd.ExecuteNonQueryAsync();
            }
        }//ExecuteInsertAsync
    }//TBMakeSQL
}
