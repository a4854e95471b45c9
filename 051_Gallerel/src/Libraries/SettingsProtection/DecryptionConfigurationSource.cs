/*
 * Builds the decryption provider. The builder must also be a configuration root, such as
 * ConfigurationManager, so the provider can query the sibling providers already registered on it.
 */
using Microsoft.Extensions.Configuration;

namespace Gallerel.Libraries.SettingsProtection
{
    public class DecryptionConfigurationSource : IConfigurationSource
    {
        private readonly IServiceProvider _serviceProvider;

        public DecryptionConfigurationSource(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            
            // A plain ConfigurationBuilder exposes no providers to read, so building fails here.
            if (builder is not IConfigurationRoot root)
            {
                throw new System.InvalidOperationException(
                    "AddDecryption must be called on builder.Configuration (a ConfigurationManager) " +
                    "so the decryption provider can read the live configuration providers.");
            }

            return new DecryptionConfigurationProvider(root, _serviceProvider);
        }
    }
}
