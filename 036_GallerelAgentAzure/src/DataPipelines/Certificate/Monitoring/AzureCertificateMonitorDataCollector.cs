/*
 * Collects App Service certificates through Azure Resource Manager for each enabled subscription
 * that also has certificate monitoring enabled, and writes one channel message per certificate.
 * GetDataAsync runs one cycle. CollectCertificateDataAsync lists and filters the certificates.
 * WriteCertificateDataAsync sends each one and records its tracking key both in a per-cycle bag
 * and in _lastSeenResources. After the first cycle an empty marker message flagged
 * InitialCollectionComplete is sent. On later cycles ProcessMissingResourcesAsync counts
 * consecutive misses per key and sends a delete message once a key reaches the threshold. Reload
 * swaps in the configuration that the next cycle reads.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using Azure.Core;
using Azure.ResourceManager;
using Azure.ResourceManager.AppService;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ModelCertificate = Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.Models.CertificateData;
using Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.Models;
using Gallerel.Agent.Azure.Resilience;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.Certificates;
using Gallerel.Libraries.Agent.Abstractions;
using Polly;

namespace Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring;

public class AzureCertificateMonitorDataCollector
    : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<AzureCertificateMonitorDataCollector> _logger;
    /// <summary>
    /// Maps each tracking key to the number of consecutive cycles in which it was not seen. A value
    /// of 0 means the key was seen in the latest cycle, and an entry is dropped only after its
    /// delete message has been written.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _lastSeenResources = new();
    private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new();
    private Settings.Monitoring _monitoringConfig;
    private int _globalInterval;
    /// <summary>
    /// False until the first GetDataAsync call finishes. It decides whether the finally block sends
    /// the one-time marker or runs deletion detection.
    /// </summary>
    private bool _initialCollectionComplete;
    /// <summary>
    /// A key must be missing for this many consecutive cycles before a delete message is sent.
    /// </summary>
    private const int DELETION_THRESHOLD = 3;
    /// <summary>
    /// Joins the parts of a tracking key. ProcessMissingResourcesAsync splits on it and reads the
    /// parts back by position.
    /// </summary>
    private const string KeySeparator = ">>>";

    // Optional - drops cached action lists when the configuration is reloaded.
    private readonly IAzureActionCacheInvalidator? _actionCacheInvalidator;

    /// <summary>
    /// Monitoring settings are read once here; later changes arrive only through Reload. The cache
    /// invalidator may be null, and every use of it is null-conditional.
    /// </summary>
    public AzureCertificateMonitorDataCollector(
        ILogger<AzureCertificateMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        IAzureActionCacheInvalidator? actionCacheInvalidator = null)
    {
        _logger = logger;
        _actionCacheInvalidator = actionCacheInvalidator;
        _monitoringConfig = options.Value.Monitoring;
        _globalInterval = _monitoringConfig.IntervalInSeconds;
    }

    /// <summary>
    /// Returns true on the first enabled, non-blank filter whose pattern matches anywhere in the
    /// name, ignoring case, because IsMatch is unanchored. For example "^test-" excludes "Test-Api"
    /// but not "api-test". A null filter list excludes nothing. An invalid pattern is logged and
    /// skipped, so it never excludes a certificate.
    /// </summary>
    public bool IsCertificateExcluded(string certificateName, IEnumerable<CertificateExcludeFilter>? excludeFilters)
    {
        if (excludeFilters == null)
            return false;

        foreach (var filter in excludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)))
        {
            try
            {
                if (Regex.IsMatch(certificateName, filter.Filter, RegexOptions.IgnoreCase))
                    return true;
            }
            catch (ArgumentException ex)
            {
                _logger.LogWarning(ex, "Invalid regex pattern in Certificates exclude filter: '{Filter}'", filter.Filter);
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true when the collection pass finishes and false when an exception escapes it. In
    /// both cases the finally block still sends the marker or runs deletion detection.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // A fresh bag each cycle. Deletion detection treats any tracked key absent from it as
        // missed in this cycle.
        var seenThisCycle = new ConcurrentBag<string>();
        try
        {
            await CollectCertificateDataAsync(writer, seenThisCycle, stoppingToken);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while collecting Azure Certificate data.");
            return false;
        }
        finally
        {
            // The first cycle sends the marker even if collection failed. It skips deletion
            // detection, so misses start counting only from the second cycle.
            if (!_initialCollectionComplete)
            {
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringCertificate,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
                    CertificateMonitoringType = new CertificateMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        Certificates = new List<ModelCertificate>()
                    }
                }, stoppingToken);
                _initialCollectionComplete = true;
                _logger.LogInformation("Initial collection cycle for Azure Certificate monitoring completed.");
            }
            else
            {
                // A subscription whose connection fails adds no keys in that cycle, so each of its
                // tracked certificates counts a miss.
                await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Lowercases the group name and turns a missing group into an empty string. The resource-group
    /// filter, the tracking key and the processor's application name all use this same lowercase
    /// form.
    /// </summary>
    private static string ExtractResourceGroup(ResourceIdentifier resourceId)
    {
        return (resourceId.ResourceGroupName ?? string.Empty).ToLowerInvariant();
    }

    private async Task CollectCertificateDataAsync(ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken stoppingToken)
    {
        _logger.LogDebug("Collecting Certificate data from Azure...");
        var retryPolicy = AzureResiliencePolicies.CreateAzureRetryPolicy(_logger);

        // Deduplicates within one cycle using subscription id plus resource id, ignoring case. A
        // certificate that is listed twice is written and marked only once.
        var processedCerts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var subscription in _monitoringConfig.Subscriptions.Where(s => s.Enabled))
        {
            // Only process subscription if Certificates monitoring is enabled
            if (subscription.Certificates == null || !subscription.Certificates.Enabled)
                continue;

            // These per-subscription limits are copied onto every certificate. The processor
            // replaces any value of zero or less with its own defaults.
            int warningThresholdDays = subscription.Certificates.WarningLimit;
            int errorThresholdDays = subscription.Certificates.ErrorLimit;

            // Only collect certificates if Certificates monitoring is enabled
            {
                if (subscription.Certificates.Enabled)
                {
                    try
                    {
                        // A credential and client are built again for each subscription on every
                        // cycle, so changed secrets take effect after a Reload.
                        var credentials = AzureCredentialHelper.CreateCredential(
                            subscription.TenantId,
                            subscription.ClientId,
                            subscription.ClientSecret);

                        var armClient = AzureCredentialHelper.CreateArmClient(credentials);
                        // The global:: prefix is needed because, inside the Gallerel.Agent.Azure
                        // namespace, a plain "Azure" would resolve to that namespace instead of
                        // the SDK.
                        var subscriptionResourceId = global::Azure.ResourceManager.Resources.SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId);
                        var subscriptionResource = armClient.GetSubscriptionResource(subscriptionResourceId);
                        var excludeFilters = subscription.Certificates.ExcludeFilters;

                        // Collect App Service Certificates
                        await foreach (var cert in subscriptionResource.GetAppCertificatesAsync(cancellationToken: stoppingToken))
                        {
                            // An error on one certificate is logged and the loop moves to the
                            // next. Cancellation passes through only when the stopping token
                            // itself was cancelled.
                            try
                            {
                                stoppingToken.ThrowIfCancellationRequested();

                                var certData = cert.Data;
                                var certName = certData.Name;
                                var resourceGroup = ExtractResourceGroup(cert.Id);

                                // Filter by resource groups
                                if (!subscription.IsResourceGroupEnabled(resourceGroup))
                                    continue;

                                // Filter by exclude filters
                                if (IsCertificateExcluded(certName, excludeFilters))
                                {
                                    _logger.LogDebug("Certificate '{CertificateName}' in resource group '{ResourceGroup}' excluded by filter",
                                        certName, resourceGroup);
                                    continue;
                                }

                                var cacheKey = $"{subscription.SubscriptionId}:{cert.Id}";
                                if (!processedCerts.Add(cacheKey))
                                    continue;

                                // Calculate certificate valid status
                                var now = DateTimeOffset.UtcNow;
                                // Uses Azure's IsValid flag when it is present. Otherwise a
                                // certificate is valid only if its expiry is known and in the
                                // future, so with no flag and no expiry date it counts as invalid.
                                var isValid = certData.IsValid ?? (certData.ExpireOn.HasValue && certData.ExpireOn.Value > now);

                                // The certificate's host names fill both SubjectAlternativeNames
                                // and HostNames.
                                var certificateData = new ModelCertificate
                                {
                                    Name = certName,
                                    ResourceId = cert.Id.ToString(),
                                    ResourceGroup = resourceGroup,
                                    SubscriptionId = subscription.SubscriptionId,
                                    SubscriptionDisplayName = subscription.DisplayName,
                                    Location = certData.Location.ToString(),
                                    Subject = certData.SubjectName,
                                    SubjectAlternativeNames = certData.HostNames?.ToList() ?? new List<string>(),
                                    Issuer = certData.Issuer,
                                    Thumbprint = certData.ThumbprintString,
                                    ValidFrom = certData.IssueOn,
                                    ExpirationDate = certData.ExpireOn,
                                    FriendlyName = certData.FriendlyName,
                                    IsValid = isValid,
                                    KeyVaultId = certData.KeyVaultId?.ToString(),
                                    KeyVaultSecretName = certData.KeyVaultSecretName,
                                    HostNames = certData.HostNames?.ToList() ?? new List<string>(),
                                    CreatedAtUtc = certData.SystemData?.CreatedOn,
                                    LastModifiedAtUtc = certData.SystemData?.LastModifiedOn,
                                    WarningThresholdDays = warningThresholdDays,
                                    ErrorThresholdDays = errorThresholdDays
                                };

                                // The key is marked as seen only after the write succeeds. If the
                                // write throws, the certificate counts as missed in this cycle.
                                await WriteCertificateDataAsync(writer, certificateData, seenThisCycle, stoppingToken);

                                _logger.LogDebug("Collected certificate data for '{CertificateName}' in resource group '{ResourceGroup}': Subject={Subject}, ExpirationDate={ExpirationDate}",
                                    certName, resourceGroup, certData.SubjectName, certData.ExpireOn);
                            }
                            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Error collecting data for certificate '{CertificateName}' in subscription '{SubscriptionId}'",
                                    cert.Data.Name, subscription.SubscriptionId);
                            }
                        }
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Connection or listing failures skip the rest of this subscription only.
                        // Certificates already written in this cycle stay marked as seen.
                        _logger.LogError(ex, "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting certificate data", subscription.SubscriptionId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Wraps one certificate in its own message, writes it, then records its tracking key. The key
    /// uses the display name rather than the subscription id, for example
    /// "Certificate&gt;&gt;&gt;Prod&gt;&gt;&gt;rg-web&gt;&gt;&gt;api-cert". The delete message is
    /// rebuilt from exactly these parts.
    /// </summary>
    protected async Task WriteCertificateDataAsync(ChannelWriter<MonitorUnionType> writer,
        ModelCertificate certificateData,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken stoppingToken)
    {
        var certificateMonitoringData = new CertificateMonitoringUnionType
        {
            Certificates = new List<ModelCertificate> { certificateData }
        };

        var message = new MonitorUnionType
        {
            Type = SourceType.MonitoringCertificate,
            CertificateMonitoringType = certificateMonitoringData,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
        };

        await writer.WriteAsync(message, stoppingToken);

        var resourceKey = $"Certificate{KeySeparator}{certificateData.SubscriptionDisplayName}{KeySeparator}{certificateData.ResourceGroup}{KeySeparator}{certificateData.Name}";
        MarkResourceAsSeen(resourceKey, seenThisCycle);
    }

    // Lifecycle methods
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // Takes effect on the next cycle. Tracking state is kept, so certificates that fall out of
        // scope are deleted after the threshold of missed cycles.
        _monitoringConfig = settings.Monitoring;
        _globalInterval = settings.Monitoring.IntervalInSeconds;

        // Reconfiguration like certificate monitoring changes which subscriptions/resources are visible.
        // Drop the cached action lists for our category families so CategoryAction nodes refresh immediately.
        _actionCacheInvalidator?.InvalidateCategoryFamilies("certificate");

        _logger.LogInformation("Azure Certificate monitor data collector configuration reloaded.");
    }

    /// <summary>
    /// Sets to DateTime.MinValue every key whose text contains the GUID in its default hyphenated
    /// lowercase form.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
        var matchingKeys = _lastProcessedTime.Keys.Where(k => k.Contains(id.ToString())).ToList();

        foreach (var key in matchingKeys)
        {
            _lastProcessedTime[key] = DateTime.MinValue;
        }
    }

    // Deletion detection methods
    private void MarkResourceAsSeen(string key, ConcurrentBag<string> seenThisCycle)
    {
        // Each sighting resets the miss count to 0, so only consecutive misses reach the
        // threshold.
        seenThisCycle.Add(key);
        _lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
    }

    private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        var resourcesToDelete = new List<string>();

        // Iterates over a snapshot, because AddOrUpdate changes the dictionary inside the loop.
        foreach (var kvp in _lastSeenResources.ToArray())
        {
            var key = kvp.Key;
            if (!seenThisCycle.Contains(key))
            {
                // Trace: a key is seen in cycle 1 (count 0), then missed in cycles 2, 3 and 4
                // (counts 1, 2, 3). Its delete is queued in cycle 4.
                var missedCount = _lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

                if (missedCount >= DELETION_THRESHOLD)
                {
                    resourcesToDelete.Add(key);
                    _logger.LogInformation("Certificate: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion", key, missedCount);
                }
            }
        }

        // If a delete write fails, the key stays tracked. Its count keeps rising on later misses,
        // so the delete is tried again on the next cycle.
        foreach (var key in resourcesToDelete)
        {
            try
            {
                // parts[0] is the "Certificate" prefix. Keys with fewer than four parts are
                // skipped, and their entry stays tracked.
                var parts = key.Split(KeySeparator);
                if (parts.Length < 4)
                    continue;

                var subscriptionDisplayName = parts[1];
                var resourceGroup = parts[2];
                var resourceName = parts[3];

                _logger.LogInformation("Certificate: Sending deletion message for '{Name}' in resource group '{ResourceGroup}' (subscription '{SubscriptionDisplayName}')",
                    resourceName, resourceGroup, subscriptionDisplayName);

                // A delete carries only name, resource group and display name. ResourceId is set
                // to empty because it is a required member, and the processor matches on the other
                // three.
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringCertificate,
                    CertificateMonitoringType = new CertificateMonitoringUnionType
                    {
                        Delete = true,
                        Certificates = new List<ModelCertificate>
                        {
                            new ModelCertificate
                            {
                                Name = resourceName,
                                ResourceId = string.Empty,
                                ResourceGroup = resourceGroup,
                                SubscriptionDisplayName = subscriptionDisplayName
                            }
                        }
                    },
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
                }, stoppingToken);

                // The key is removed only after the delete message was written.
                _lastSeenResources.TryRemove(key, out _);

                _logger.LogDebug("Certificate: Removed '{Key}' from tracking dictionary after deletion", key);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Certificate: Error processing deletion for '{Key}'", key);
            }
        }
    }
}
