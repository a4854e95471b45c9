/*
 * Extension helpers that skip null values when adding to lists and dictionaries, and that convert
 * message bytes by encoding name. The text decoder matches a fixed set of display names and falls
 * back to UTF-8. The byte converter passes the name straight to Encoding.GetEncoding and treats
 * its input as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;

namespace Gallerel.MonitoringAgent.IBMMQ.Extensions
{
    public static class Extensions
    {
        public static void AddIfNotNull<T>(this List<T> list, T value) where T : class
        {
            if (value != null)
            {
                list.Add(value);
            }
        }

        /// <summary>
        /// Only the value is checked, so a duplicate key still throws from Dictionary.Add.
        /// </summary>
        public static void AddIfNotNull<T, U>(this Dictionary<T, U> dic, T key, U value) where U : class
        {
            if (value != null)
            {
                dic.Add(key, value);
            }
        }
    }

    public static class StringsExtensions
    {
        private static readonly ILog _log = LogManager.GetLogger(nameof(StringsExtensions));

        public static string EncodeTo(this byte[] message, string encoding)
        {
            if (string.IsNullOrEmpty(encoding))
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            // Names must match exactly, including case, so any other name, such as "utf-8" or
            // "IBM037", is decoded as UTF-8.
            switch (encoding)
            {
                case "ISO-8859-1":
                    return Encoding.GetEncoding("ISO-8859-1").GetString(message);
                case "Windows-1252":
                    return Encoding.GetEncoding("Windows-1252").GetString(message);
                case "EBCDIC (IBM037)":
                    return Encoding.GetEncoding("IBM037").GetString(message);
                case "UTF-16":
                    return Encoding.Unicode.GetString(message);
                case "ASCII":
                    return Encoding.ASCII.GetString(message);
                default:
                    return Encoding.UTF8.GetString(message);
            }
        }

        public static byte[] ConvertEncodeTo(this byte[] message, string encoding)
        {
            if (string.IsNullOrEmpty(encoding))
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            try
            {
                // Failures, such as an unknown encoding name, are logged and then rethrown with
                // their original stack trace.
                return Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(encoding), message);
            }
            catch (Exception ex)
            {
                _log.Error("Encountered error while trying to convert encoding for message byte array.", ex);
                throw;
            }
        }
    }
}
