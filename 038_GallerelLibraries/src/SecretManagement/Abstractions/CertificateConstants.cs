namespace Gallerel.Libraries.SecretManagement.Abstractions;

/// <summary>
/// Certificate related constants used by the secret management package.
/// </summary>
public static class CertificateConstants
{
    /// <summary>
    /// Gets the standard RSA key sizes supported across all environments.
    /// </summary>
    public static readonly int[] AllStandardKeySizes = [2048, 3072, 4096, 7680, 8192, 15360];
}
