using Microsoft.Extensions.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Configuration source that exposes decrypted values for keys stored as
/// "PROTECTED_*". Add it via <c>builder.Configuration.AddDecryption(...)</c>
/// instead of <c>ConfigurationBuilder.Add(new DecryptionConfigurationSource(...))</c>;
/// IServiceProvider cannot be inferred automatically.
/// </summary>
public class DecryptionConfigurationSource(IServiceProvider serviceProvider)
    : IConfigurationSource
{
    /// <summary>
    /// Only a builder that is also an IConfigurationRoot exposes the live provider list; a plain
    /// ConfigurationBuilder fails here rather than returning a provider that could never see the
    /// protected values.
    /// </summary>
    public IConfigurationProvider Build(IConfigurationBuilder builder) =>
        builder is not IConfigurationRoot root
            ? throw new InvalidOperationException(
                "AddDecryption must be called on builder.Configuration (a ConfigurationManager) so the decryption provider can read the live configuration providers.")
            : new DecryptionConfigurationProvider(root, serviceProvider);
}
