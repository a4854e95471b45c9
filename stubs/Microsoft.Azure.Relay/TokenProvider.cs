// Stand-in for Microsoft.Azure.Relay (not served): Shared Access Signature tokens, signed locally as the package does.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Azure.Relay
{
    public class TokenProvider
    {
        private readonly string _keyName;
        private readonly string _key;

        private TokenProvider(string keyName, string key)
        {
            _keyName = keyName;
            _key = key;
        }

        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string keyName, string sharedAccessKey)
        {
            if (string.IsNullOrEmpty(keyName)) throw new ArgumentNullException(nameof(keyName));
            if (string.IsNullOrEmpty(sharedAccessKey)) throw new ArgumentNullException(nameof(sharedAccessKey));
            return new TokenProvider(keyName, sharedAccessKey);
        }

        public Task<SecurityToken> GetTokenAsync(string audience, TimeSpan validFor)
        {
            var expiry = ((long)(DateTime.UtcNow.Add(validFor) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
            var resource = WebUtility.UrlEncode(audience);
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_key));
            var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(resource + "\n" + expiry)));
            return Task.FromResult(new SecurityToken(
                $"SharedAccessSignature sr={resource}&sig={WebUtility.UrlEncode(signature)}&se={expiry}&skn={WebUtility.UrlEncode(_keyName)}"));
        }
    }

    /// <summary>
    /// This stub's token keeps only TokenString; the library's SecurityToken also gives Audience
    /// and ExpiresAtUtc.
    /// </summary>
    public class SecurityToken
    {
        public SecurityToken(string tokenString) => TokenString = tokenString;

        public string TokenString { get; }
    }
}
