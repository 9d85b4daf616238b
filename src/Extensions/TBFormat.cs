/*
 * Formats numbers and dates for display and returns an empty string for the "no value" markers,
 * zero and DateTime.MinValue. Each method fills in a default pattern and culture when none is
 * given: numbers use the invariant culture, and dates use "en".
 */
using System;
using System.Globalization;

namespace TBWebLib.Extensions
{
    public class TBFormat
    {
        /// <summary>
        /// With the defaults, 1234.5 becomes "1,234.50". Zero always returns "", whatever format
        /// was passed.
        /// </summary>
        public static string FormatNumber(decimal value, 
            string format = "",
            CultureInfo cul = null)
        {
            string dfm = string.IsNullOrEmpty(format) ? "#,0.00": format;
            if (value == 0.0M) return "";
                
            return value.ToString(dfm, 
                cul == null ? System.Globalization.CultureInfo.InvariantCulture:cul);
        }

        public static string FormatDate( DateTime value,
            string format = "",
            CultureInfo cul = null)
        {
            string dfm = string.IsNullOrEmpty(format) ? "dd-MM-yyyy" : format;
            // DateTime.MinValue is treated as an unset date and shown blank.
            if (value == DateTime.MinValue) return "";

            return value.ToString(dfm,
                cul == null ? System.Globalization.CultureInfo.CreateSpecificCulture("en") : cul);
        }

        public static string FormatDateTime(DateTime value, 
            string format = "",
            CultureInfo cul = null)
        {
            // The default pattern matches the timestamp text that BasePageModelEx.SetBasicInfo()
            // writes for LastEditDate.
            string dfm = string.IsNullOrEmpty(format) ? "dd-MM-yyyy HH:mm:ss" : format;
            if (value == DateTime.MinValue) return "";

            return value.ToString(dfm,
                cul == null ? System.Globalization.CultureInfo.CreateSpecificCulture("en") : cul);
        }

    }//class TBFormat
}
