/*
 * Builds a SharedAccessSignature header value. It computes an HMAC-SHA256 over the URL-encoded
 * resource URI and an expiry, keyed with the UTF-8 bytes of the shared key.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

using Flurl;

namespace Gallerel.Libraries.Api.Helpers
{
    public static class ServiceBusRelayHelper
    {
        public static string CreateToken(
            string resourceUri,
            string keyName,
            string key)
        {
            TimeSpan span = DateTime.UtcNow - new DateTime(0x7b2, 1, 1);
            int tokenTimeToLive = 0x93a80;

            // The expiry is the current whole-second count since the date built above, plus
            // tokenTimeToLive, so each call yields a later expiry.
            string expiry = Convert.ToString((int)span.TotalSeconds + tokenTimeToLive);

            string stringToSign = Url.Encode(resourceUri) + "\n" + expiry;

            string signature;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }

            var cultureInfo = CultureInfo.InvariantCulture;

            string skn = "SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}";

            // The Base64 signature is URL-encoded because it can contain '+', '/' and '='.
            return string.Format(cultureInfo, skn, Url.Encode(resourceUri), Url.Encode(signature), expiry, keyName);
        }
    }
}
