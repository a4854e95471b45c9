namespace Gallerel.Agent.Azure.Models.ViewModels.AppServices;

/// <summary>
/// Represents the Azure App Services (Web Sites) status dashboard.
/// </summary>
/// <remarks>
/// This view model is used by the Web Sites status dashboard to display
/// a collection of App Services and their statuses.
/// </remarks>
public class WebSitesViewModel : BaseViewModel
{
    /// <summary>
    /// Gets or sets the App Service name.
    /// </summary>
    public string? SiteName { get; set; }

    /// <summary>
    /// Gets or sets the App Service type (WebApp, FunctionApp, APIApp, MobileApp).
    /// </summary>
    public string? SiteType { get; set; }

    /// <summary>
    /// Gets or sets the current state of the App Service.
    /// </summary>
    /// <remarks>
    /// Possible values: Running, Stopped, Unknown
    /// </remarks>
    public string? State { get; set; }

    /// <summary>
    /// Gets or sets the availability state of the App Service.
    /// </summary>
    /// <remarks>
    /// Possible values: Normal, Limited, DisasterRecoveryMode, Unknown, None
    /// </remarks>
    public string? AvailabilityState { get; set; }

    /// <summary>
    /// Gets or sets the usage state of the App Service.
    /// </summary>
    public string? UsageState { get; set; }

    /// <summary>
    /// Gets or sets whether the App Service is running.
    /// </summary>
    public bool IsRunning { get; set; }

    /// <summary>
    /// Gets or sets whether the App Service is stopped.
    /// </summary>
    public bool IsStopped { get; set; }

    /// <summary>
    /// Gets or sets the App Service Plan name.
    /// </summary>
    public string? AppServicePlanName { get; set; }

    /// <summary>
    /// Gets or sets the App Service Plan resource ID.
    /// </summary>
    public string? AppServicePlanId { get; set; }

    /// <summary>
    /// Gets or sets the default host name.
    /// </summary>
    public string? DefaultHostName { get; set; }

    /// <summary>
    /// Gets or sets the list of enabled host names.
    /// </summary>
    public List<string>? EnabledHostNames { get; set; }

    /// <summary>
    /// Gets or sets all configured host names.
    /// </summary>
    public List<string>? HostNames { get; set; }

    /// <summary>
    /// Gets or sets the outbound IP addresses.
    /// </summary>
    public string? OutboundIpAddresses { get; set; }

    /// <summary>
    /// Gets or sets whether HTTPS only is enabled.
    /// </summary>
    public bool HttpsOnly { get; set; }

    /// <summary>
    /// Gets or sets whether client certificates are enabled.
    /// </summary>
    public bool ClientCertEnabled { get; set; }

    /// <summary>
    /// Gets or sets the client certificate mode.
    /// </summary>
    public string? ClientCertMode { get; set; }

    /// <summary>
    /// Gets or sets the runtime stack (e.g., dotnet, node, python, java).
    /// </summary>
    public string? RuntimeStack { get; set; }

    /// <summary>
    /// Gets or sets the platform (Windows, Linux, FunctionsDynamic, etc.).
    /// </summary>
    public string? Platform { get; set; }

    /// <summary>
    /// Gets or sets whether the App Service is a Container App.
    /// </summary>
    public bool IsContainerApp { get; set; }

    /// <summary>
    /// Gets or sets the container image name (for container apps).
    /// </summary>
    public string? ContainerImage { get; set; }

    /// <summary>
    /// Gets or sets the container registry (for container apps).
    /// </summary>
    public string? ContainerRegistry { get; set; }

    /// <summary>
    /// Gets or sets whether deployment slots are enabled.
    /// </summary>
    public bool HasSlots { get; set; }

    /// <summary>
    /// Gets or sets the list of deployment slot names.
    /// </summary>
    public List<string>? SlotNames { get; set; }

    /// <summary>
    /// Gets or sets the current deployment slot name.
    /// </summary>
    /// <remarks>
    /// Empty string indicates the production slot.
    /// </remarks>
    public string? SlotName { get; set; }

