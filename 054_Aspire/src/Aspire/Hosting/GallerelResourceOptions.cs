namespace Aspire.Hosting;

using Aspire.Hosting.ApplicationModel;

/// <summary>
/// Controls how the Gallerel apphost resources are wired.
/// </summary>
/// <remarks>
/// Property names are the appsettings contract.
/// </remarks>
public sealed class GallerelResourceOptions
{
    /// <summary>
    /// When non-null, overrides the hosting machine's environment name for
    /// Gallerel-internal decisions. Null (default) = inherit the machine
    /// environment. Values follow the DOTNET_ENVIRONMENT /
    /// ASPNETCORE_ENVIRONMENT convention.
    /// </summary>
    public string? EnvironmentName { get; set; }

    /// <summary>
    /// Host-port mode (see <see cref="GallerelHostPortMode"/>).
    /// </summary>
    public GallerelHostPortMode HostPortMode { get; set; }

    /// <summary>Pinned host port for SQL Server — optional. Ignored when null.</summary>
    public int? SqlServerHostPort { get; set; }

    /// <summary>The shared SQL password parameter — optional.</summary>
    public IResourceBuilder<ParameterResource>? SqlServerPassword { get; set; }

    /// <summary>
    /// Stable data-volume name for SQL Server — optional.
    /// </summary>
    public string? SqlServerDataVolumeName { get; set; }

    /// <summary>
    /// When true, databases are provisioned as ephemeral.
    /// </summary>
    public bool UseEphemeralDatabase { get; set; }

    /// <summary>Keycloak HTTP host port — optional. Ignored when null.</summary>
    public int? KeycloakHttpPort { get; set; }

    /// <summary>Keycloak management port — optional. Ignored when null.</summary>
    public int? KeycloakManagementPort { get; set; }

    /// <summary>Keycloak admin username override.</summary>
    public IResourceBuilder<ParameterResource>? KeycloakAdminUsername { get; set; }

    /// <summary>
    /// Keycloak admin password override.
    /// </summary>
    public IResourceBuilder<ParameterResource>? KeycloakAdminPassword { get; set; }

    /// <summary>Keycloak realm name — default "dev".</summary>
    public string KeycloakRealmName { get; set; } = "dev";

    /// <summary>
    /// Host directory for the Keycloak realm import — optional.
    /// </summary>
    public string? RealmImportDirectory { get; set; }

    /// <summary>Host port for the Web Client app — optional. Ignored when null.</summary>
    public int? WebClientHostPort { get; set; }

    /// <summary>Host port for the Web API app — optional. Ignored when null.</summary>
    public int? WebApiHostPort { get; set; }

    /// <summary>Host port for the Log API app — optional. Ignored when null.</summary>
    public int? LogApiHostPort { get; set; }

    /// <summary>Host port for the Logging Service app — optional. Ignored when null.</summary>
    public int? LoggingServiceHostPort { get; set; }

    /// <summary>Host port for the Monitoring Service app — optional. Ignored when null.</summary>
    public int? MonitoringServiceHostPort { get; set; }

    /// <summary>Host port for the MCP (Model Context Protocol) server — optional. Ignored when null.</summary>
    public int? McpServerHostPort { get; set; }

    /// <summary>
    /// Optional Product Key parameter.
    /// </summary>
    public IResourceBuilder<ParameterResource>? ProductKey { get; set; }

    /// <summary>
    /// Optional shared outbound API key parameter.
    /// </summary>
    public IResourceBuilder<ParameterResource>? XApiKey { get; set; }

    /// <summary>Secret for the web-client Keycloak client — optional.</summary>
    public IResourceBuilder<ParameterResource>? WebClientClientSecret { get; set; }

    /// <summary>Secret for the agent Keycloak client — optional.</summary>
    public IResourceBuilder<ParameterResource>? AgentClientSecret { get; set; }

    /// <summary>Secret for the agent-registration Keycloak client — optional.</summary>
    public IResourceBuilder<ParameterResource>? AgentRegistrationClientSecret { get; set; }

    /// <summary>
    /// Customer name — optional.
    /// </summary>
    public string? CustomerName { get; set; }

    /// <summary>Database type — default "Standalone".</summary>
    public string DatabaseType { get; set; } = "Standalone";

    /// <summary>Log service users — default "sa".</summary>
    public string LogServiceUsers { get; set; } = "sa";
}
