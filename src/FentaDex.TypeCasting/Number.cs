/*
 * Extension methods that turn any object into a number by parsing its ToString() text, plus a
 * currency formatter. IsNumeric returns false for null, while the parse helpers throw on null or
 * unparsable text.
 */
using System;
using System.Globalization;

namespace FentaDex.TypeCasting
{
    public static class Number
    {
        public static bool IsNumeric(this object testObject)
        {
            var isNumber = false;
            if (testObject != null)
            {
                // This check uses the invariant culture with NumberStyles.Any, but the parse
                // methods below use the current culture and default styles. So a true result here
                // does not promise that they will succeed.
                isNumber = double.TryParse(Convert.ToString(testObject),
                    NumberStyles.Any,
                    NumberFormatInfo.InvariantInfo,
                    out _);
            }

            return isNumber;
        }

        public static decimal ToDecimal(this object testObject)
        {
            return decimal.Parse(testObject.ToString());
        }

        public static decimal? ToDecimalOrNull(this object testObject)
        {
            // Only an exactly empty string gives null. Whitespace-only text still reaches
            // decimal.Parse and throws.
            if (testObject.ToString() == "") return null;

            return decimal.Parse(testObject.ToString());
        }

        public static int ToInt(this object testObject)
        {
            return int.Parse(testObject.ToString());
        }

        public static long ToInt64(this object testObject)
        {
            return long.Parse(testObject.ToString());
        }
        public static double ToDouble(this object testObject)
        {
            return double.Parse(testObject.ToString());
        }

        public static string FormatCurrency(this decimal inputDecimal)
        {
            // Uses the current culture's currency pattern, for example 1234.5 becomes "$1,234.50"
            // under en-US.
            return string.Format("{0:C}", inputDecimal);
        }
    }
}
