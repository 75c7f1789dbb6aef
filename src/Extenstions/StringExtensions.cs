/*
 * String helpers: one drops nulls from a sequence, and the other decodes URL-safe base64 text to a
 * UTF-8 string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LantaVia.Extenstions
{
    public static class StringExtensions
    {
        public static IEnumerable<string> TrimNulls(this IEnumerable<string> source)
            => source.Where(s => s != null);

        public static string UrlSafeBase64Decode(string encoded)
        {
            string base64 = encoded.Replace('-', '+').Replace('_', '/');
            // Base64 needs a length divisible by four. A remainder of 2 gets two pad characters (6
            // becomes 8), 3 gets one, and 1 can never be valid.
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
                case 1: throw new FormatException("Invalid base64 string length.");
            }
            var bytes = Convert.FromBase64String(base64);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }
}
