/*
 * Holds encrypted bytes together with the version, certificate store ID, certificate thumbprint
 * and algorithm ID needed to decrypt them, and converts the whole envelope to and from one
 * dot-separated string. ToEncryptedString writes the four metadata fields behind a "PROTECTED_"
 * prefix and appends the data as Base64. FromEncryptedString splits such a string back into its
 * fields and rebuilds the envelope through the constructor, which rejects any null field.
 */
namespace Gallerel.Libraries.SecretManagement.Models;

public class EncryptedEnvelope
{
    public int Version { get; set; } = 1;

    public string CertificateStoreId { get; set; } = string.Empty;

    public string CertificateThumbprint { get; set; } = string.Empty;

    public string AlgorithmId { get; set; } = string.Empty;

    public byte[] EncryptedData { get; set; } = [];

    public EncryptedEnvelope(
        int version,
        string certificateStoreId,
        string certificateThumbprint,
        string algorithmId,
        byte[] encryptedData)
    {
        Version = version;
        CertificateStoreId = certificateStoreId ?? throw new ArgumentNullException(nameof(certificateStoreId));
        CertificateThumbprint = certificateThumbprint ?? throw new ArgumentNullException(nameof(certificateThumbprint));
        AlgorithmId = algorithmId ?? throw new ArgumentNullException(nameof(algorithmId));
        EncryptedData = encryptedData ?? throw new ArgumentNullException(nameof(encryptedData));
    }

    /// <summary>
    /// Converts the encrypted envelope to a string representation.
    /// </summary>
    public string ToEncryptedString()
    {
        // For example, version 1, store "S", thumbprint "T" and algorithm "A" give
        // "PROTECTED_1.S.T.A", followed by a dot and the Base64 data.
        string metadata = $"PROTECTED_{Version}.{CertificateStoreId}.{CertificateThumbprint}.{AlgorithmId}";
        string base64Data = Convert.ToBase64String(EncryptedData);

        return $"{metadata}.{base64Data}";
    }

    /// <summary>
    /// Parses an encrypted string to create an EncryptedEnvelope object.
    /// </summary>
    public static EncryptedEnvelope FromEncryptedString(string encryptedString)
    {
        if (string.IsNullOrWhiteSpace(encryptedString))
        {
            throw new ArgumentException("Encrypted string cannot be null or empty.", nameof(encryptedString));
        }

        string[] parts = encryptedString.Split('.');
        // Base64 never contains a dot, so a well-formed string splits into exactly five parts; any
        // parts past the fifth are ignored.
        if (parts.Length < 5 || !parts[0].StartsWith("PROTECTED_"))
        {
            throw new ArgumentException("Invalid encrypted string format.");
        }

        // If the text after the prefix is missing, non-numeric or out of range, int.Parse throws
        // FormatException or OverflowException here, not ArgumentException.
        int version = int.Parse(parts[0].Substring("PROTECTED_".Length));
        string certificateStoreId = parts[1];
        string certificateThumbprint = parts[2];
        string algorithmId = parts[3];
        byte[] encryptedData;
        try
        {
            // Bad Base64 is rewrapped as ArgumentException, so callers see the same exception type
            // as for the other format errors.
            encryptedData = Convert.FromBase64String(parts[4]);
        }
        catch (FormatException ex)
        {
            throw new ArgumentException(
                "Invalid base64 data in encrypted string.",
                nameof(encryptedString),
                ex);
        }

        return new EncryptedEnvelope(version, certificateStoreId, certificateThumbprint, algorithmId, encryptedData);
    }
}