    /// <summary>
    /// Gets or sets whether this is the production slot.
    /// </summary>
    public bool IsProductionSlot { get; set; }

    /// <summary>
    /// Gets or sets the Kind of App Service (app, functionapp, api, mobileapp, etc.).
    /// </summary>
    public string? Kind { get; set; }

    /// <summary>
    /// Gets or sets the SKU tier (Free, Shared, Basic, Standard, Premium, etc.).
    /// </summary>
    public string? SkuTier { get; set; }

    /// <summary>
    /// Gets or sets the SKU size (F1, D1, B1, S1, P1, etc.).
    /// </summary>
    public string? SkuSize { get; set; }

    /// <summary>
    /// Gets or sets whether Always On is enabled.
    /// </summary>
    public bool AlwaysOn { get; set; }

    /// <summary>
    /// Gets or sets whether 32-bit worker process is used.
    /// </summary>
    public bool Use32BitWorkerProcess { get; set; }

    /// <summary>
    /// Gets or sets the managed pipeline mode (Integrated or Classic).
    /// </summary>
    public string? ManagedPipelineMode { get; set; }

    /// <summary>
    /// Gets or sets the FTPS state (AllAllowed, FtpsOnly, Disabled).
    /// </summary>
    public string? FtpState { get; set; }

    /// <summary>
    /// Gets or sets the minimum TLS version.
    /// </summary>
    public string? MinTlsVersion { get; set; }

    /// <summary>
    /// Gets or sets whether remote debugging is enabled.
    /// </summary>
    public bool RemoteDebuggingEnabled { get; set; }

    /// <summary>
    /// Gets or sets the remote debugging version.
    /// </summary>
    public string? RemoteDebuggingVersion { get; set; }

    /// <summary>
    /// Gets or sets whether the App Service is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets whether all host names are disabled.
    /// </summary>
    public bool HostNamesDisabled { get; set; }

    /// <summary>
    /// Gets or sets whether Client Affinity is enabled.
    /// </summary>
    public bool ClientAffinityEnabled { get; set; }

    /// <summary>
    /// Gets or sets the last modified timestamp in UTC.
    /// </summary>
    public DateTimeOffset? LastModifiedTimeUtc { get; set; }

    /// <summary>
    /// Gets or sets a numeric status code.
    /// </summary>
    /// <remarks>
    /// Values:
    /// - 0 = OK (Running/Healthy)
    /// - 1 = WARNING (Limited availability or state cannot be determined)
    /// - 2 = ERROR (Stopped or unavailable)
    /// </remarks>
    public int StatusCode { get; set; }

    /// <summary>
    /// Gets or sets a human-readable status reason.
    /// </summary>
    public string? StatusReason { get; set; }

    /// <summary>
    /// Creates a view model from App Service information.
    /// </summary>
    /// <param name="siteName">The App Service name.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="siteType">The App Service type.</param>
    /// <param name="state">The current state.</param>
    /// <returns>A new WebSitesViewModel instance.</returns>
    public static WebSitesViewModel FromSiteInfo(
        string siteName,
        string resourceGroupName,
        string siteType = "WebApp",
        string? state = null)
    {
        // Matching is case-insensitive, so "running" and "RUNNING" count as running; a null or
        // unrecognised state leaves both flags false.
        var isRunning = string.Equals(state, "Running", StringComparison.OrdinalIgnoreCase);
        // A state that is neither Running nor Stopped, such as "Unknown" or null, falls through to
        // the warning branch below with StatusCode 1.
        var isStopped = string.Equals(state, "Stopped", StringComparison.OrdinalIgnoreCase);

        // Stopped is checked before Running when deriving StatusCode and Status, though the two
        // flags can never both be true. Enabled and IsProductionSlot are assumed true because the
        // caller passes no slot or enabled information.
        return new WebSitesViewModel
        {
            SiteName = siteName,
            Name = siteName,
            ResourceGroupName = resourceGroupName,
            SiteType = siteType,
            State = state,
            IsRunning = isRunning,
            IsStopped = isStopped,
            Enabled = true,
            IsProductionSlot = true,
            StatusCode = isStopped ? 2 : isRunning ? 0 : 1,
            Status = isStopped ? "Error" : isRunning ? "OK" : "Unknown",
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = siteType == "FunctionApp" ? "Microsoft.Web/sites" : "Microsoft.Web/sites"
        };
    }

