/*
 * String extensions that swap line breaks for HTML break tags and back, put spaces between
 * camel-case words, and wrap string.Format.
 */
using System;
using System.Text.RegularExpressions;

namespace FentaDex.TypeCasting
{
    public static class String
    {
        /// <summary>
        /// This zero-width split happens before each uppercase letter that is not first, so
        /// "OrderTotal" becomes "Order Total" and "ABC" becomes "A B C".
        /// </summary>
        private static readonly Regex _camelCaseSplitter = new Regex("(?<!^)(?=[A-Z])", RegexOptions.Compiled);

        public static string ReplaceNewLine(this string s)
        {
            // Null, empty or whitespace-only input returns "". Only Environment.NewLine is
            // replaced, so a lone "\n" on Windows stays as it is.
            if (string.IsNullOrWhiteSpace(s)) return "";

            return s.Replace(Environment.NewLine, "<br/>");
        }

        public static string ReplaceHtmlBreak(this string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "";

            return s.Replace("<br/>", Environment.NewLine);
        }

        public static string SplitCamelCase(this string input)
        {
            return string.Join(" ", _camelCaseSplitter.Split(input));
        }

        public static string FormatString(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
