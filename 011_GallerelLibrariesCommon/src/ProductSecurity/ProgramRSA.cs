using System.Security.Cryptography;
using System.Text;

namespace Gallerel.Libraries.Common.ProductSecurity;

/// <summary>
/// RSA side of the product-key check. No key material ships with this code: the public key below
/// is an empty placeholder for the vendor's, so no signature verifies and every key is invalid.
/// </summary>
public class ProgramRSA
{
    /// <summary>
    /// The vendor's RSA public key as XML (RSAKeyValue). Empty here.
    /// </summary>
    private const string PublicKeyXml = "";

    /// <summary>
    /// Checks an RSA PKCS#1 v1.5 SHA-256 signature over the data with the public key.
    /// </summary>
    public bool VerifyHash(byte[] data, byte[] signature)
    {
        if (string.IsNullOrEmpty(PublicKeyXml))
        {
            return false;
        }

        using var rsa = RSA.Create();
        rsa.FromXmlString(PublicKeyXml);
        return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    /// <summary>
    /// The signed part carries the key text as UTF-8.
    /// </summary>
    public string DecryptData(byte[] data)
    {
        return Encoding.UTF8.GetString(data);
    }
}