    /// <summary>
    /// Creates an empty view model.
    /// </summary>
    public static WebSitesViewModel Empty() => new()
    {
        StatusCode = 0,
        Status = "OK",
        Enabled = true,
        IsProductionSlot = true
    };

    /// <summary>
    /// Creates a view model indicating an error state.
    /// </summary>
    public static WebSitesViewModel WithError(string siteName, string resourceGroupName, string errorMessage)
    {
        // Both IsRunning and IsStopped are false because the real state could not be read.
        // StatusCode 2 is the same code a stopped site gets, so HasError is what tells a lookup
        // failure apart from a stopped site. SiteType, Enabled and IsProductionSlot keep their
        // defaults here, unlike the other factories.
        return new WebSitesViewModel
        {
            SiteName = siteName,
            Name = siteName,
            ResourceGroupName = resourceGroupName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            IsRunning = false,
            IsStopped = false,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.Web/sites"
        };
    }

    /// <summary>
    /// Creates a view model for a running app service.
    /// </summary>
    public static WebSitesViewModel Running(string siteName, string resourceGroupName, string siteType = "WebApp")
    {
        // Every field that determines health is set explicitly, so the result is always StatusCode
        // 0 and Status "OK", whatever siteType is passed.
        return new WebSitesViewModel
        {
            SiteName = siteName,
            Name = siteName,
            ResourceGroupName = resourceGroupName,
            SiteType = siteType,
            State = "Running",
            AvailabilityState = "Normal",
            UsageState = "Normal",
            IsRunning = true,
            IsStopped = false,
            Enabled = true,
            IsProductionSlot = true,
            StatusCode = 0,
            Status = "OK",
            StatusReason = "Web site is running and available",
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.Web/sites"
        };
    }

    /// <summary>
    /// Creates a view model for a stopped app service.
    /// </summary>
    public static WebSitesViewModel Stopped(string siteName, string resourceGroupName, string siteType = "WebApp")
    {
        // A stopped site is reported as "Error" with StatusCode 2, matching FromSiteInfo. Enabled
        // stays true, so a stopped site is not the same as a disabled one.
        return new WebSitesViewModel
        {
            SiteName = siteName,
            Name = siteName,
            ResourceGroupName = resourceGroupName,
            SiteType = siteType,
            State = "Stopped",
            IsRunning = false,
            IsStopped = true,
            Enabled = true,
            IsProductionSlot = true,
            StatusCode = 2,
            Status = "Error",
            StatusReason = $"Web site '{siteName}' is stopped",
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.Web/sites"
        };
    }

    /// <summary>
    /// Creates a view model for an app service with limited availability.
    /// </summary>
    public static WebSitesViewModel WithLimitedAvailability(
        string siteName,
        string resourceGroupName,
        string availabilityState,
        string siteType = "WebApp")
    {
        // The site counts as running yet still gets StatusCode 1 "Warning", so IsRunning alone
        // does not mean healthy. The reason text lowercases the state, for example "Limited"
        // becomes "has limited availability"; a null state produces "has  availability" with two
        // spaces.
        return new WebSitesViewModel
        {
            SiteName = siteName,
            Name = siteName,
            ResourceGroupName = resourceGroupName,
            SiteType = siteType,
            State = "Running",
            AvailabilityState = availabilityState,
            IsRunning = true,
            IsStopped = false,
            Enabled = true,
            IsProductionSlot = true,
            StatusCode = 1,
            Status = "Warning",
            StatusReason = $"Web site '{siteName}' has {availabilityState?.ToLowerInvariant()} availability",
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.Web/sites"
        };
    }
}
