/*
 * Converts text to and from Base64, using UTF-8 unless another encoding is given, and cuts text at
 * a marker. The UTF-8 overloads only forward to the overloads that take an encoding, and parsing
 * reports failure through its return value instead of throwing.
 */
using System;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Extensions
{
    public static class StringExtensions
    {
        public static string ToBase64(this string text)
        {
            return ToBase64(text, System.Text.Encoding.UTF8);
        }

        public static string ToBase64(this string text, System.Text.Encoding encoding)
        {
            // Null or empty input comes back unchanged rather than encoded.
            if (string.IsNullOrEmpty(text))
                return text;

            var textAsBytes = encoding.GetBytes(text);
            return Convert.ToBase64String(textAsBytes);
        }

        public static bool TryParseBase64(this string text, out String decodedText)
        {
            return TryParseBase64(text, System.Text.Encoding.UTF8, out decodedText);
        }

        public static bool TryParseBase64(this string text, System.Text.Encoding encoding, out string decodedText)
        {
            // Empty input counts as failure but hands back the input itself, so the out value is
            // null or empty.
            if (string.IsNullOrEmpty(text))
            {
                decodedText = text;
                return false;
            }

            try
            {
                byte[] textAsBytes = Convert.FromBase64String(text);
                decodedText = encoding.GetString(textAsBytes);
                return true;
            }
            catch (Exception)
            {
                // Malformed Base64 and bytes the encoding cannot decode both end up here, with
                // null as the result.
                decodedText = null;
                return false;
            }
        }

        public static string GetUntil(this string text, string stopAt, bool lastOccurrence = false)
        {
            if (!String.IsNullOrWhiteSpace(text))
            {
                int charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);

                if (lastOccurrence)
                {
                    charLocation = text.LastIndexOf(stopAt, StringComparison.Ordinal);
                }

                // A marker that is not found (-1) or sits at position 0 falls through to the whole
                // trimmed text; "abc - def - ghi" with "-" gives "abc", or "abc - def" when the
                // last occurrence is asked for.
                if (charLocation > 0)
                {
                    return text.Substring(0, charLocation).Trim();
                }
            }

            return text?.Trim();
        }
    }
}
