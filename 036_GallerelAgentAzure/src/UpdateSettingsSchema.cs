using System.Security.Cryptography;
using System.Text;

namespace Gallerel.Agent.Azure;

public static class UpdateSettingsSchema
{
    /// <summary>
    /// Decrypts a value the classic agent protected with DPAPI for the current user. Null when it
    /// cannot be decrypted here (another user or machine, corrupt data, or not Windows).
    /// </summary>
    public static string? DecryptOldString(string encryptedString)
    {
        try
        {
            var protectedData = Convert.FromBase64String(encryptedString);
            // The entropy 005's ProtectedStringConverter protects with.
            var decrypted = ProtectedData.Unprotect(protectedData, Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER"), DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(decrypted);
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException or PlatformNotSupportedException)
        {
            return null;
        }
    }
}
