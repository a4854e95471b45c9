/*
 * Picks the encryption algorithm whose ID matches a requested ID from the injected set of
 * algorithms, logging an error and throwing ArgumentException when none matches.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.SecretManagement.Abstractions;

namespace Gallerel.Libraries.SecretManagement.Providers;

public sealed class EncryptionAlgorithmProvider
{
    private readonly ILogger<EncryptionAlgorithmProvider> _logger;
    private readonly IEnumerable<IEncryptionAlgorithm> _encryptionAlgorithms;

    public EncryptionAlgorithmProvider(
        ILogger<EncryptionAlgorithmProvider> logger,
        IEnumerable<IEncryptionAlgorithm> encryptionAlgorithms)
    {
        _logger = logger;
        _encryptionAlgorithms = encryptionAlgorithms;
    }

    public IEncryptionAlgorithm GetEncryptionAlgorithm(string algorithmId)
    {
        // IDs are compared ordinally and case-insensitively, so "abc" matches "ABC"; if several
        // algorithms share an ID, the first in the sequence wins.
        IEncryptionAlgorithm? algorithm = _encryptionAlgorithms.FirstOrDefault(a => a.AlgorithmId.Equals(algorithmId, StringComparison.OrdinalIgnoreCase));
        if (algorithm is null)
        {
            _logger.LogError("No encryption algorithm found with ID '{AlgorithmId}'.", algorithmId);
            throw new ArgumentException($"No encryption algorithm found with ID '{algorithmId}'.", nameof(algorithmId));
        }

        return algorithm;
    }
}
