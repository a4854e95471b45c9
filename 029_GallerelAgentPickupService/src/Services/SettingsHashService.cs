/*
 * Fingerprints any value by serializing it to compact JSON with System.Text.Json, hashing the
 * UTF-8 bytes with SHA-256 and returning the digest as Base64.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Abstractions;

namespace Gallerel.Agent.PickupService.Services;

public class SettingsHashService : ISettingsHashService
{
    /// <summary>
    /// PropertyNameCaseInsensitive only affects reading JSON. When writing, WriteIndented set to
    /// false keeps the output free of whitespace, so equal values produce equal text.
    /// </summary>
    static readonly System.Text.Json.JsonSerializerOptions _opts = new()
    {
        PropertyNameCaseInsensitive = true,
        WriteIndented = false
    };
    private readonly ILogger<SettingsHashService> _logger;

    public SettingsHashService(ILogger<SettingsHashService> logger)
    {
        _logger = logger;
    }

    public string ComputeHash<T>(T value)
    {
        _logger.LogDebug("Computing hash for settings of type: {TypeName}", typeof(T).Name);

        var json = System.Text.Json.JsonSerializer.Serialize(value, _opts);
        using var sha = System.Security.Cryptography.SHA256.Create();
        var bytes = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(json));
        // A SHA-256 digest is 32 bytes, so the returned Base64 string is always 44 characters
        // long.
        var hash = Convert.ToBase64String(bytes);
        _logger.LogDebug("Hash computed successfully for {TypeName}: {Hash}", typeof(T).Name, hash);
        return hash;
    }
}
