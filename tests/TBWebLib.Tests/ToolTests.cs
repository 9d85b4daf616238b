/*
 * Checks the shared helpers. ExcelTool's cell writers are round-tripped through a saved workbook,
 * and its column references and number parse errors are tested too. It also checks SearchString's
 * filter text, TBFormat's rules for blank zero and minimum values, and TBQty's big/small unit
 * display.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using ClosedXML.Excel;
using TBWebLib.Extensions;
using Xunit;

namespace TBWebLib.Tests
{
    public class ToolTests
    {
        [Fact]
        public void ExcelCellsAreWrittenAndReadBack()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (XLWorkbook wb = new XLWorkbook())
            {
                IXLWorksheet ws = wb.AddWorksheet("Items");
                // A zero written as a number reads back as an empty string but stays
                // right-aligned.
                ExcelTool.SetCellNumber(ws.Cell(ExcelTool.ToExcelRef(1, 1)), 0M);
                ExcelTool.SetCellNumberStr(ws.Cell("B1"), "1,234.5");
                // The decimal count picks the number format's places, and negatives show red in
                // parentheses.
                ExcelTool.SetCellNumberTBQty(ws.Cell("C1"), 2.01M, 2);
                ExcelTool.SetCellNumberTBQtyStr(ws.Cell("D1"), "7", 3);
                // Written as text, so the leading zeros survive instead of being turned into a
                // number.
                ExcelTool.SetCellText(ws.Cell("E1"), "00123");
                ExcelTool.SetCellDate(ws.Cell("F1"), new DateTime(2026, 12, 14));
                wb.SaveAs(file);
            }
            // Reopening the file from disk means the checks see what was actually saved.
            using (XLWorkbook wb = new XLWorkbook(file))
            {
                IXLWorksheet ws = wb.Worksheet(1);
                Assert.Equal("", ws.Cell("A1").GetString());
                Assert.Equal(XLAlignmentHorizontalValues.Right, ws.Cell("A1").Style.Alignment.Horizontal);
                Assert.Equal(1234.5, ws.Cell("B1").GetDouble());
                Assert.Equal("#,##0.00;[Red](#,##0.00)", ws.Cell("C1").Style.NumberFormat.Format);
                Assert.Equal("#,##0.000;[Red](#,##0.000)", ws.Cell("D1").Style.NumberFormat.Format);
                Assert.Equal(XLDataType.Text, ws.Cell("E1").DataType);
                Assert.Equal("00123", ws.Cell("E1").GetString());
                Assert.Equal(new DateTime(2026, 12, 14), ws.Cell("F1").GetDateTime());
                Assert.Equal("dd-MM-yyyy", ws.Cell("F1").Style.DateFormat.Format);
            }
            File.Delete(file);
        }

        [Fact]
        public void ExcelRefsAndBadNumbers()
        {
            // Columns go past Z into two letters: 27 is AA, and 53 (2×26+1) is BA.
            Assert.Equal("Z3", ExcelTool.ToExcelRef(3, 26));
            Assert.Equal("AA3", ExcelTool.ToExcelRef(3, 27));
            Assert.Equal("BA10", ExcelTool.ToExcelRef(10, 53));
            using (XLWorkbook wb = new XLWorkbook())
            {
                IXLCell cell = wb.AddWorksheet("Items").Cell("A1");
                // A value that won't parse throws with a message that starts with the input and "
                // --> ".
                Exception ex = Assert.ThrowsAny<Exception>(() => ExcelTool.SetCellNumberStr(cell, "12x"));
                Assert.StartsWith("12x --> ", ex.Message);
                ex = Assert.ThrowsAny<Exception>(() => ExcelTool.SetCellNumberTBQtyStr(cell, "abc"));
                Assert.StartsWith("abc --> ", ex.Message);
            }
        }

        [Fact]
        public void SearchStringMakesFilter()
        {
            // The term is trimmed and single quotes are doubled. It is wrapped in N'%…%', and one
            // like clause is made per field, joined with or.
            Assert.Equal("code like N'%O''Neil%' or name like N'%O''Neil%'", SearchString.Make(" O'Neil ", "code,name"));
            Assert.Equal("code like N'%x%'", SearchString.Make("x", new ArrayList { "code" }));
            // A blank term, an empty field string or an empty field list all give an empty filter.
            Assert.Equal("", SearchString.Make("  ", "code"));
            Assert.Equal("", SearchString.Make("x", ""));
            Assert.Equal("", SearchString.Make("x", new ArrayList()));
        }

        [Fact]
        public void FormatsShowValuesAndBlanks()
        {
            // The default format has thousands separators and two decimals, and zero shows as
            // blank.
            Assert.Equal("1,234.50", TBFormat.FormatNumber(1234.5M));
            Assert.Equal("1234.5", TBFormat.FormatNumber(1234.5M, "0.0"));
            Assert.Equal("", TBFormat.FormatNumber(0M));
            DateTime date = new DateTime(2026, 3, 4, 5, 6, 7);
            Assert.Equal("04-03-2026", TBFormat.FormatDate(date));
            Assert.Equal("2026/03/04", TBFormat.FormatDate(date, "yyyy/MM/dd", CultureInfo.InvariantCulture));
            Assert.Equal("04-03-2026 05:06:07", TBFormat.FormatDateTime(date));
            // DateTime.MinValue is treated as no date and shows blank.
            Assert.Equal("", TBFormat.FormatDate(DateTime.MinValue));
            Assert.Equal("", TBFormat.FormatDateTime(DateTime.MinValue));
        }

        [Fact]
        public void QuantitiesShowBigAndSmallUnits()
        {
            // With 25 units in packs of 12, that is 2 packs and 1 left over, shown as 2.01. The
            // sign carries over to negatives.
            Assert.Equal(2.01M, TBQty.ToShowQty(25M, 12M));
            Assert.Equal(-2.01M, TBQty.ToShowQty(-25M, 12M));
            Assert.Equal(0M, TBQty.ToShowQty(0M, 12M));
            Assert.Equal("10.05", TBQty.ToShowQtyStr(125M, 12M));
            // With 1205 units in packs of 100, that is 12 packs and 5 left over. The remainder
            // takes three places here, as against two for a pack of 12.
            Assert.Equal("-12.005", TBQty.ToShowQtyStr(-1205M, 100M));
            Assert.Equal("", TBQty.ToShowQtyStr(0M, 12M));
        }
    }//ToolTests
}
