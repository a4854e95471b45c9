using Microsoft.AspNetCore.DataProtection;

namespace Gallerel.Libraries.SecretManagement.Algorithms;

/// <summary>
/// Provides data protection api algorithm functionality.
/// </summary>
public class DataProtectionApiAlgorithm
{
    private readonly IDataProtectionProvider _dataProtectionProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataProtectionApiAlgorithm"/> class.
    /// </summary>
    /// <param name="dataProtectionProvider">The data protection provider.</param>
    public DataProtectionApiAlgorithm(IDataProtectionProvider dataProtectionProvider)
    {
        _dataProtectionProvider = dataProtectionProvider;
    }

    /// <summary>
    /// Decrypts a value protected with the data protection API.
    /// </summary>
    /// <param name="encryptedValue">The protected value, including its "PROTECTED_" prefix.</param>
    public Task<string> DecryptAsync(string encryptedValue)
    {
        // The purpose must match the one used to protect the value; any other purpose makes
        // Unprotect throw a CryptographicException.
        var subCpurpose = "ConfigurationProtectionService";
        var protector = _dataProtectionProvider.CreateProtector(subCpurpose);
        // Callers must pass the prefixed value: the first 10 characters are cut unchecked, and a
        // shorter string throws.
        var protectedValue = encryptedValue["PROTECTED_".Length..]; // Remove the "PROTECTED_" prefix
        var decryptedValue = protector.Unprotect(protectedValue);
        return Task.FromResult(decryptedValue);
    }
}
