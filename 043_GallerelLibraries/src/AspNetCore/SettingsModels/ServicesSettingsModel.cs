using System.Collections.Generic;
using System.Text.Json.Serialization;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.AspNetCore.SettingsModels;

/// <summary>
/// Model for storing service Endpoints.
/// </summary>
[SettingsSection("Services", Order = 350, RootObject = true)]
public class ServicesSettingsModel
{
    /// <summary>
    /// Gets or sets the services.
    /// </summary>
    public Dictionary<string, EndPoint>? Services { get; set; }

    /// <summary>
    /// Gets the service endpoint.
    /// </summary>
    [JsonIgnore]
    public string IdentityProviderDiscoveryEndpoint =>
        this.Services?.TryGetValue("identity-provider-discovery-endpoint", out EndPoint? value) == true
            ? value?.Http?._0!
            : string.Empty;

    /// <summary>
    /// Gets the authentication endpoint.
    /// </summary>
    /// <value>
    /// The authentication endpoint.
    /// </value>
    [JsonIgnore]
    public string Authenticationtype => !string.IsNullOrWhiteSpace(this.IdentityProviderDiscoveryEndpoint) ? "OpenId" : "WindowsAuth";

    /// <summary>
    /// Gets the service endpoint.
    /// </summary>
    [JsonIgnore]
    public string LogApiCoreEndpoint =>
        this.Services?.TryGetValue("gallerel-logapicore", out EndPoint? value) == true
            ? value?.Http?._0!
            : string.Empty;

    /// <summary>
    /// Gets the service endpoint.
    /// </summary>
    [JsonIgnore]
    public string LoggingServiceCoreEndpoint =>
        this.Services?.TryGetValue("gallerel-loggingservicecore", out EndPoint? value) == true
            ? value?.Http?._0!
            : string.Empty;

    /// <summary>
    /// Gets the service endpoint.
    /// </summary>
    [JsonIgnore]
    public string MonitoringServiceCoreEndpoint =>
        this.Services?.TryGetValue("gallerel-monitoringservicecore", out EndPoint? value) == true
            ? value?.Http?._0!
            : string.Empty;

    /// <summary>
    /// Gets the service endpoint.
    /// </summary>
    [JsonIgnore]
    public string WebApiCoreEndpoint =>
        this.Services?.TryGetValue("gallerel-webapicore", out EndPoint? value) == true
            ? value?.Http?._0!
            : string.Empty;
}
