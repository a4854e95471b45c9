/*
 * Finds a key in a semicolon-separated key=value string, matching the key case-insensitively. The
 * first match wins, and a blank input or missing key gives an empty string.
 */
using System;
using System.Security.Cryptography;

namespace Gallerel.Libraries.Utils.Extensions
{
    public static class StringExtension
    {
        public static string GetServiceBusRelayAuthenticationValue(this string xApiKey, string key)
        {
            if (!string.IsNullOrWhiteSpace(xApiKey))
            {
                var items = xApiKey.Split(';');

                foreach (var item in items)
                {
                    // Splitting into at most two parts keeps any '=' inside the value, so
                    // "sig=a=b" yields "a=b".
                    if (item.ToLower().StartsWith(key.ToLower() + "="))
                        return item.Split(new[] { '=' }, 2)[1];
                }
            }

            return string.Empty;
        }
    }
}
