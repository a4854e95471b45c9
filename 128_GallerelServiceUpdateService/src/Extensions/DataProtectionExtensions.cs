/*
 * Wraps strings with Windows DPAPI through ProtectedData at machine scope, returning Base64 text,
 * and reverses it. Protected text can be unprotected only on the same machine and with the same
 * entropy string, since the entropy is mixed into the encryption.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Gallerel.Service.UpdateService.Extensions
{
    public static class DataProtectionExtensions
    {
        public static string Protect(this string data, string optionalEntropy = null)
        {
            // Null or empty input is returned unchanged rather than encrypted.
            if (string.IsNullOrEmpty(data)) return data;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data),
                string.IsNullOrEmpty(optionalEntropy) ? null : Encoding.UTF8.GetBytes(optionalEntropy),
                DataProtectionScope.LocalMachine));
        }

        public static string UnProtect(this string data, string optionalEntropy = null)
        {
            if (string.IsNullOrEmpty(data)) return data;
            // Input must be Base64 produced by Protect on this machine; otherwise Convert or
            // Unprotect throws, and the exception is not caught here.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(data),
                string.IsNullOrEmpty(optionalEntropy) ? null : Encoding.UTF8.GetBytes(optionalEntropy),
                DataProtectionScope.LocalMachine));
        }
    }
}
