/*
 * Converts a quantity held in base units into a display figure of whole packs and leftover units,
 * using a pack size called showUnitRate. The leftover is written after the decimal point, padded
 * to as many digits as the rate has. ToShowQty returns this as a decimal, and ToShowQtyStr formats
 * it through TBFormat.FormatNumber. The sign is removed before the split and put back after it.
 */
using System;
using System.Globalization;

namespace TBWebLib.Extensions
{
    public class TBQty
    {

        public static decimal ToShowQty(decimal value, decimal showUnitRate = 1.0M)
        {
            bool minus = false;
            if (value < 0)
            {
                minus = true;
                value = decimal.Negate(value);
            }

            // dBase is the digit count of the rounded rate, for example 2 for 12, and sets the
            // width of the leftover part.
            int dBase = Convert.ToInt32(showUnitRate).ToString("D").Length;
            // Zero values and a zero rate skip the split, so the value comes back unchanged.
            if (value > 0 && showUnitRate != 0.0M)
            {
                // Worked example with value 27 and rate 12: the whole part is floor(27/12) = 2 and
                // the leftover is 27 - 24 = 3, padded to "03". The result is 2.03, meaning 2 packs
                // and 3 units.
                decimal iQty1 = decimal.Floor(value / showUnitRate);
                string sQty2 = Convert.ToInt32(value - (iQty1 * showUnitRate)).ToString("D");
                value = decimal.Parse(Convert.ToInt64(iQty1).ToString("D") + "." + (sQty2.PadLeft(dBase, '0')));
            }

            if (minus == true)
            {
                value = decimal.Negate(value);
            }

            return value;
        }
        public static string ToShowQtyStr(decimal value, decimal showUnitRate = 1.0M,
            string format = "",
            CultureInfo cul = null)
        {
            bool minus = false;
            if (value < 0)
            {
                minus = true;
                value = decimal.Negate(value);
            }

            int dBase = Convert.ToInt32(showUnitRate).ToString("D").Length;
            string fStr = "#,0.";
            if (value > 0 && showUnitRate != 0.0M)
            {
                decimal iQty1 = decimal.Floor(value / showUnitRate);
                string sQty2 = Convert.ToInt32(value - (iQty1 * showUnitRate)).ToString("D");
                // The format gets one zero per leftover digit; rate 12 gives "#,0.00", so 2.03 is
                // shown as "2.03".
                fStr += new string('0', dBase);
                value = decimal.Parse(Convert.ToInt64(iQty1).ToString("D") + "." + (sQty2.PadLeft(dBase, '0')));
            }

            if (minus == true)
            {
                value = decimal.Negate(value);
            }
            // The display goes through FormatNumber, so a zero quantity comes back as an empty
            // string.
            return TBFormat.FormatNumber(value, fStr, cul);
        }

    }//class
}
