/*
 * Turns Container App monitoring messages into Resource entries in the Resources collection, which
 * is the state shared across calls. ProcessAsync routes each message in one of three ways: a
 * completion marker only sets InitialProsessingComplete, a batch that flags any deletion only
 * removes resources, and any other batch is evaluated item by item and upserted. An app's status
 * starts from its running state and is then raised by child statuses for its custom-domain
 * certificates. An environment's status comes from its hosted-app count. Resources are matched by
 * name plus the "subscription display name/resource group" Application string, and removals also
 * match the category id.
 */
using Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Processors;

public class ContainerAppMonitorDataProcessor(
  ICategoryTypeService categoryTypes,
  ILogger<ContainerAppMonitorDataProcessor> logger) : IMonitorProcessor<MonitorUnionType, SourceType>
{
  private readonly ICategoryTypeService _categoryTypes = categoryTypes;
  private readonly ILogger<ContainerAppMonitorDataProcessor> _logger = logger;

  /// <summary>
  /// Set once a completion marker arrives and never reset here; later batches are still evaluated
  /// after it is set.
  /// </summary>
  public bool InitialProsessingComplete { get; private set; } = false;

  // Running-state values that mean the Container App is not running. They are matched
  // case-insensitively and reported as an error.
  private static readonly HashSet<string> NotRunningStates = new(StringComparer.OrdinalIgnoreCase)
  {
    "Stopped",
    "Suspended",
    "Failed",
    "Degraded"
  };

  // Running-state values that are reported as OK. A state that is in neither set (for
  // example a transient "Provisioning" state) is reported as a warning.
  private static readonly HashSet<string> HealthyStates = new(StringComparer.OrdinalIgnoreCase)
  {
    "Running",
    "Ready",
    "ScaledToZero",
    "RunningAtMaxScale"
  };

  public SourceType HandledType => SourceType.MonitoringContainerApp;

  /// <summary>
  /// Long-lived store that every batch changes in place by adding, replacing or removing entries,
  /// so an entry stays until a deletion message removes it.
  /// </summary>
  public Gallerel.Libraries.Agent.Models.ResourceCollection Resources { get; } = [];

  /// <summary>
  /// Runs synchronously and always returns a completed task. Any exception is logged and swallowed,
  /// so one bad message does not stop later ones, but entries upserted before the failure stay in
  /// Resources.
  /// </summary>
  public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
  {
    try
    {
      var containerAppData = message.ContainerAppMonitoringType;

      if (containerAppData is null)
      {
        _logger.LogWarning("Received message with null ContainerAppMonitoringType");
        return Task.CompletedTask;
      }

      // A completion marker is not evaluated; any app or environment lists it carries are ignored.
      if (containerAppData.InitialCollectionComplete)
      {
        InitialProsessingComplete = true;
        return Task.CompletedTask;
      }

      // A batch that flags any Container App or Environment as deleted is only used to
      // remove resources.
      var hasDeletedResource = containerAppData.ContainerApps.Any(containerApp => containerApp.Delete)
        || containerAppData.Environments.Any(environment => environment.Delete);

      // Items in the same batch that are not flagged for deletion are not evaluated here, so their
      // status waits for a later batch.
      if (hasDeletedResource)
      {
        HandleResourceDeletion(containerAppData);
        return Task.CompletedTask;
      }

      // Apps are evaluated before environments; both go through AddOrUpdate, so an item seen again
      // replaces its previous entry.
      foreach (var containerApp in containerAppData.ContainerApps)
      {
        var resource = EvaluateContainerApp(containerApp);
        AddOrUpdate(resource);
      }

      foreach (var environment in containerAppData.Environments)
      {
        var resource = EvaluateContainerAppEnvironment(environment);
        AddOrUpdate(resource);
      }
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error processing Azure Container App data - skipping and continuing.");
    }

    return Task.CompletedTask;
  }

  private Resource EvaluateContainerApp(ContainerAppData containerApp)
  {
    // Category id for Container Apps.
    const int categoryId = 29;

    // Both checks short-circuit to false on a null or blank state, and matching ignores case, so
    // "stopped" counts as "Stopped" and yields Error.
    var isNotRunning = !string.IsNullOrWhiteSpace(containerApp.RunningState)
      && NotRunningStates.Contains(containerApp.RunningState);
    // "IsHealthy" is true only for the well-known healthy states - NOT merely "not a
    // failure state". A state outside both sets (e.g. a transient "Provisioning") is
    // reported as Warning below.
    var isHealthy = !string.IsNullOrWhiteSpace(containerApp.RunningState)
      && HealthyStates.Contains(containerApp.RunningState);

    // The status is chosen in order: not running gives Error, then healthy gives Ok, and anything
    // else gives Warning. For example "Provisioning" gives Warning, and a blank state gives
    // Warning with the fallback LogText. With display name "Prod" and group "rg-web", Application
    // is "Prod/rg-web"; a null display name gives "/rg-web".
    var resource = new Resource
    {
      Name = containerApp.Name,
      Description = $"Container App in {containerApp.ResourceGroup}",
      CategoryId = categoryId,
      Application = $"{containerApp.SubscriptionDisplayName}/{containerApp.ResourceGroup}",
      ApplicationDescription = $"{containerApp.SubscriptionDisplayName}/{containerApp.ResourceGroup}",
      StatusCode = isNotRunning ? ResourceStatusCodeDto.Error : isHealthy ? ResourceStatusCodeDto.Ok : ResourceStatusCodeDto.Warning,
      LogText = string.IsNullOrWhiteSpace(containerApp.RunningState) ? "The running status of this Container App could not be determined" : containerApp.RunningState,
      ErrorCode = 0
    };

    if (isNotRunning)
    {
      _logger.LogWarning(
        "Container App '{Name}' is not running (status: {State})",
        containerApp.Name,
        containerApp.RunningState ?? "null");
    }
    else if (!isHealthy)
    {
      _logger.LogDebug(
        "Container App '{Name}' is in a transitional or unknown running state '{State}' - reported as WARNING",
        containerApp.Name,
        containerApp.RunningState ?? "(none)");
    }

    // Custom domain certificate expiry is evaluated per bound domain and rolled up onto
    // this (the parent) Resource as child statuses.
    this.EvaluateCustomDomainCertificates(resource, containerApp);

    return resource;
  }

  private void EvaluateCustomDomainCertificates(Resource resource, ContainerAppData containerApp)
  {
    // Read once, so every domain of this app is compared with the same instant.
    var now = DateTimeOffset.UtcNow;

    // Domains with no bound expiry are skipped entirely, including the newer-copy check below.
    foreach (var customDomain in containerApp.CustomDomains.Where(d => d.BoundExpireOn.HasValue))
    {
      var expiry = customDomain.BoundExpireOn!.Value;
      // Formatted in the offset the value carries, without converting to UTC.
      var expiryText = expiry.ToString("yyyy-MM-dd");
      var thumbprint = customDomain.BoundThumbprint ?? "(unknown)";

      // The branches are exclusive and checked nearest first. With the defaults of 7 and 30 days,
      // an expiry 5 days ahead gives Error, 20 days gives Warning and 40 days adds no child
      // status. If the error limit is zero, the middle branch is never reached, and if it is
      // larger than the warning limit, the last branch is never reached.
      if (expiry <= now)
      {
        AppendChildStatus(resource, ResourceStatusCodeDto.Error,
          $"The certificate bound to custom domain '{customDomain.Name}' expired on {expiryText} (thumbprint {thumbprint})");
        _logger.LogWarning(
          "Container App '{Name}' custom domain '{Domain}' is bound to a certificate that expired on {ExpiryDate}",
          containerApp.Name, customDomain.Name, expiryText);
      }
      else if (expiry <= now.AddDays(containerApp.CertificateErrorLimitDays))
      {
        AppendChildStatus(resource, ResourceStatusCodeDto.Error,
          $"The certificate bound to custom domain '{customDomain.Name}' expires on {expiryText} (thumbprint {thumbprint}), within the Error limit of {containerApp.CertificateErrorLimitDays} days");
        _logger.LogWarning(
          "Container App '{Name}' custom domain '{Domain}' is bound to a certificate that expires on {ExpiryDate}, within the Error limit of {Limit} days",
          containerApp.Name, customDomain.Name, expiryText, containerApp.CertificateErrorLimitDays);
      }
      else if (expiry <= now.AddDays(containerApp.CertificateWarningLimitDays))
      {
        AppendChildStatus(resource, ResourceStatusCodeDto.Warning,
          $"The certificate bound to custom domain '{customDomain.Name}' expires on {expiryText} (thumbprint {thumbprint}), within the Warning limit of {containerApp.CertificateWarningLimitDays} days");
        _logger.LogWarning(
          "Container App '{Name}' custom domain '{Domain}' is bound to a certificate that expires on {ExpiryDate}, within the Warning limit of {Limit} days",
          containerApp.Name, customDomain.Name, expiryText, containerApp.CertificateWarningLimitDays);
      }

      // Even within its validity window, a bound certificate that has a newer copy (same
      // subject, later expiry) bound elsewhere is reported as a warning.
      if (!string.IsNullOrEmpty(customDomain.NewerCopyContainerAppName))
      {
        // This check is independent of the expiry branches, so one domain can add both an expiry
        // status and this warning; the warning never lowers an Error already set.
        AppendChildStatus(resource, ResourceStatusCodeDto.Warning,
          $"The certificate bound to custom domain '{customDomain.Name}' (thumbprint {thumbprint}, expires {expiryText}) is an older copy: Container App '{customDomain.NewerCopyContainerAppName}' is bound to a newer copy of the same certificate (thumbprint {customDomain.NewerCopyThumbprint ?? "(unknown)"}, expires {customDomain.NewerCopyExpireOn?.ToString("yyyy-MM-dd") ?? "(unknown)"})");
        _logger.LogWarning(
          "Container App '{Name}' custom domain '{Domain}' is bound to an older copy of its certificate; Container App '{Other}' holds a newer copy",
          containerApp.Name, customDomain.Name, customDomain.NewerCopyContainerAppName);
      }
    }
  }

  // Appends a child status to the parent Resource rollup: StatusCode escalates to the
  // worst child status seen (Error beats Warning) and the child's text is
  // appended to LogText (de-duplicated).
  private static void AppendChildStatus(Resource resource, ResourceStatusCodeDto status, string logText)
  {
    // Compares enum values numerically, so StatusCode only ever rises and a lower child status
    // leaves it unchanged.
    if (status > resource.StatusCode)
    {
      resource.StatusCode = status;
    }

    if (string.IsNullOrEmpty(logText))
    {
      return;
    }

    var existing = resource.LogText ?? string.Empty;

    // An ordinal substring test: text already contained anywhere in LogText is not appended again.
    if (existing.Contains(logText, StringComparison.Ordinal))
    {
      return;
    }

    // For example, LogText "Running" plus one certificate message becomes "Running\n" followed by
    // that message; an empty LogText takes the message alone.
    resource.LogText = existing.Length == 0 ? logText : $"{existing}\n{logText}";
  }

  private Resource EvaluateContainerAppEnvironment(ContainerAppEnvironmentData environment)
  {
    // Category id for Container App Environments.
    const int categoryId = 30;

    // A count of zero or less gives Warning; any positive count gives Ok with an empty LogText.
    var hasContainerApps = environment.ContainerAppCount > 0;

    var resource = new Resource
    {
      Name = environment.Name,
      Description = $"Container App Environment in {environment.ResourceGroup}",
      CategoryId = categoryId,
      Application = $"{environment.SubscriptionDisplayName}/{environment.ResourceGroup}",
      ApplicationDescription = $"{environment.SubscriptionDisplayName}/{environment.ResourceGroup}",
      StatusCode = hasContainerApps ? ResourceStatusCodeDto.Ok : ResourceStatusCodeDto.Warning,
      LogText = hasContainerApps ? string.Empty : "There is no Container App in this Environment.",
      ErrorCode = 0
    };

    if (!hasContainerApps)
    {
      _logger.LogWarning("Container App Environment '{Name}' has no Container Apps", environment.Name);
    }

    return resource;
  }

  private void HandleResourceDeletion(ContainerAppMonitoringUnionType containerAppData)
  {
    // The ids 29 and 30 used here must match the ones set in EvaluateContainerApp and
    // EvaluateContainerAppEnvironment, or removals find nothing.
    foreach (var containerApp in containerAppData.ContainerApps.Where(containerApp => containerApp.Delete))
    {
      RemoveResource(containerApp.Name, containerApp.SubscriptionDisplayName, containerApp.ResourceGroup, categoryId: 29);
    }

    foreach (var environment in containerAppData.Environments.Where(environment => environment.Delete))
    {
      RemoveResource(environment.Name, environment.SubscriptionDisplayName, environment.ResourceGroup, categoryId: 30);

      // Removing a parent Environment must also retire its child Container App Resources.
      var application = $"{environment.SubscriptionDisplayName}/{environment.ResourceGroup}";
      // Matches every category 29 entry whose Application equals the environment's Application
      // text, ignoring case, but only when no other category 30 entry remains under that same
      // Application. ToList collects the matches first, so Resources is not changed while
      // the query is still reading it.
      var orphanedChildren = Resources
        .Where(r => r.CategoryId == 29 && string.Equals(r.Application, application, StringComparison.OrdinalIgnoreCase)
          && !Resources.Any(e => e.CategoryId == 30 && string.Equals(e.Application, application, StringComparison.OrdinalIgnoreCase)))
        .ToList();

      foreach (var orphan in orphanedChildren)
      {
        Resources.Remove(orphan);
        _logger.LogDebug("Removed child Container App '{Name}' under deleted environment '{EnvironmentName}'",
          orphan.Name, environment.Name);
      }
    }
  }

  /// <summary>
  /// Adds or replaces a Resource. Replacing it from a fresh evaluation also replaces the
  /// child statuses appended by <see cref="EvaluateContainerApp"/>, since they are rebuilt
  /// in the same pass.
  /// </summary>
  private void AddOrUpdate(Resource resource)
  {
    // A resource's identity is its name plus the parent it is listed under. Matching by
    // name alone would make a Container App that lives in a different Subscription or
    // Resource Group - where a resource of the same name already exists - update that
    // other resource instead of registering a new one.
    this.Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == resource.CategoryId);
  }

  private void RemoveResource(string name, string subscriptionDisplayName, string resourceGroup, int categoryId)
  {
    // Built the same way as during evaluation, so a deletion matches only when the display name
    // and resource group equal those used when the resource was added, apart from letter case.
    var application = $"{subscriptionDisplayName}/{resourceGroup}";

    // Remove every match contained in the deleted resource's own parent - resource names
    // are only unique per parent, so matching by name alone would also wipe out an
    // unrelated resource sharing the same name elsewhere.
    var removed = Resources.RemoveAll(r => r.Name == name && r.CategoryId == categoryId
      && string.Equals(r.Application, application, StringComparison.OrdinalIgnoreCase));

    // Zero matches is only logged; deleting an unknown or already removed resource is not treated
    // as an error.
    if (removed == 0)
    {
      _logger.LogWarning(
        "Resource '{Name}' (Application={Application}, ResourceGroup={ResourceGroup}, CategoryId={CategoryId}) not found for deletion",
        name, application, resourceGroup, categoryId);

      return;
    }

    _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
  }
}
