using System;
using System.Text;

namespace FentaDex.TypeCasting
{
    public static class Hex
    {
        /// <summary>Converts a string to hexadecimal, two digits for each of its UTF-8 bytes.</summary>
        /// <param name="plainText">string to convert</param>
        /// <returns>hex string</returns>
        public static string ConvertStringToHex(this string plainText)
        {
            // Output is lowercase, e.g. "A" becomes "41".
            return Encoding.UTF8.GetBytes(plainText).BytesToHex();
        }
        /// <summary>converts a hexadecimal string to a string</summary>
        /// <param name="hexText">hexadecimal string</param>
        /// <returns>string</returns>
        public static string ConvertHexToString(this string hexText)
        {
            // split the string in 2 chars (1 byte) long strings.
            // convert each 2 digit hex string into a byte.
            // decode the bytes as UTF-8.
            var bytes = new byte[hexText.Length / 2];
            // Input of odd length throws when Substring reaches the last single character. Non-hex
            // characters throw FormatException.
            for (int i = 0; i < hexText.Length; i = i + 2)
                bytes[i / 2] = Convert.ToByte(hexText.Substring(i, 2), 16);
            return Encoding.UTF8.GetString(bytes);
        }

        public static string BytesToHex(this byte[] toConvert)
        {
            // Convert the byte array to hexadecimal string.
            StringBuilder sb = new StringBuilder(toConvert.Length * 2);
            // Two lowercase digits per byte with a leading zero, e.g. {0x0A, 0xFF} gives "0aff".
            // An empty array gives "".
            foreach (byte b in toConvert)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
