/*
 * Reads one named column of the reader's current row and maps database NULL to a default. Int
 * columns give 0 for NULL, and string and date columns give "". Dates come back as day-month-year
 * text with a 24-hour time.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;

namespace TBLib
{
    // TBDBSQLRow: a column of the current row, with DBNull as 0 or ""
    public static class TBDBSQLRow
    {
        public static int GetFieldValueInt(ref SqlDataReader dr, string column)
        {
            object value = dr[column];
            return value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public static string GetFieldValueString(ref SqlDataReader dr, string column)
        {
            object value = dr[column];
            return value == DBNull.Value ? "" : value.ToString();
        }

        public static string GetFieldValueDateTimeStr(ref SqlDataReader dr, string column)
        {
            object value = dr[column];
            // The fixed "en" culture keeps the ':' time separators the same on every server,
            // whatever the current culture is.
            return value == DBNull.Value ? "" : Convert.ToDateTime(value)
                .ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.CreateSpecificCulture("en"));
        }
    }//TBDBSQLRow
}
