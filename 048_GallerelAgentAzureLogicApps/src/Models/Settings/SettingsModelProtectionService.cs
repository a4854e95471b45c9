/*
 * Encrypts and decrypts the secret strings inside SettingsModel with ASP.NET Core Data Protection,
 * marking encrypted values with a "PROTECTED_" prefix. Protect and Unprotect walk the same four
 * kinds of field in the same order: the monitor connection string, then for each subscription its
 * ClientSecret, and for each of that subscription's event hubs the Event Hub and storage
 * connection strings. Both change the passed object in place and return it. A failure on one field
 * is logged and the walk goes on, with a single exception thrown at the end.
 */
using Microsoft.AspNetCore.DataProtection;
using Gallerel.Agent.Core;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings
{
    public class SettingsModelProtectionService : ISettingsProtectionService<SettingsModel>
    {
        private readonly IDataProtector _protector;
        private readonly ILogger<SettingsModelProtectionService> _logger;

        public SettingsModelProtectionService(IDataProtectionProvider dataProtectionProvider, ILogger<SettingsModelProtectionService> logger)
        {
            // The purpose string isolates these payloads: only a protector made with the same
            // purpose and key ring can unprotect them, so changing it leaves every stored
            // PROTECTED_ value unreadable.
            var protectorName = "ConfigurationProtectionService";

            // One protector per service instance; the service is registered as a singleton, so the
            // same protector serves every call.
            _protector = dataProtectionProvider.CreateProtector(protectorName);
            _logger = logger;
        }

        /// <summary>
        /// Calling Protect again leaves already prefixed values untouched, so a second call returns
        /// identical text, which lets SettingsModelProtectSettingsBackgroundService see whether
        /// anything changed. Null fields are skipped; any other value is replaced by the prefix
        /// plus the protector's output.
        /// </summary>
        public SettingsModel Protect(SettingsModel settings)
        {
            _logger.LogInformation("start Protecting settings.");
            // Collects failures so that one bad field doesn't stop the others from being
            // protected.
            var failedToProtect = false;

            // Properties to protect for SettingsModel
            // - MonitorAgentConnectionString
            if (settings.MonitorAgentConnectionString is { })
            {
                try
                {
                    if (!settings.MonitorAgentConnectionString.StartsWith("PROTECTED_"))
                    {
                        // The protector's string output is base64url text, so the prefixed value
                        // stays an ordinary JSON string in the settings file.
                        settings.MonitorAgentConnectionString = $"PROTECTED_{_protector.Protect(settings.MonitorAgentConnectionString)}";
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to protect settings.MonitorAgentConnectionString");
                    failedToProtect = true;
                }
            }

            // Subscriptions and each subscription's EventHubs are enumerated directly, so they
            // must not be null; both default to empty lists, which simply skip the loop.
            foreach (var subscription in settings.Subscriptions)
            {
                // Properties to protect for Subscriptions
                // - ClientSecret
                if (subscription.ClientSecret is { })
                {
                    try
                    {
                        if (!subscription.ClientSecret.StartsWith("PROTECTED_"))
                        {
                            subscription.ClientSecret = $"PROTECTED_{_protector.Protect(subscription.ClientSecret)}";
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to protect subscriptions.ClientSecret");
                        failedToProtect = true;
                    }
                }

                // Each event hub carries two secrets, and each is protected inside its own try, so
                // a failure on one doesn't skip the other.
                foreach (var eventHub in subscription.EventHubs)
                {
                    // Properties to protect for EventHubs
                    // - EventHubConnectionString
                    // - StorageConnectionString
                    if (eventHub.EventHubConnectionString is { })
                    {
                        try
                        {
                            if (!eventHub.EventHubConnectionString.StartsWith("PROTECTED_"))
                            {
                                eventHub.EventHubConnectionString = $"PROTECTED_{_protector.Protect(eventHub.EventHubConnectionString)}";
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect eventHubs.EventHubConnectionString");
                            failedToProtect = true;
                        }
                    }

                    if (eventHub.StorageConnectionString is { })
                    {
                        try
                        {
                            if (!eventHub.StorageConnectionString.StartsWith("PROTECTED_"))
                            {
                                eventHub.StorageConnectionString = $"PROTECTED_{_protector.Protect(eventHub.StorageConnectionString)}";
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to protect eventHubs.StorageConnectionString");
                            failedToProtect = true;
                        }
                    }
                }
            }

            // Fields that succeeded have already been rewritten on the passed object, so after
            // this exception the caller's instance is partly protected.
            if (failedToProtect)
            {
                throw new FailedToProtectException("Failed to protect one or more properties on the settings object.");
            }

            return settings;
        }

        /// <summary>
        /// Reverses Protect: a value starting with PROTECTED_ has the 10-character prefix stripped
        /// and the rest decrypted, e.g. "PROTECTED_abc" becomes Unprotect("abc"). Values without
        /// the prefix, such as plain text typed into the settings file, pass through unchanged.
        /// </summary>
        public SettingsModel Unprotect(SettingsModel settings)
        {
            _logger.LogInformation("start unprotecting settings.");
            var failedToUnprotect = false;

            // Properties to unprotect for SettingsModel
            // - MonitorAgentConnectionString
            if (settings.MonitorAgentConnectionString is { })
            {
                try
                {
                    if (settings.MonitorAgentConnectionString.StartsWith("PROTECTED_"))
                    {
                        settings.MonitorAgentConnectionString = _protector.Unprotect(settings.MonitorAgentConnectionString.Substring("PROTECTED_".Length));
                    }
                }
                catch (Exception ex)
                {
                    // Only the length is logged, keeping the stored value itself out of the log.
                    _logger.LogError(ex, "Failed to unprotect settings.MonitorAgentConnectionString, length: {length}.", settings.MonitorAgentConnectionString?.Length);
                    failedToUnprotect = true;
                }
            }

            foreach (var subscription in settings.Subscriptions)
            {
                // Properties to unprotect for Subscriptions
                // - ClientSecret
                if (subscription.ClientSecret is { })
                {
                    try
                    {
                        // A value that fails to decrypt keeps its PROTECTED_ text, because the
                        // assignment below never runs.
                        if (subscription.ClientSecret.StartsWith("PROTECTED_"))
                        {
                            subscription.ClientSecret = _protector.Unprotect(subscription.ClientSecret.Substring("PROTECTED_".Length));
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to unprotect subscriptions.ClientSecret, length: {length}.", subscription.ClientSecret?.Length);
                        failedToUnprotect = true;
                    }
                }

                foreach (var eventHub in subscription.EventHubs)
                {
                    // Properties to unprotect for EventHubs
                    // - EventHubConnectionString
                    // - StorageConnectionString
                    if (eventHub.EventHubConnectionString is { })
                    {
                        try
                        {
                            if (eventHub.EventHubConnectionString.StartsWith("PROTECTED_"))
                            {
                                eventHub.EventHubConnectionString = _protector.Unprotect(eventHub.EventHubConnectionString.Substring("PROTECTED_".Length));
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to unprotect eventHubs.EventHubConnectionString, length: {length}.", eventHub.EventHubConnectionString?.Length);
                            failedToUnprotect = true;
                        }
                    }

                    if (eventHub.StorageConnectionString is { })
                    {
                        try
                        {
                            if (eventHub.StorageConnectionString.StartsWith("PROTECTED_"))
                            {
                                eventHub.StorageConnectionString = _protector.Unprotect(eventHub.StorageConnectionString.Substring("PROTECTED_".Length));
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to unprotect eventHubs.StorageConnectionString, length: {length}.", eventHub.StorageConnectionString?.Length);
                            failedToUnprotect = true;
                        }
                    }
                }
            }

            // As in Protect, the fields that did decrypt already hold plain text on the passed
            // object when this is thrown.
            if (failedToUnprotect)
            {
                throw new FailedToUnprotectException("Failed to unprotect one or more properties on the settings object.");
            }

            return settings;
        }
    }
}
