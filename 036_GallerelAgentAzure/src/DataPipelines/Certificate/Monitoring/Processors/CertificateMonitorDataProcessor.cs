/*
 * Turns certificate channel messages into in-memory Resource entries, one per certificate, keyed
 * by name and "displayName/resourceGroup". ProcessAsync dispatches on the message flags. The
 * marker sets InitialProsessingComplete, a delete removes matching entries, and any other message
 * has each certificate graded by days to expiry and then added or replaced. Exceptions are logged
 * and swallowed, so one bad message does not stop the processing of later ones.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.Certificate.Monitoring.Processors;

public class CertificateMonitorDataProcessor
    : IMonitorProcessor<MonitorUnionType, SourceType>,
    IDataProcessor<MonitorUnionType, SourceType>
{
    private readonly ICategoryTypeService _categoryTypes;
    private readonly ILogger<CertificateMonitorDataProcessor> _logger;

    /// <summary>
    /// Stamped on every resource created here and required to match when a delete removes one.
    /// </summary>
    private const int CertificateCategoryId = 22;

    // Default certificate expiry thresholds (in days).
    private const int DefaultCertificateExpiryWarningDays = 30;
    private const int DefaultCertificateExpiryErrorDays = 7;

    /// <summary>
    /// Set once the collector's marker arrives; nothing in this class resets it.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    public SourceType HandledType => SourceType.MonitoringCertificate;

    public ResourceCollection Resources { get; } = new();

    public CertificateMonitorDataProcessor(ICategoryTypeService categoryTypes, ILogger<CertificateMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// Always returns a completed task. The marker flag is checked first, then Delete, and only
    /// then is the message treated as data.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            if (message.CertificateMonitoringType != null)
            {
                if (message.CertificateMonitoringType.InitialCollectionComplete) InitialProsessingComplete = true;
                else if (message.CertificateMonitoringType.Delete)
                {
                    HandleResourceDeletion(message.CertificateMonitoringType);
                }
                else
                {
                    var data = message.CertificateMonitoringType;

                    // The list may hold several certificates; the collector sends one per message.
                    foreach (var cert in data.Certificates)
                    {
                        var resource = EvaluateCertificate(cert);
                        AddOrUpdate(resource);
                    }
                }
            }
            else
            {
                _logger.LogWarning("Received message with null CertificateMonitoringType");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing Azure Certificate data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Trace with the 30/7 defaults: expiry in the past gives Error with code 2. Expiry in 5 days
    /// gives Error with code 3. Expiry in 20 days gives Warning. Expiry in 40 days, or no
    /// expiration date, leaves Unknown with code 0.
    /// </summary>
    private Resource EvaluateCertificate(CertificateData certificateData)
    {
        var resourceCategoryId = CertificateCategoryId;

        // Certificates with the same name in different resource groups or subscriptions become
        // separate resources.
        var appName = $"{certificateData.SubscriptionDisplayName}/{certificateData.ResourceGroup}";

        var resource = new Resource
        {
            Name = certificateData.Name,
            Description = $"Certificate in {certificateData.ResourceGroup}",
            CategoryId = resourceCategoryId,
            Application = appName,
            ApplicationDescription = appName,
            StatusCode = ResourceStatusCodeDto.Unknown,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Use certificate-specific thresholds from configuration or defaults
        var warningDays = certificateData.WarningThresholdDays > 0 ? certificateData.WarningThresholdDays : DefaultCertificateExpiryWarningDays;
        // Both thresholds fall back to defaults independently. If errorDays is not smaller than
        // warningDays, the Warning branch can never be reached.
        var errorDays = certificateData.ErrorThresholdDays > 0 ? certificateData.ErrorThresholdDays : DefaultCertificateExpiryErrorDays;

        // Check certificate expiry
        if (certificateData.ExpirationDate.HasValue)
        {
            // One timestamp is used for all three comparisons, so the checks agree with each
            // other.
            var now = DateTimeOffset.UtcNow;
            var expiryDate = certificateData.ExpirationDate.Value;

            // Checks run from most to least severe, so an expired certificate is never reported as
            // merely expiring soon.
            if (expiryDate < now)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = "The Certificate has expired";
                resource.ErrorCode = 2;
                _logger.LogWarning("Certificate '{Name}' has expired", certificateData.Name);
                return resource;
            }
            else if (expiryDate < now.AddDays(errorDays))
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = $"The Certificate expires in less than {errorDays} days";
                resource.ErrorCode = 3;
                _logger.LogWarning("Certificate '{Name}' expires in less than {Threshold} days", certificateData.Name, errorDays);
                return resource;
            }
            else if (expiryDate < now.AddDays(warningDays))
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = $"The Certificate expires in less than {warningDays} days";
                _logger.LogDebug("Certificate '{Name}' expires in less than {Threshold} days", certificateData.Name, warningDays);
                return resource;
            }
        }

        return resource;
    }

    private void AddOrUpdate(Resource resource)
    {
        // Matches on name and application only, while deletion also requires the category id.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }

    private void HandleResourceDeletion(CertificateMonitoringUnionType data)
    {
        foreach (var certificateData in data.Certificates)
        {
            var appName = $"{certificateData.SubscriptionDisplayName}/{certificateData.ResourceGroup}";
            // Rebuilds the same application name that EvaluateCertificate used, from the fields
            // carried in the delete message.
            RemoveResource(certificateData.Name, appName, CertificateCategoryId);
        }
    }

    private void RemoveResource(string name, string application, int categoryId)
    {
        // If nothing matches, only a warning is logged, for example when a delete arrives for a
        // certificate that was never added.
        var removedCount = Resources.RemoveAll(r =>
            r.Name == name &&
            r.Application == application &&
            r.CategoryId == categoryId);

        if (removedCount == 0)
        {
            _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",
                name, application, categoryId);
        }
        else
        {
            _logger.LogDebug("Removed deleted Certificate '{Name}' from resources", name);
        }
    }
}
