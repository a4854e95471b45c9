using System;

namespace Gallerel.Libraries.Models.Generic.ProductSecurity;

/// <summary>
/// Outcome of SerialKeyVerification.VerifyKey. Invalid until the check sets IsValid.
/// </summary>
public class SerialKey
{
    public SerialKey(string key)
    {
        Key = key;
    }

    /// <summary>
    /// The key text as decrypted (empty when the signature failed).
    /// </summary>
    public string Key { get; }

    public string? CustomerName { get; set; }

    public SerialKeyType Type { get; set; }

    public DateTime ExpirationDate { get; set; }

    public bool IsValid { get; set; }

    public ProductName Product { get; set; }

    public string? Options1 { get; set; }

    public string? Options2 { get; set; }
}
