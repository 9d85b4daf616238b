/*
 * Helpers for writing worksheet cells with ClosedXML. ToExcelRef turns a one-based row and column
 * into an A1-style reference. The SetCell methods write numbers, parsed number strings, dates and
 * text with fixed types and styles. All numeric setters leave the cell empty for zero, right-align
 * it, and show negatives red in parentheses. The Str variants strip thousands commas and parse the
 * text first.
 */
using System;
using ClosedXML.Excel;
using TBLib;

namespace TBWebLib.Extensions
{
    public class ExcelTool
    {
        private const string ABCText = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Maps a zero-based index 0 to 25 onto A to Z and returns '\0' for any index above 25.
        /// </summary>
        private static Char ToChar(int nColumn)
        {
            char c = '\0';
            if (nColumn <= 25)
            {
                c = ABCText[nColumn];
            }
            return c;
        }
        /// <summary>
        /// Expects a one-based column. Trace for column 28, row 5: nCol becomes 27, which is above
        /// 25, so n = 27/26 = 1 and "A" is added. nCol then drops to 1, the next pass adds "B", and
        /// the result is "AB5".
        /// </summary>
        public static string ToExcelRef(int nRow, int nCol)
        {
            string s = "";
            nCol--;     //Set to Zero-base index
            int n = 0;
            do
            {
                if (nCol <= 25)       //0-25
                {
                    s += ToChar(nCol);
                    break;
                }

                // nCol/26 is integer division, so n is the number of whole 26-letter blocks; that
                // count picks the leading letter and is taken off nCol.
                n = (int)Math.Ceiling((double)(nCol / 26));
                if (n <= 0)
                {
                    s += ToChar(n);
                    break;
                }

                s += ToChar(n - 1);
                nCol -= (n * 26);
            } while (n > 0);
            return s + nRow;
        }//ToExcelRef

        // SetCellNumber
        public static void SetCellNumber(IXLCell c, decimal value)
        {
            // Zero is written as an empty string, so zero amounts appear as blank cells instead of
            // 0.00.
            if (value == 0.0M)
            {
                c.Value = "";
            }
            else
            {
                c.Value = value;
            }
            c.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            c.Style.NumberFormat.NumberFormatId = (int)XLPredefinedFormat.Number.Precision2WithSeparatorAndParensRed;        //"#,##0.00;[Red](#,##0.00)";
        }

        // SetCellNumberStr
        public static void SetCellNumberStr(IXLCell c, string value)
        {
            decimal amt = 0.0M;
            try
            {
                // Commas are removed before parsing, so "1,234.50" becomes 1234.50. Null or empty
                // input counts as zero, and parsing uses the current culture.
                amt = (String.IsNullOrEmpty(value) == true) ? 0.0M : decimal.Parse(value.Replace(",", ""));
            }
            catch (Exception ex)
            {
                // A parse failure is rethrown as a new Exception whose message begins with the raw
                // input, so the bad cell text shows in the error.
                throw new Exception(value + " --> " + ex.Message);
            }

            if (amt == 0.0M)
            {
                c.Value = "";
            }
            else
            {
                c.Value = amt;
            }
            c.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            c.Style.NumberFormat.NumberFormatId = (int)XLPredefinedFormat.Number.Precision2WithSeparatorAndParensRed;        //"#,##0.00;[Red](#,##0.00)";
        }

        // SetCellNumberTBQty
        public static void SetCellNumberTBQty(IXLCell c, decimal value, int afterDecimal = 1)
        {
            if (value == 0.0M)
            {
                c.Value = "";
            }
            else
            {
                c.Value = value;
            }

            // afterDecimal sets the number of zeros after the point; the default of 1 gives the
            // format "#,##0.0;[Red](#,##0.0)".
            string strDC = (new String('0', afterDecimal));
            c.DataType = XLDataType.Number;
            c.Style.NumberFormat.Format = "#,##0." + strDC + ";[Red](#,##0." + strDC + ")";
            c.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }// SetCellNumberTBQty

        // SetCellNumberTBQtyStr
        public static void SetCellNumberTBQtyStr(IXLCell c, string value, int afterDecimal = 1)
        {
            decimal amt = 0.0M;
            try
            {
                // Parsing here follows the same rules as SetCellNumberStr: commas are stripped,
                // and empty input counts as zero.
                amt = (String.IsNullOrEmpty(value) == true) ? 0.0M : decimal.Parse(value.Replace(",", ""));
            }
            catch (Exception ex)
            {
                throw new Exception(value + " --> " + ex.Message);
            }

            if (amt == 0.0M)
            {
                c.Value = "";
            }
            else
            {
                c.Value = amt;
            }

            string strDC = (new String('0', afterDecimal));
            c.DataType = XLDataType.Number;
            c.Style.NumberFormat.Format = "#,##0." + strDC + ";[Red](#,##0." + strDC + ")";
            c.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }// SetCellNumberTBQtyStr
       
        // SetCellText
        public static void SetCellText(IXLCell c, string value)
        {
            // A leading apostrophe is added to the value and the cell type is forced to Text; a
            // null value leaves just the apostrophe.
            c.Value = ("'" + value);
            c.DataType = XLDataType.Text;
        }
        // SetCellDate
        public static void SetCellDate(IXLCell c, DateTime value, string format = null)
        {
            c.Value = value;
            c.DataType = XLDataType.DateTime;
            // Without a format, dates show as day-month-year, for example 05-03-2024.
            c.Style.DateFormat.Format = format ?? "dd-MM-yyyy";
        }
    }//ExcelTool
}
