using System;
using System.Linq;
using System.Text;

namespace FentaDex.TypeCasting
{
    public static class Hex
    {
        /// <summary>Converts a string to hexadecimal.</summary>
        /// <param name="plainText">string to convert</param>
        /// <returns>hex string</returns>
        public static string ConvertStringToHex(this string plainText)
        {
            return plainText.Aggregate("", (current, t) => current + Convert.ToByte(t).ToString("x2"));
        }
        /// <summary>converts a hexadecimal string to a string</summary>
        /// <param name="hexText">hexadecimal string</param>
        /// <returns>string</returns>
        public static string ConvertHexToString(this string hexText)
        {
            // split the string in 2 chars (1 byte) long strings.
            // convert each 2 digit hex string into decimal.
            // convert the decimal value into Unicode (char).
            var strValue = "";
            for (int i = 0; i < hexText.Length; i = i + 2)
                strValue = strValue + (Convert.ToChar(Convert.ToUInt32(hexText.Substring(i, 2), 16))).ToString();
            return strValue;
        }

        public static string BytesToHex(this byte[] toConvert)
        {
            // Convert the byte array to hexadecimal string.
            StringBuilder sb = new StringBuilder(toConvert.Length * 2);
            foreach (byte b in toConvert)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
