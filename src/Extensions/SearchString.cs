/*
 * Builds the body of a SQL WHERE filter that matches one search term against several columns. Each
 * column gets a "like N'%term%'" clause, and the clauses are joined with "or". Blank input returns
 * an empty string so that callers can skip filtering.
 */
using System;
using System.Collections;
using TBLib;

namespace TBWebLib.Extensions
{
    public static class SearchString
    {
        /// <summary>
        /// Columns come as one comma-separated string and are used exactly as split, spaces
        /// included. For example, Make(" O'Neil ", "name,code") gives "name like N'%O''Neil%' or
        /// code like N'%O''Neil%'".
        /// </summary>
        public static string Make(string searchValue,string searchColumn)
        {
            if (string.IsNullOrWhiteSpace(searchValue) || string.IsNullOrEmpty(searchColumn)) return "";

            searchValue = searchValue.Trim();
            // Trimming happens before the quote doubling, so outer spaces never reach the LIKE
            // pattern and each quote stays inside the literal.
            searchValue = searchValue.Replace("'", "''");

            String S = "";
            foreach(string col in searchColumn.Split(','))
            {
                if (S.Length > 0) S += " or ";
                S += col + " like N'%" + searchValue + "%'";
            }
                       
            return S;
        }

        /// <summary>
        /// This overload takes the columns as a list instead; every element is cast to string as
        /// the loop reads it.
        /// </summary>
        public static string Make(string searchValue, ArrayList searchColumn)
        {
            if (string.IsNullOrWhiteSpace(searchValue) || searchColumn.Count==0) return "";

            searchValue = searchValue.Trim();
            searchValue = searchValue.Replace("'", "''");

            String S = "";
            foreach (string col in searchColumn)
            {
                if (S.Length > 0) S += " or ";
                S += col + " like N'%" + searchValue + "%'";
            }

            return S;
        }
    }//class
}
