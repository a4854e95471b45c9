/*
 * Wires a web application's settings into options at startup and picks how secrets in them are
 * protected. AddSettingsProtection first classifies the deployment from the environment and
 * configuration, then registers a file-based or API-based save service and rotation service, or
 * throws for an unusable container setup. Next it binds each top-level section to its options
 * model, exposes them together as a scoped SettingsRoot, and finally registers secret management
 * and its background services. For API deployments the store default is applied as a
 * post-configure step, so it can see an explicit value and yield to it.
 */
using System;
using System.Collections.Generic;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsProtectionExtensions
{
    /// <summary>
    /// Key under the secret-management section; the two store ids below are compared against its
    /// value with exact, case-sensitive string equality.
    /// </summary>
    private const string DefaultCertificateStoreIdKey = "DefaultCertificateStoreId";
    private const string ApiCertificateStoreId = "ApiCertificateStore";
    private const string WindowsCertificateStoreId = "WindowsCertificateStore";

    /// <summary>
    /// Deployment shapes for a self-protecting web service, detected at runtime.
    /// </summary>
    private enum DeploymentKind
    {
        /// <summary>Core application outside a container - protection is written back to appsettings.json.</summary>
        CoreApplicationIis,

        /// <summary>Agent node outside a container - protection is written back to appsettings.json.</summary>
        AgentIisWindows,

        /// <summary>Agent node with certificates stored and retrieved via the Gallerel Web API.</summary>
        AgentApi,

        /// <summary>Core application in a container - certificates are stored and retrieved via the Gallerel Web API.</summary>
        CoreApplicationContainerApi,

        /// <summary>Container without api-certificate protection - fail fast.</summary>
        BadConfiguration
    }

    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
        // Deployment-based defaults, detected at runtime. Keys the operator
        // sets explicitly in configuration always win, so any setting can be forced.
        var configuration = builder.Configuration;
        // For the default section this gives "SecretManagement:DefaultCertificateStoreId", the
        // colon being the configuration path separator.
        var defaultCertificateStoreKey = settingsSection + ":" + DefaultCertificateStoreIdKey;

        // Runs before any options are registered, so a misconfigured container stops the host
        // while it is still being built.
        switch (GetDeploymentKind(configuration, settingsSection))
        {
            case DeploymentKind.AgentApi:
                if (!SaveProtectedSettingsToApiService.IsConfigured(configuration))
                    throw new InvalidOperationException(
                        $"The agent uses '{ApiCertificateStoreId}' but no Gallerel Web API endpoint is configured. " +
                        "Expected a URL in 'services:gallerel-webapicore:https:0' or 'services:gallerel-webapicore:http:0'.");

                builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToApiService>();

                // No json file will exist on remote machines
                builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();

                // This path registers no ProtectSettingsBackgroundService, so nothing here
                // rewrites a local settings file.
                DefaultToApiCertificateStore(builder, defaultCertificateStoreKey);
                break;

            case DeploymentKind.CoreApplicationIis:
            case DeploymentKind.AgentIisWindows:
                builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
                // Only these file-based deployments get the loop that periodically rewrites
                // appsettings.json.
                builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

                // json file will be updated on the same machine
                builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
                break;

            // Registers neither a save service nor a rotation service here; only the
            // certificate-store default is set.
            case DeploymentKind.CoreApplicationContainerApi:
                DefaultToApiCertificateStore(builder, defaultCertificateStoreKey);
                break;

            // Reached for a container whose resolved store is anything other than
            // ApiCertificateStore, for example an explicit WindowsCertificateStore.
            case DeploymentKind.BadConfiguration:
                throw new InvalidOperationException(
                    $"The application runs in a container but '{defaultCertificateStoreKey}' is '{configuration[defaultCertificateStoreKey]}'. " +
                    $"A container has no persistent Windows certificate store or certificate folder; set '{defaultCertificateStoreKey}' to '{ApiCertificateStoreId}'.");
        }

        // Environment settings configuration
        builder.Services.Configure<EnvironmentSettingsModel>(model =>
        {
            // Get<string> yields null when the section is missing, leaving Environment null.
            var environment = builder.Configuration.GetSection("Environment").Get<string>();

            model.Environment = environment;
        });

        // A Configure delegate is not tied to any section, so without this token source the
        // options monitor and snapshots would not be rebuilt when the Environment section reloads;
        // the section-bound Configure overloads below register such a source themselves.
        builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(builder.Configuration.GetSection("Environment")));

        // Version settings configuration
        builder.Services.Configure<VersionSettingsModel>(model =>
        {
            var environment = builder.Configuration.GetSection("Version").Get<string>();

            model.Version = environment;
        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(new ConfigurationChangeTokenSource<VersionSettingsModel>(builder.Configuration.GetSection("Version")));

        // AI Diagnostics configuration
        builder.Services.Configure<AiDiagnosticsSettingsModel>(builder.Configuration.GetSection("AiDiagnostics"));

        // Serilog configuration
        builder.Services.Configure<SerilogSettingsModel>(builder.Configuration.GetSection("Serilog"));

        // ConnectionStrings configuration
        builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
        {
            // Binds every child key of ConnectionStrings as a name/value pair; an absent section
            // yields null rather than an empty dictionary.
            var connectionStrings = builder.Configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>();

            model.ConnectionStrings = connectionStrings;
        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(builder.Configuration.GetSection("ConnectionStrings")));

        // Settings configuration
        builder.Services.Configure<AgentSettingsModel>(builder.Configuration.GetSection("Settings"));

        // RelaySettings configuration
        builder.Services.Configure<RelaySettings>(builder.Configuration.GetSection("Relay"));

        // AllowedHosts configuration
        builder.Services.Configure<AllowedHostsSettingsModel>(model =>
        {
            var allowedHosts = builder.Configuration.GetSection("AllowedHosts").Get<string>();

            model.AllowedHosts = allowedHosts;
        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts")));

        // Each scope gets a fresh SettingsRoot built from IOptionsSnapshot values, which are
        // computed once per scope, so one request sees a consistent view and later scopes pick up
        // reloaded configuration.
        builder.Services.AddScoped(sp =>
        {
            var environmentSettingsModel = sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel>>().Value;
            var versionSettingsModel = sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel>>().Value;
            var secretManagementModel = sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value;
            var aiDiagnosticsSettingsModel = sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value;
            var serilogSettingsModel = sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value;
            var connectionStringsSettingsModel = sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value;
            var agentSettingsModel = sp.GetRequiredService<IOptionsSnapshot<AgentSettingsModel>>().Value;
            var relaySettings = sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value;
            var allowedHostsSettingsModel = sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value;

            var model = new SettingsRoot(
                environmentSettingsModel,
                versionSettingsModel,
                secretManagementModel,
                aiDiagnosticsSettingsModel,
                serilogSettingsModel,
                connectionStringsSettingsModel,
                agentSettingsModel,
                relaySettings,
                allowedHostsSettingsModel);

            return model;
        });

        // Registered after the switch, yet the PostConfigure from DefaultToApiCertificateStore
        // still applies after every Configure of SecretManagementModel, whichever order they were
        // added in.
        builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));

        // These two hosted services are added in every deployment that got past the switch.
        builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
        builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
    }

    /// <summary>
    /// Determines the deployment shape from runtime signals:
    /// container (DOTNET_RUNNING_IN_CONTAINER), agent-node UniqueId and the configured certificate store.
    /// </summary>
    private static DeploymentKind GetDeploymentKind(IConfiguration configuration, string settingsSection)
    {
        // A missing or unparsable UniqueId, or Guid.Empty, marks the process as the core
        // application rather than an agent node.
        var isAgentNode = Guid.TryParse(configuration["UniqueId"], out var uniqueId) && uniqueId != Guid.Empty;
        // Only the exact text true, in any letter case, counts; an unset variable means not in a
        // container.
        var isContainer = string.Equals(
            Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER"),
            "true",
            StringComparison.OrdinalIgnoreCase);

        var configuredStore = configuration[settingsSection + ":" + DefaultCertificateStoreIdKey];
        // An empty or whitespace store falls back according to the container flag, so an unset
        // store never leads to BadConfiguration.
        if (string.IsNullOrWhiteSpace(configuredStore))
            configuredStore = isContainer ? ApiCertificateStoreId : WindowsCertificateStoreId;

        var storesLiveCertificatesInApi = configuredStore == ApiCertificateStoreId;

        // Core application
        if (isAgentNode == false)
        {
            // Outside a container the store does not matter; inside one, for example with no
            // UniqueId, DOTNET_RUNNING_IN_CONTAINER=true and no store set, the store resolves to
            // ApiCertificateStore and the result is CoreApplicationContainerApi.
            if (isContainer == false)
                return DeploymentKind.CoreApplicationIis;

            if (storesLiveCertificatesInApi)
                return DeploymentKind.CoreApplicationContainerApi;

            return DeploymentKind.BadConfiguration;
        }

        // Decentralized agent node
        if (storesLiveCertificatesInApi)
            return DeploymentKind.AgentApi;

        // Reached only for agent nodes whose store is not the API store; outside a container, for
        // example with no store set, this is the file-protected Windows case.
        if (isContainer == false)
            return DeploymentKind.AgentIisWindows;

        // An agent in a container whose store is explicitly set to something other than
        // ApiCertificateStore, since an empty store there has already become the API store.
        return DeploymentKind.BadConfiguration;
    }

    /// <summary>
    /// Registers a post-configure step that sets DefaultCertificateStoreId to ApiCertificateStore
    /// only when the configuration key is empty or whitespace; the key is read each time the
    /// options are built, so a later reload that adds an explicit value takes effect.
    /// </summary>
    private static void DefaultToApiCertificateStore(WebApplicationBuilder builder, string defaultCertificateStoreKey)
    {
        var configuration = builder.Configuration;

        builder.Services.PostConfigure<SecretManagementModel>(model =>
        {
            // An explicit value in configuration is preserved - operators can override any setting.
            if (string.IsNullOrWhiteSpace(configuration[defaultCertificateStoreKey]))
                model.DefaultCertificateStoreId = ApiCertificateStoreId;
        });
    }

    /// <summary>
    /// Appends the decryption source last, so for any key it also provides, its values override
    /// those from sources added earlier; returns the builder for chaining.
    /// </summary>
    public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
    {
        builder.Add(new DecryptionConfigurationSource(serviceProvider));

        return builder;
    }
}
