/*
 * Turns App Registration monitoring messages read from the pipeline into status resources and
 * keeps them in an in-memory collection. ProcessAsync routes each message by its flags: completion
 * marker, deletion, missing privileges, or a batch of registrations to evaluate.
 * EvaluateAppRegistration works out a status and log text for each registration. It checks client
 * secret expiry, federation, API scopes and certificate expiry, then assigned permissions. Upserts
 * and deletions both find resources by the name that BuildResourceName produces together with the
 * subscription name, so both paths must build names the same way.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring.Models;
using Gallerel.Agent.Azure.Settings.AppRegistration;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.AppRegistration.Monitoring.Processors
{
    /// <summary>
    /// Processes only MonitorUnionType messages whose AppRegistrationMonitoringType is set, and
    /// reports them under SourceType.MonitoringAppRegistration.
    /// </summary>
    public class AppRegistrationMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
    {
        /// <summary>
        /// Every resource this processor creates, matches or deletes uses this one category id.
        /// </summary>
        private const int ServicePrincipalCategoryId = 27;

        private readonly ICategoryTypeService _categoryTypes;
        private readonly ILogger<AppRegistrationMonitorDataProcessor> _logger;

        /// <summary>
        /// Becomes true only when a message marked InitialCollectionComplete arrives, and nothing
        /// in this class resets it.
        /// </summary>
        public bool InitialProsessingComplete { get; private set; }

        public SourceType HandledType => SourceType.MonitoringAppRegistration;

        /// <summary>
        /// This is the shared state that every message handler updates, keyed in practice by Name
        /// plus Application.
        /// </summary>
        public ResourceCollection Resources { get; } = [];

        public AppRegistrationMonitorDataProcessor(
            ICategoryTypeService categoryTypes,
            ILogger<AppRegistrationMonitorDataProcessor> logger)
        {
            _categoryTypes = categoryTypes;
            _logger = logger;
        }

        /// <summary>
        /// The flags are tested in a fixed order, so a message marked both
        /// InitialCollectionComplete and Delete only sets the completion flag and deletes nothing.
        /// </summary>
        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            try
            {
                if (message.AppRegistrationMonitoringType is AppRegistrationMonitoringUnionType data)
                {
                    if (data.InitialCollectionComplete)
                    {
                        InitialProsessingComplete = true;
                    }
                    else if (data.Delete)
                    {
                        // Delete messages take their resource names from the registrations carried
                        // in the same message.
                        HandleResourceDeletion(message.AppRegistrationMonitoringType);
                    }
                    else if (data.InsufficientPrivileges)
                    {
                        // When the subscription name is missing, the placeholder is stored under
                        // the application "Unknown".
                        var insufficientPrivileges = CreateInsufficientPrivilegesResource(data.SubscriptionDisplayName ?? "Unknown");
                        AddOrUpdate(insufficientPrivileges);
                    }
                    else
                    {
                        // If no configuration arrives, a default-constructed one supplies the
                        // expiry limits.
                        var config = message.AppRegistrationMonitoringType.Configuration ?? new AppRegistrationConfiguration();

                        foreach (var appReg in message.AppRegistrationMonitoringType.AppRegistrations)
                        {
                            // Each registration replaces any earlier resource with the same name
                            // and subscription, so repeated collections update entries instead of
                            // duplicating them.
                            var resource = EvaluateAppRegistration(appReg, config);
                            AddOrUpdate(resource);
                        }
                    }
                }
                else
                {
                    _logger.LogWarning("Received message with null AppRegistrationMonitoringType");
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, and the method still returns a completed
                // task. Registrations handled before the failure stay applied; the rest of that
                // message is lost.
                _logger.LogError(
                    ex,
                    "Error processing Azure App Registration data - skipping and continuing.",
                    Array.Empty<object>());
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// This placeholder is named "N/A", so a later message for the same subscription overwrites
        /// it instead of adding another.
        /// </summary>
        private Resource CreateInsufficientPrivilegesResource(string subscriptionDisplayName)
        {
            var categoryId = ServicePrincipalCategoryId;

            var resource = new Resource
            {
                Name = "N/A",
                CategoryId = categoryId,
                Application = subscriptionDisplayName,
                ApplicationDescription = subscriptionDisplayName,
                StatusCode = ResourceStatusCodeDto.Unavailable,
                LogText = "The App Registration in use has insufficient privileges to read information about App Registrations. Please contact the System Administrator to resolve this issue",
                ErrorCode = 0
            };

            return resource;
        }

        /// <summary>
        /// The status starts at Warning with a default text. Later steps replace or append to that
        /// text, and the final step compares it word for word.
        /// </summary>
        private Resource EvaluateAppRegistration(AppRegistrationData appReg, AppRegistrationConfiguration config)
        {
            var categoryId = ServicePrincipalCategoryId;

            var result = new Resource
            {
                Name = BuildResourceName(appReg.DisplayName, appReg.ApplicationId),
                CategoryId = categoryId,
                Application = appReg.SubscriptionDisplayName ?? "Unknown",
                ApplicationDescription = appReg.SubscriptionDisplayName ?? "Unknown",
                StatusCode = ResourceStatusCodeDto.Warning,
                LogText = "This App Registration has no client secrets, no federations, no API scopes, no Certificates or no configured API permissions",
                ErrorCode = 0
            };

            // Having any client secret resets the status to Success with empty text, so only
            // expiry problems found below can lower it.
            if (appReg.PasswordCredentials.Count > 0)
            {
                result.StatusCode = ResourceStatusCodeDto.Success;
                result.LogText = string.Empty;

                foreach (var credential in appReg.PasswordCredentials)
                {
                    // Credentials with no end date, or an end date of DateTimeOffset.MinValue, are
                    // treated as never expiring.
                    if (credential.EndDateTime.HasValue && credential.EndDateTime.Value != DateTimeOffset.MinValue)
                    {
                        // An expired secret is the worst case, so the loop stops here and later
                        // secrets are not checked.
                        if (DateTimeOffset.UtcNow > credential.EndDateTime.Value)
                        {
                            result.StatusCode = ResourceStatusCodeDto.Error;
                            result.LogText = "One or more App Registration credentials have expired";
                            break;
                        }

                        // For example, with ErrorLimit 7 a secret ending in 5 days sets Error. The
                        // continue skips the warning test, and the != Error guards stop later
                        // secrets from lowering the status back to Warning.
                        if (result.StatusCode != ResourceStatusCodeDto.Error && DateTime.UtcNow.AddDays(config.ErrorLimit) > credential.EndDateTime.Value)
                        {
                            result.StatusCode = ResourceStatusCodeDto.Error;
                            result.LogText = $"One or more App Registration credentials expire in less than {config.ErrorLimit} days.";
                            continue;
                        }

                        // For example, with WarningLimit 30 a secret ending in 20 days, and not
                        // inside ErrorLimit, gives Warning.
                        if (result.StatusCode != ResourceStatusCodeDto.Error && DateTime.UtcNow.AddDays(config.WarningLimit) > credential.EndDateTime.Value)
                        {
                            result.StatusCode = ResourceStatusCodeDto.Warning;
                            result.LogText = $"One or more App Registration credentials expire in less than {config.WarningLimit} days.";
                        }
                    }
                }
            }
            else if (appReg.PasswordCredentials.Count == 0 && appReg.FederatedIdentityCredentials.Count > 0)
            {
                result.LogText = "This App Registration has no client secrets, but has federated identity credentials";
                result.StatusCode = ResourceStatusCodeDto.Success;
            }
            else if (appReg.OAuth2PermissionScopes.Count > 0)
            {
                // Only reached when there are no secrets and no federated credentials. If every
                // scope is disabled the result is Error; if any one is enabled it is Success.
                if (!appReg.OAuth2PermissionScopes.Any(s => s.IsEnabled))
                {
                    result.StatusCode = ResourceStatusCodeDto.Error;
                    result.LogText = "This App Registration has no client secrets, is not federated and all API permission scopes are disabled";
                }
                else
                {
                    result.StatusCode = ResourceStatusCodeDto.Success;
                    result.LogText = "This App Registration has no client secrets, is not federated and at least one API permission scope is enabled";
                }
            }

            // Certificates are evaluated in addition to whichever branch above ran, and their
            // messages are appended to the existing text.
            if (appReg.KeyCredentials.Count > 0)
            {
                // This only matches the untouched default text, since that is the only earlier
                // text containing "Certificates". In that case the certificate count replaces it.
                if (result.StatusCode == ResourceStatusCodeDto.Warning && result.LogText.Contains("Certificates"))
                {
                    result.StatusCode = ResourceStatusCodeDto.Success;
                    result.LogText = $"This App Registration has {appReg.KeyCredentials.Count} certificates";
                }

                // Certificates flagged ExcludedFromExpiryMonitoring may still count toward the
                // total above, but their dates are ignored here.
                foreach (var credential in appReg.KeyCredentials.Where(c => !c.ExcludedFromExpiryMonitoring))
                {
                    if (credential.EndDateTime.HasValue)
                    {
                        // An expired or error-threshold certificate sets Error and ends the loop,
                        // so at most one such message is appended.
                        if (DateTimeOffset.UtcNow > credential.EndDateTime.Value)
                        {
                            result.LogText += $"\r\nOne or more certificates has expired";
                            result.StatusCode = ResourceStatusCodeDto.Error;
                            break;
                        }

                        if (DateTimeOffset.UtcNow.AddDays(config.CertificateThresholds.ErrorLimit) > credential.EndDateTime.Value)
                        {
                            result.LogText += $"\r\nOne or more certificates are about to expire according to the Error Monitoring threshold '{config.CertificateThresholds.ErrorLimit}' days ";
                            result.StatusCode = ResourceStatusCodeDto.Error;
                            break;
                        }

                        if (DateTimeOffset.UtcNow.AddDays(config.CertificateThresholds.WarningLimit) > credential.EndDateTime.Value)
                        {
                            // The status is raised only when its current value is numerically
                            // below Warning, so an Error set by the secret checks is kept. Each
                            // certificate in the warning window appends its own line.
                            if (result.StatusCode < ResourceStatusCodeDto.Warning)
                            {
                                result.StatusCode = ResourceStatusCodeDto.Warning;
                            }

                            result.LogText += $"\r\nOne or more certificates are about to expire according to the Warning Monitoring threshold '{config.CertificateThresholds.WarningLimit}' days ";
                        }
                    }
                }
            }

            const string DefaultWarningText = "This App Registration has no client secrets, no federations, no API scopes, no Certificates or no configured API permissions";
            // This only applies when nothing above changed the default text, which means no
            // secrets, federation, scopes or certificates. Assigned API permissions alone are then
            // enough for Success.
            if (result.StatusCode == ResourceStatusCodeDto.Warning && result.LogText == DefaultWarningText && appReg.AssignedPermissions.Count > 0)
            {
                // Removing the trailing clause keeps the text accurate, since permissions do
                // exist.
                result.LogText = result.LogText.Replace(" or no configured API permissions", string.Empty);
                result.StatusCode = ResourceStatusCodeDto.Success;
            }

            return result;
        }

        private static string BuildResourceName(string displayName, string applicationId)
        {
            // A registration named "N/A" with application id "N/A" gets the bare name "N/A". That
            // is the same name the insufficient-privileges placeholder uses.
            if (displayName is "N/A" && applicationId is "N/A")
            {
                return "N/A";
            }

            return displayName + " [" + applicationId + "]";
        }

        private void AddOrUpdate(Resource resource)
        {
            // Matches on Name and Application only, not CategoryId.
            Resources.AddOrReplace(
                resource,
                r => r.Name == resource.Name &&
                     r.Application == resource.Application);
        }

        /// <summary>
        /// Handles resource deletion for Azure App Registrations.
        /// Removes the resource of each App Registration in the data.
        /// </summary>
        /// <param name="data">The Azure App Registration data.</param>
        private void HandleResourceDeletion(AppRegistrationMonitoringUnionType data)
        {
            foreach (var appReg in data.AppRegistrations)
            {
                HandleResourceDeletion(appReg);
            }
        }

        /// <summary>
        /// Handles resource deletion for a single Azure App Registration.
        /// Removes the resource using the resource name (DisplayName [ApplicationId]).
        /// </summary>
        /// <param name="appReg">The Azure App Registration data.</param>
        private void HandleResourceDeletion(AppRegistrationData appReg)
        {
            var resourceName = BuildResourceName(appReg.DisplayName, appReg.ApplicationId);
            var application = appReg.SubscriptionDisplayName ?? "Unknown";
            var categoryId = ServicePrincipalCategoryId;

            // This must build the same name as EvaluateAppRegistration, or the removal finds
            // nothing and only logs a warning.
            RemoveResource(resourceName, application, categoryId);

            // Clean up any entries stored with the format "{DisplayName}/{ResourceName}"
            // under the same application and category.
            var childrenToRemove = Resources
                .Where(r => r.Name.StartsWith(appReg.DisplayName + "/", StringComparison.Ordinal) &&
                            r.Application == application &&
                            r.CategoryId == categoryId)
                .ToList();

            foreach (var child in childrenToRemove)
            {
                Resources.Remove(child);
                _logger.LogDebug(
                    "Removed child resource '{Name}' under deleted App Registration '{DisplayName}'",
                    child.Name, appReg.DisplayName);
            }
        }

        /// <summary>
        /// Removes a resource from the Resources collection.
        /// </summary>
        /// <param name="name">The resource name.</param>
        /// <param name="application">The application/subscription name.</param>
        /// <param name="categoryId">The category ID.</param>
        private void RemoveResource(string name, string application, int categoryId)
        {
            // RemoveAll returns the number of entries removed, so zero means nothing under that
            // name, subscription and category was stored.
            var removed = Resources.RemoveAll(r =>
                r.Name == name &&
                r.Application == application &&
                r.CategoryId == categoryId);

            if (removed == 0)
            {
                _logger.LogWarning(
                    "Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",
                    name, application, categoryId);
            }
            else
            {
                _logger.LogDebug(
                    "Removed deleted App Registration '{Name}' from resources",
                    name);
            }
        }
    }
}
