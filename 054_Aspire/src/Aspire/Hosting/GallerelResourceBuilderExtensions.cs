using System.Buffers.Binary;
using System.Collections.Immutable;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Aspire.Hosting.ApplicationModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Aspire.Hosting;

/// <summary>
/// Entry point for adding the Gallerel environment to an AppHost.
/// </summary>
public static class GallerelResourceBuilderExtensions
{
    /// <summary>Configuration key for the hostname containers use to reach host services (the .NET agents).</summary>
    private const string ContainerHostnameConfigKey = "AppHost:ContainerHostname";

    /// <summary>Default hostname containers use to reach host services on Docker Desktop.</summary>
    private const string DefaultContainerHostname = "host.docker.internal";

    /// <summary>
    /// The service containers wait for this job to run to completion, and AddDbInitJob also makes
    /// it a readiness gate of the environment.
    /// </summary>
    private const string DbInitResourceName = "gallerel-db-init";

    /// <summary>
    /// Read as Stable or Dynamic, ignoring case; a value here overrides
    /// GallerelResourceOptions.HostPortMode in run mode and plays no part in publish mode.
    /// </summary>
    private const string HostPortModeConfigKey = "Gallerel:HostPortMode";

    /// <summary>
    /// Stable ports come from aligned blocks starting here; only the first four ports of a block
    /// are assigned, in the order SQL Server, Keycloak http, Keycloak management, WebClient.
    /// </summary>
    private const int StableBlockFirstPort = 20000;

    /// <summary>
    /// Block stride: the four assigned ports never reach into the next block, so two identities
    /// that land in neighbouring blocks never share a port.
    /// </summary>
    private const int StableBlockSize = 8;

    /// <summary>
    /// 20000 + 3644 * 8 = 49152, so the last block runs from 49144 to 49151 and every stable port
    /// stays below 49152.
    /// </summary>
    private const int StableBlockCount = 3644;

    /// <summary>
    /// Environment variable names set on the Keycloak container to carry the WebClient's
    /// browser-facing URL and its dashboard URL for the imported realm.
    /// </summary>
    private const string WebClientUrlRealmPlaceholder = "GALLEREL_WEBCLIENT_URL";

    private const string WebClientDashboardUrlRealmPlaceholder = "GALLEREL_WEBCLIENT_DASHBOARD_URL";

    /// <summary>
    /// Parsed with bool.TryParse; when set it beats any WithLifetime call, with true meaning
    /// persistent and false meaning session containers.
    /// </summary>
    private const string UsePersistentContainersConfigKey = "Gallerel:UsePersistentContainers";

    /// <summary>
    /// Default for the gallerel-x-api-key parameter when neither the options nor
    /// Parameters:gallerel-x-api-key supply a value.
    /// </summary>
    private const string DefaultXApiKey = "<x-api-key>";

    /// <summary>
    /// Port every service container listens on inside the container; only the host side of the http
    /// endpoint can be pinned.
    /// </summary>
    private const int ServiceTargetPort = 8080;

    /// <summary>
    /// Its tail matches the Keycloak resource name used in AddKeycloakInfrastructure, so these keys
    /// read like service-discovery entries for that resource; renaming one without the other splits
    /// them.
    /// </summary>
    private const string IdpDiscoveryEnvPrefix = "services__identity-provider-discovery-endpoint";

    /// <summary>
    /// How long a reverse agent registration keeps retrying before the AppHost gives up and reports an error
    /// (for example when the ConfigDatabase never initializes). The next AppHost run retries it.
    /// </summary>
    private static readonly TimeSpan AgentRegistrationTimeout = TimeSpan.FromMinutes(10);

    /// <summary>Pause between agent registration attempts while the ConfigDatabase is initializing.</summary>
    private static readonly TimeSpan AgentRegistrationRetryDelay = TimeSpan.FromSeconds(1);

    /// <summary>Host ports used in publish mode (SQL Server, Keycloak http, Keycloak management, WebClient).</summary>
    private static readonly GallerelHostPorts ComposeParityHostPorts = new GallerelHostPorts(1234, 8080, 9000, 8081);

    /// <summary>
    /// Adds a reverse-pattern Gallerel agent (a .NET project) to the Gallerel environment, using the default
    /// agent options. See <see cref="WithAgent"/>.
    /// </summary>
    /// <param name="builder">The Gallerel environment builder.</param>
    /// <param name="agent">The agent's project resource.</param>
    public static IResourceBuilder<GallerelResource> WithReference(this IResourceBuilder<GallerelResource> builder, IResourceBuilder<ProjectResource> agent)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(agent);
        // Forwards with no configure callback, so the agent keeps the GallerelAgentOptions
        // defaults; a ProjectResource satisfies the IResourceWithEndpoints constraint of
        // WithAgent.
        return builder.WithAgent(agent);
    }

    /// <summary>
    /// Adds a Gallerel agent of a specific kind to the Gallerel environment. Use
    /// <see cref="GallerelAgentKind.Monitoring"/> for a monitoring agent (registered in the config database with its
    /// service URL) and <see cref="GallerelAgentKind.Log"/> for a log agent (registered by its log agent value id and
    /// pointed at the LogAPI). In run mode the agent gets the service discovery and identity provider settings
    /// through its environment, waits for the Gallerel environment, and is registered once the resources exist.
    /// </summary>
    /// <param name="builder">The Gallerel environment builder.</param>
    /// <param name="agent">The agent's resource.</param>
    /// <param name="configure">Optional options: kind, names, endpoint, polling interval.</param>
    public static IResourceBuilder<GallerelResource> WithAgent<TAgent>(
        this IResourceBuilder<GallerelResource> builder,
        IResourceBuilder<TAgent> agent,
        Action<GallerelAgentOptions>? configure = null) where TAgent : IResourceWithEndpoints
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(agent);

        // Options are built and validated before anything is added, so an invalid configuration
        // throws without leaving a half-registered agent behind.
        var options = new GallerelAgentOptions();
        configure?.Invoke(options);

        // RegisterAgentAsync later reads LogAgentValueId with the null-forgiving operator, so this
        // check is what keeps that Value access from throwing.
        if (options.Kind == GallerelAgentKind.Log && options.LogAgentValueId is null)
        {
            throw new DistributedApplicationException(
                $"Log agent '{options.Name ?? agent.Resource.Name}' requires GallerelAgentOptions.LogAgentValueId " +
                "(the [dbo].[LogAgentSources] value id — there is no universal default). Set it in the WithAgent " +
                "configure callback.");
        }

        // Only an explicitly set empty GUID is rejected; null stays allowed and simply leaves the
        // UniqueId variable unset in InjectAgentReverseEnvironment.
        if (options.UniqueId == Guid.Empty)
        {
            throw new DistributedApplicationException(
                $"Agent '{options.Name ?? agent.Resource.Name}' has GallerelAgentOptions.UniqueId set to " +
                $"Guid.Empty — the agent-side remote-configuration detection treats an empty GUID as unset. " +
                $"Provide a stable non-empty GUID, or leave UniqueId null for local file configuration.");
        }

        // Rejected before any environment is injected, so Registration__Enabled is never emitted
        // for an agent without a UniqueId.
        if (options.SelfRegister && options.UniqueId is null)
        {
            throw new DistributedApplicationException(
                $"Agent '{options.Name ?? agent.Resource.Name}' has GallerelAgentOptions.SelfRegister set without a " +
                $"UniqueId — self-registration keys on the agent's UniqueId (SelfRegisteringAgents.md D4). Set a " +
                $"stable non-empty GUID in UniqueId, or turn SelfRegister off.");
        }

        // The annotation is added in every mode, but only the run-mode event handler reads it;
        // each call adds one annotation, so adding the same agent twice starts two registration
        // tasks for it.
        builder.WithAnnotation(new GallerelAgentRegistrationAnnotation(agent.Resource, options));

        // Publish mode records the agent but wires nothing else: no host gateway, environment,
        // registration or wait.
        if (builder.ApplicationBuilder.ExecutionContext.IsRunMode)
        {
            if (options.Kind == GallerelAgentKind.Monitoring)
            {
                // Only monitoring agents need the monitoring service container to call into the
                // host; log agents are only given the LogAPI URL.
                EnsureMonitoringServiceReachesHost(builder.Resource);
            }

            InjectAgentReverseEnvironment(builder.ApplicationBuilder, builder.Resource, agent.Resource, options);
            EnsureAgentRegistrationSubscribed(builder);

            // Agents that support waits start only after the Gallerel resource is healthy, which
            // its readiness health check decides; resources without wait support start
            // independently.
            if (agent.Resource is IResourceWithWaitSupport waitingAgent)
            {
                builder.ApplicationBuilder.CreateResourceBuilder(waitingAgent).WaitFor(builder);
            }
        }

        return builder;
    }

    /// <summary>
    /// Lets the monitoring service container reach agents running on the host through host.docker.internal, also
    /// on Docker Engine. Idempotent — every monitoring agent added to this builder shares the same setting.
    /// </summary>
    private static void EnsureMonitoringServiceReachesHost(GallerelResource root)
    {
        // The flag keeps the --add-host arguments from being appended once per monitoring agent.
        if (root.MonitoringServiceHostGatewayAdded)
        {
            return;
        }

        // The flag is set only when the container is found, so a missing container leaves the next
        // call free to try again.
        if (root.ServiceContainerBuilders.TryGetValue("gallerel-monitoringservicecore", out var monitor))
        {
            monitor.WithContainerRuntimeArgs("--add-host", "host.docker.internal:host-gateway");
            root.MonitoringServiceHostGatewayAdded = true;
        }
    }

    /// <summary>
    /// Adds the agent registration credentials: the client the agents authenticate with, and the client
    /// self-registering agents register with. They default to development values unless configured or passed
    /// through the options.
    /// </summary>
    private static void AddAgentCredentialParameters(IDistributedApplicationBuilder builder, IResourceBuilder<GallerelResource> gallerel, GallerelResourceOptions options)
    {
        var root = gallerel.Resource;
        var agentClientIdParameter = AddDefaultedParameter(builder, "agent-client-id", "gallerel-agent");
        // When the caller supplies a secret parameter, no default one is created; the root then
        // points at the caller's parameter, and only parameters created here get a parent
        // relationship below.
        var agentClientSecretParameter = options.AgentClientSecret is null
            ? AddDefaultedParameter(builder, "agent-client-secret", "<client-secret>", secret: true)
            : null;
        var agentRegistrationClientIdParameter = AddDefaultedParameter(builder, "agent-registration-client-id", "gallerel-install");
        var agentRegistrationClientSecretParameter = options.AgentRegistrationClientSecret is null
            ? AddDefaultedParameter(builder, "agent-registration-client-secret", "<client-secret>", secret: true)
            : null;

        // InjectAgentReverseEnvironment reads these root properties when an agent's environment is
        // built; the client id and secret are only passed when both are set.
        root.AgentClientIdParameter = agentClientIdParameter;
        root.AgentClientSecretParameter = options.AgentClientSecret ?? agentClientSecretParameter;
        root.AgentRegistrationClientIdParameter = agentRegistrationClientIdParameter;
        root.AgentRegistrationClientSecretParameter = options.AgentRegistrationClientSecret ?? agentRegistrationClientSecretParameter;

        agentClientIdParameter.WithParentRelationship(gallerel);
        agentClientSecretParameter?.WithParentRelationship(gallerel);
        agentRegistrationClientIdParameter.WithParentRelationship(gallerel);
        agentRegistrationClientSecretParameter?.WithParentRelationship(gallerel);
    }

    /// <summary>
    /// Injects the Gallerel service discovery, identity provider and registration settings into the agent's
    /// environment, and for log agents the LogAPI base URL.
    /// </summary>
    private static void InjectAgentReverseEnvironment(
        IDistributedApplicationBuilder builder,
        GallerelResource root,
        IResourceWithEndpoints agent,
        GallerelAgentOptions options)
    {
        // Only resources that accept environment variables can be wired; others are still
        // registered through their annotation but get no settings.
        if (agent is not IResourceWithEnvironment environment)
        {
            return;
        }

        var agentBuilder = builder.CreateResourceBuilder(environment);

        // All keys below are written in one callback that runs when the agent's environment is
        // built, so it sees the identity provider mode and service set as they are after every
        // With* call, such as WithExternalIdentityProvider or WithoutMcpServer.
        if (options.InjectDiscoveryEnvironment)
        {
            agentBuilder.WithEnvironment(context =>
            {
                foreach (var (serviceName, service) in root.ServiceContainerBuilders)
                {
                    // One services__{name}__http__0 entry per service container still in the map,
                    // for example services__gallerel-logapicore__http__0 with that container's
                    // http URL.
                    context.EnvironmentVariables[$"services__{serviceName}__http__0"] = ServiceUrl(service);
                }

                // Null in None mode, or when the matching builder or URL is unset; then no
                // authentication keys are injected at all.
                var discoveryDocument = IdentityProviderDiscoveryDocument(root);
                if (discoveryDocument is not null)
                {
                    context.EnvironmentVariables[$"{IdpDiscoveryEnvPrefix}__http__0"] = discoveryDocument;

                    if (root.RequireHttpsMetadataParameter is { } requireHttpsMetadata)
                    {
                        context.EnvironmentVariables["Authentication__RequireHttpsMetadata"] = requireHttpsMetadata.Resource;
                    }

                    // Both the id and the secret must be known; otherwise the agent gets neither
                    // rather than one without the other.
                    if (root.AgentClientIdParameter is { } clientId && root.AgentClientSecretParameter is { } clientSecret)
                    {
                        context.EnvironmentVariables["Authentication__ClientId"] = clientId.Resource;
                        context.EnvironmentVariables["Authentication__ClientSecret"] = clientSecret.Resource;
                    }
                }

                if (options.UniqueId is { } uniqueId)
                {
                    // Format D gives the hyphenated 36-character form with no braces.
                    context.EnvironmentVariables["UniqueId"] = uniqueId.ToString("D");
                }

                // Registration__Enabled is set even without an identity provider; the registration
                // client credentials follow only when a discovery document exists and both
                // parameters are set.
                if (options.SelfRegister)
                {
                    context.EnvironmentVariables["Registration__Enabled"] = "true";

                    if (discoveryDocument is not null
                        && root.AgentRegistrationClientIdParameter is { } registrationClientId
                        && root.AgentRegistrationClientSecretParameter is { } registrationClientSecret)
                    {
                        context.EnvironmentVariables["Registration__ClientId"] = registrationClientId.Resource;
                        context.EnvironmentVariables["Registration__ClientSecret"] = registrationClientSecret.Resource;
                    }
                }
            });
        }

        // Kept outside the discovery block, so a log agent gets the LogAPI URL even when
        // InjectDiscoveryEnvironment is off; the key name comes from the options, and nothing is
        // set when the LogAPI container is not in the map.
        if (options.Kind == GallerelAgentKind.Log)
        {
            agentBuilder.WithEnvironment(context =>
            {
                if (root.ServiceContainerBuilders.TryGetValue("gallerel-logapicore", out var logApi))
                {
                    context.EnvironmentVariables[options.LogApiBaseUrlEnvironmentKey] = ServiceUrl(logApi);
                }
            });
        }
    }

    /// <summary>
    /// Returns the identity provider's discovery-document URL, or <c>null</c> when no identity provider is configured.
    /// </summary>
    private static object? IdentityProviderDiscoveryDocument(GallerelResource root) =>
        root.IdentityProviderMode switch
        {
            GallerelIdentityProviderMode.Keycloak when root.KeycloakBuilder is not null
                => ReferenceExpression.Create($"{root.KeycloakBuilder.GetEndpoint("http").Property(EndpointProperty.Url)}/realms/{root.KeycloakRealmName}/.well-known/openid-configuration"),
            GallerelIdentityProviderMode.External when root.ExternalIdentityProviderWellKnownUrl is not null
                => root.ExternalIdentityProviderWellKnownUrl,
            _ => null,
        };

    /// <summary>
    /// Subscribes once per Gallerel environment to the event raised after the resources have been created, and
    /// starts the agent registrations from there.
    /// </summary>
    private static void EnsureAgentRegistrationSubscribed(IResourceBuilder<GallerelResource> gallerel)
    {
        var root = gallerel.Resource;
        if (root.AgentRegistrationSubscribed)
        {
            return;
        }

        // The flag is set before subscribing, and the single handler reads all agent annotations
        // at event time, so agents added after the first WithAgent call are still registered
        // exactly once each.
        root.AgentRegistrationSubscribed = true;
        gallerel.ApplicationBuilder.Eventing.Subscribe<AfterResourcesCreatedEvent>((@event, _) =>
        {
            StartAgentRegistrations(root, @event.Services, @event.Model);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Starts one background registration per agent added to the environment.
    /// </summary>
    private static void StartAgentRegistrations(GallerelResource root, IServiceProvider services, DistributedApplicationModel model)
    {
        // Annotations are read once resources exist, not when WithAgent ran, so this covers every
        // agent added to the builder.
        var registrations = root.Annotations.OfType<GallerelAgentRegistrationAnnotation>().ToList();
        if (registrations.Count == 0)
        {
            return;
        }

        // Every task shares the application-stopping token, so shutting down the AppHost ends all
        // pending retries quietly.
        var appStopping = services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping;
        foreach (var annotation in registrations)
        {
            // Fire-and-forget: the event handler returns at once, and each task reports its own
            // outcome through logs and AgentRegistrationFailures; CancellationToken.None means
            // Task.Run always starts it.
            _ = Task.Run(() => RegisterAgentAsync(root, annotation, services, model, appStopping), CancellationToken.None);
        }
    }

    /// <summary>
    /// Registers one agent in the ConfigDatabase, retrying until the database is initialized and (for monitoring
    /// agents) the agent's endpoint is allocated, or until <see cref="AgentRegistrationTimeout"/> passes.
    /// </summary>
    private static async Task RegisterAgentAsync(
        GallerelResource root,
        GallerelAgentRegistrationAnnotation annotation,
        IServiceProvider services,
        DistributedApplicationModel model,
        CancellationToken appStopping)
    {
        // Registration messages go to the Gallerel environment's log, not to the agent's.
        var logger = services.GetRequiredService<ResourceLoggerService>().GetLogger(root);
        var registrationName = annotation.Options.Name ?? annotation.Agent.Name;

        // The agent is checked by reference against the model at event time; an agent no longer in
        // it is skipped with only a debug message.
        if (!model.Resources.Contains(annotation.Agent))
        {
            logger.LogDebug("Agent '{Name}' resource is no longer in the model (removed by a fixture?) — skipping registration.", registrationName);
            return;
        }

        // Linked to application stopping and capped at AgentRegistrationTimeout; the outer
        // handlers tell the two apart by checking appStopping, so only the timeout is reported as
        // an error.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(appStopping);
        timeout.CancelAfter(AgentRegistrationTimeout);
        var cancellationToken = timeout.Token;

        try
        {
            // Resolved once, under the same token; every attempt in the loop below reuses the
            // registrar built from it.
            var connectionString = await root.ConfigDatabaseBuilder.Resource.ConnectionStringExpression.GetValueAsync(cancellationToken).ConfigureAwait(false);
            if (string.IsNullOrEmpty(connectionString))
            {
                logger.LogError("Agent '{Name}' cannot be registered: the ConfigDatabase connection string did not resolve.", registrationName);
                root.AgentRegistrationFailures[registrationName] = "the ConfigDatabase connection string did not resolve";
                return;
            }

            // Read once per registration; ResolveAgentServiceUrl passes it to
            // GallerelAgentServiceUrl.Build together with the agent's allocated endpoint.
            var containerHost = ResolveContainerHostname(services);
            var registrar = new GallerelAgentRegistrar(connectionString, logger);
            var isMonitoring = annotation.Options.Kind == GallerelAgentKind.Monitoring;

            // Each pass needs the agent endpoint (monitoring only), then an initialized config
            // database, then the upsert; a missing step waits AgentRegistrationRetryDelay and
            // starts over, so with the defaults at most about 600 one-second pauses fit into the
            // ten minutes.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    string? serviceUrl = null;
                    if (isMonitoring)
                    {
                        // Log agents skip this step; a null URL means the agent's endpoint is not
                        // allocated yet.
                        serviceUrl = ResolveAgentServiceUrl(annotation, containerHost);
                        if (serviceUrl is null)
                        {
                            await Task.Delay(AgentRegistrationRetryDelay, cancellationToken).ConfigureAwait(false);
                            continue;
                        }
                    }

                    // Nothing is written until the config database reports itself initialized; the
                    // check is repeated on every pass rather than cached, so it notices when the
                    // DB-init job finishes.
                    if (!await registrar.IsConfigDatabaseInitializedAsync(cancellationToken).ConfigureAwait(false))
                    {
                        await Task.Delay(AgentRegistrationRetryDelay, cancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    if (isMonitoring)
                    {
                        // Returns the monitor id that the optional immediate sync below uses.
                        var monitorId = await registrar.UpsertMonitoringAgentAsync(
                            registrationName,
                            annotation.Options.UniqueId,
                            serviceUrl,
                            annotation.Options.PollingInterval,
                            annotation.Options.AuthenticationKey,
                            annotation.Options.Description,
                            cancellationToken).ConfigureAwait(false);

                        // Skipped when the monitoring service has no allocated http endpoint; the
                        // sync's result is not checked, so the registration counts as done once
                        // the upsert succeeded.
                        if (annotation.Options.RegisterImmediateSync && ResolveMonitoringServiceHostUrl(root) is { } monitoringServiceUrl)
                        {
                            await registrar.TrySyncMonitorAgentAsync(monitoringServiceUrl, monitorId, cancellationToken).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // LogAgentValueId is non-null here because WithAgent rejects log agents
                        // without it.
                        await registrar.UpsertLogAgentAsync(registrationName, annotation.Options.LogAgentValueId!.Value, cancellationToken).ConfigureAwait(false);
                    }

                    // A success removes any failure entry stored under the same registration name.
                    root.AgentRegistrationFailures.TryRemove(registrationName, out _);
                    return;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation goes straight to the outer handlers, so it is not mistaken for
                    // a failed attempt and retried.
                    throw;
                }
                catch (Exception exception)
                {
                    // Per-attempt errors, such as a refused database connection, are logged at
                    // debug level only and retried; if the delay itself is cancelled, the
                    // resulting exception reaches the outer handlers.
                    logger.LogDebug(exception, "Agent '{Name}' registration attempt failed; retrying.", registrationName);
                    await Task.Delay(AgentRegistrationRetryDelay, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        catch (OperationCanceledException) when (appStopping.IsCancellationRequested)
        {
        }
        catch (OperationCanceledException)
        {
            // Reached when the registration timeout fired while the application was still running.
            logger.LogError(
                "Agent '{Name}' was not registered within {Timeout}: the ConfigDatabase may not have finished initializing. It will be retried on the next AppHost run.",
                registrationName,
                AgentRegistrationTimeout);
            root.AgentRegistrationFailures[registrationName] = $"not registered within {AgentRegistrationTimeout}";
        }
        catch (Exception exception)
        {
            // Covers failures outside the retry loop, such as resolving the connection string.
            logger.LogError(exception, "Agent '{Name}' registration failed unexpectedly.", registrationName);
            root.AgentRegistrationFailures[registrationName] = "unexpected error: " + exception.Message;
        }
    }

    /// <summary>
    /// The URL the monitoring service container uses to reach the agent: the configured endpoint, else the first
    /// http(s) endpoint, addressed through the container hostname. <c>null</c> until the endpoint is allocated.
    /// </summary>
    private static string? ResolveAgentServiceUrl(GallerelAgentRegistrationAnnotation annotation, string containerHost)
    {
        // False before the agent has any endpoint annotations; RegisterAgentAsync then retries
        // after its delay.
        if (!annotation.Agent.TryGetEndpoints(out var endpoints))
        {
            return null;
        }

        var endpointList = endpoints.ToList();
        // The configured EndpointName wins, compared case-insensitively; if it matches nothing,
        // the first http or https endpoint is used, so a project with only an https endpoint
        // resolves to that one.
        var endpoint = endpointList.FirstOrDefault(e => string.Equals(e.Name, annotation.Options.EndpointName, StringComparison.OrdinalIgnoreCase))
            ?? endpointList.FirstOrDefault(e => e.UriScheme == "http" || e.UriScheme == "https");

        // An endpoint that exists but has no allocated address yet also yields null, so the caller
        // retries.
        var allocated = endpoint?.AllocatedEndpoint;
        if (allocated is null)
        {
            return null;
        }

        return GallerelAgentServiceUrl.Build(allocated.UriScheme, allocated.Address, allocated.Port, containerHost, annotation.Options.PathSuffix);
    }

    /// <summary>
    /// The hostname containers use to reach host services: <c>AppHost:ContainerHostname</c>, else host.docker.internal.
    /// </summary>
    private static string ResolveContainerHostname(IServiceProvider services)
    {
        // A blank value counts as unset; anything else is used exactly as configured.
        var configured = services.GetRequiredService<IConfiguration>()[ContainerHostnameConfigKey];
        return string.IsNullOrWhiteSpace(configured) ? DefaultContainerHostname : configured;
    }

    /// <summary>
    /// The allocated host URL of the monitoring service container's http endpoint, or <c>null</c>.
    /// </summary>
    private static string? ResolveMonitoringServiceHostUrl(GallerelResource root)
    {
        // Both the container and its endpoints must exist; otherwise no immediate sync is
        // attempted.
        if (!root.ServiceContainerBuilders.TryGetValue("gallerel-monitoringservicecore", out var monitor)
            || !monitor.Resource.TryGetEndpoints(out var endpoints))
        {
            return null;
        }

        // The allocated host-side URL is used because the AppHost process, not a container, makes
        // this call.
        return endpoints.FirstOrDefault(e => e.Name == "http")?.AllocatedEndpoint?.UriString;
    }

    /// <summary>
    /// Adds the Gallerel environment: SQL Server with the config database, the Keycloak identity provider, the
    /// Gallerel service containers and the DB-init job, grouped under one parent resource whose health reports the
    /// environment's readiness.
    /// </summary>
    /// <param name="builder">The AppHost builder.</param>
    /// <param name="name">The name of the Gallerel environment resource.</param>
    /// <param name="configure">Optional environment options.</param>
    public static IResourceBuilder<GallerelResource> AddGallerel(
        this IDistributedApplicationBuilder builder,
        string name = "gallerel",
        Action<GallerelResourceOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentException.ThrowIfNullOrEmpty(name);

        var options = new GallerelResourceOptions();
        configure?.Invoke(options);

        // Ports are resolved and validated first, so a bad port or a collision throws before any
        // resource is added.
        var hostPorts = ResolveHostPorts(builder, options);

        var resource = new GallerelResource(name);
        // The parent resource runs no process of its own; its state comes from the handlers below
        // and its readiness from the health check.
        var gallerel = builder.AddResource(resource).WithInitialState(new CustomResourceSnapshot
        {
            ResourceType = "GallerelEnvironment",
            CreationTimeStamp = DateTime.Now,
            State = new ResourceStateSnapshot(KnownResourceStates.NotStarted, KnownResourceStateStyles.Info),
            Properties = ImmutableArray<ResourcePropertySnapshot>.Empty,
        });

        var healthCheckKey = name + "_readiness";
        // The check key is per environment, for example gallerel_readiness, so environments with
        // different names get separate checks; Evaluate receives the resource itself and so sees
        // what is gathered on it after startup.
        builder.Services.AddHealthChecks().AddCheck(healthCheckKey, () => GallerelEnvironmentReadiness.Evaluate(resource));
        gallerel.WithHealthCheck(healthCheckKey);

        if (builder.ExecutionContext.IsRunMode)
        {
            // Runs before start, so the configured lifetime overrides lifetimes set directly on
            // children after AddGallerel, and the ephemeral-database warning is logged.
            builder.Eventing.Subscribe<BeforeStartEvent>((@event, _) =>
            {
                EnforceLifetimeAtStartup(builder, @event.Services, resource);
                return Task.CompletedTask;
            });

            builder.Eventing.Subscribe<BeforeStartEvent>((@event, _) =>
                PublishStateAsync(@event.Services, resource, KnownResourceStates.Starting, KnownResourceStateStyles.Info));

            // Running here only means the environment was initialized; whether it is ready is
            // reported by the health check.
            gallerel.OnInitializeResource(async (_, @event, _) =>
            {
                await PublishStateAsync(@event.Services, resource, KnownResourceStates.Running, KnownResourceStateStyles.Success).ConfigureAwait(false);
                // The watcher starts once, when the parent resource is initialized.
                StartChildStateWatcher(@event.Services, resource);
            });
        }

        // Order matters: the service containers read the SQL Server builder for their connection
        // settings, the DB-init job reads the core parameters, the SQL Server builder and the
        // service containers, and lifetimes are applied last, once every container exists.
        AddCoreParameters(builder, gallerel, options);
        AddSqlServerInfrastructure(builder, gallerel, options, hostPorts);
        AddKeycloakInfrastructure(builder, gallerel, options, hostPorts);
        AddServiceContainers(builder, gallerel, options, hostPorts);
        AddAgentCredentialParameters(builder, gallerel, options);
        AddDbInitJob(builder, gallerel, options);
        ApplyLifetimeToChildren(builder, resource);

        return gallerel;
    }

    /// <summary>
    /// Shows the resource as a child of the Gallerel environment.
    /// </summary>
    internal static IResourceBuilder<T> WithGallerelParent<T>(this IResourceBuilder<T> child, IResourceBuilder<GallerelResource> gallerel) where T : IResource
        => child.WithParentRelationship(gallerel.Resource);

    /// <summary>
    /// Publishes a new state for the Gallerel environment resource.
    /// </summary>
    private static async Task PublishStateAsync(IServiceProvider services, GallerelResource resource, string state, string style)
    {
        // StartTimeStamp is set only on the transition to Running; Starting keeps the earlier
        // value.
        await services.GetRequiredService<ResourceNotificationService>().PublishUpdateAsync(resource, snapshot => snapshot with
        {
            StartTimeStamp = state == KnownResourceStates.Running ? DateTime.Now : snapshot.StartTimeStamp,
            State = new ResourceStateSnapshot(state, style),
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Tracks the snapshots of the other resources for the environment's readiness, and logs a hint once per
    /// Gallerel image container that fails to start.
    /// </summary>
    private static void StartChildStateWatcher(IServiceProvider services, GallerelResource resource)
    {
        var notifications = services.GetRequiredService<ResourceNotificationService>();
        var loggerService = services.GetRequiredService<ResourceLoggerService>();
        var stopping = services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping;
        // Captured once at watcher start, so only containers in the registry list at that moment
        // get the image-pull hint.
        var gallerelImageContainers = resource.RegistryImageContainers.Select(c => c.Resource).ToHashSet();
        // Ensures at most one hint per container name, even when a resource reports FailedToStart
        // repeatedly.
        var warned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        _ = Task.Run(async () =>
        {
            try
            {
                await foreach (var resourceEvent in notifications.WatchAsync(stopping).ConfigureAwait(false))
                {
                    // The parent's own updates are skipped, so it never records itself as a child.
                    if (ReferenceEquals(resourceEvent.Resource, resource))
                    {
                        continue;
                    }

                    // Every other resource in the model is recorded, not only Gallerel children,
                    // keyed by name, with the latest snapshot replacing the earlier one.
                    resource.ChildSnapshots[resourceEvent.Resource.Name] = resourceEvent.Snapshot;

                    if (resourceEvent.Snapshot.State?.Text == KnownResourceStates.FailedToStart
                        && resourceEvent.Resource is ContainerResource container
                        && gallerelImageContainers.Contains(container)
                        && warned.Add(resourceEvent.Resource.Name))
                    {
                        // Uses the last image annotation; registry r, image gallerel/webapicore
                        // and tag t give r/gallerel/webapicore:t in the message.
                        var image = resourceEvent.Resource.Annotations.OfType<ContainerImageAnnotation>().LastOrDefault();
                        var imageName = image is null ? "<unknown image>" : $"{image.Registry}/{image.Image}:{image.Tag}";
                        // The extra hint appears only when the container still uses the registry
                        // this package configures by default.
                        var anonymousHint = image?.Registry == "containers.example"
                            ? " (containers.example allows anonymous pulls — no docker login needed)"
                            : string.Empty;

                        loggerService.GetLogger(resourceEvent.Resource).LogError(
                            "'{Resource}' failed to start. If the container logs show an image-pull error for {Image}: " +
                            "verify the registry is reachable{AnonymousHint} and that the tag exists for this release. " +
                            "A mirror or different release can be selected with WithImageRegistry(...)/WithImageTag(...) " +
                            "on the Gallerel resource.",
                            resourceEvent.Resource.Name,
                            imageName,
                            anonymousHint);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }, CancellationToken.None);
    }

    /// <summary>
    /// Adds the DB-init job container, which deploys the config database DACPAC and seeds the environment's
    /// settings, then exits. The service containers wait for its successful completion.
    /// </summary>
    private static void AddDbInitJob(IDistributedApplicationBuilder builder, IResourceBuilder<GallerelResource> gallerel, GallerelResourceOptions options)
    {
        // Reads builders stored by the earlier steps, so this must run after AddCoreParameters,
        // AddSqlServerInfrastructure and AddServiceContainers.
        var root = gallerel.Resource;
        var sqlServerBuilder = root.SqlServerBuilder;
        var sqlServerPassword = sqlServerBuilder.Resource.PasswordParameter;

        // Runs as user 0:0 and starts the PowerShell script directly; values such as the product
        // key go in as arguments, and service URLs and database settings as environment variables.
        var dbInit = builder.AddContainer(DbInitResourceName, "gallerel/db-init")
            .WithImageRegistry("containers.example")
            .WithImageTag(GallerelContainerImageTags.Tag)
            .WithContainerRuntimeArgs("--user", "0:0")
            .WithEntrypoint("pwsh")
            .WithArgs("-ExecutionPolicy", "Bypass", "-File", "/scripts/db-init.ps1",
                        "-ProductKey", root.ProductKeyParameter.Resource,
                        "-XApiKey", root.XApiKeyParameter.Resource,
                        "-EnvironmentName", root.EnvironmentName,
                        "-CustomerName", root.CustomerNameParameter.Resource,
                        "-LogServiceUsers", root.LogServiceUsers,
                        "-DatabaseType", root.DatabaseType,
                        "-DacpacPath", "/dacpac/Gallerel.ConfigDatabase.dacpac",
                        "-SqlPackagePath", "/opt/sqlpackage/sqlpackage")
            .WithEnvironment("WEB_CLIENT_URL", ServiceUrlWithSuffix(root, "gallerel-webclientcore", "/WebClient"))
            .WithEnvironment("WEB_API_URL", ServiceUrlWithSuffix(root, "gallerel-webapicore", "/WebAPI"))
            .WithEnvironment("LOG_API_URL", ServiceUrlWithSuffix(root, "gallerel-logapicore", "/LogAPI"))
            .WithEnvironment("LOGGING_SERVICE_URL", ServiceUrlWithSuffix(root, "gallerel-loggingservicecore", "/Service/Logging/"))
            .WithEnvironment("MONITORING_SERVICE_URL", ServiceUrlWithSuffix(root, "gallerel-monitoringservicecore", "/Service/Monitoring/"))
            .WithEnvironment("CONNECTION_STRING", root.ConfigDatabaseConnectionString)
            .WithEnvironment("SQL_PASSWORD", ReferenceExpression.Create($"{sqlServerPassword}"))
            .WithGallerelParent(gallerel);

        // A callback, so the mode chosen later by WithExternalIdentityProvider or
        // WithoutAuthentication decides whether IDP_WELLKNOWN_DOCS is set; in None mode it is not
        // set at all.
        dbInit.WithEnvironment(context =>
        {
            switch (root.IdentityProviderMode)
            {
                case GallerelIdentityProviderMode.Keycloak when root.KeycloakBuilder is not null:
                    var http = root.KeycloakBuilder.GetEndpoint("http");
                    context.EnvironmentVariables["IDP_WELLKNOWN_DOCS"] = ReferenceExpression.Create($"{http.Property(EndpointProperty.Url)}/realms/{root.KeycloakRealmName}/.well-known/openid-configuration");
                    break;
                case GallerelIdentityProviderMode.External when root.ExternalIdentityProviderWellKnownUrl is not null:
                    context.EnvironmentVariables["IDP_WELLKNOWN_DOCS"] = root.ExternalIdentityProviderWellKnownUrl;
                    break;
            }
        });

        // The job starts only once SQL Server is ready, since it deploys the DACPAC into it.
        dbInit.WaitFor(sqlServerBuilder);

        root.DbInitBuilder = dbInit;
        root.RegistryImageContainers.Add(dbInit);

        // Every service container waits for SQL Server and for the job to exit successfully, so
        // none starts before the database has been deployed.
        foreach (var service in root.ServiceContainerBuilders.Values)
        {
            service.WaitFor(sqlServerBuilder);
            service.WaitForCompletion(dbInit);
        }

        // Only the WebAPI, WebClient and MCP server wait for Keycloak; RemoveKeycloakResources
        // later drops these waits if Keycloak is removed.
        if (root.KeycloakBuilder is not null)
        {
            foreach (var serviceName in new[] { "gallerel-webapicore", "gallerel-webclientcore", "gallerel-mcpserver" })
            {
                if (root.ServiceContainerBuilders.TryGetValue(serviceName, out var service))
                {
                    service.WaitFor(root.KeycloakBuilder);
                }
            }
        }

        // The environment is only ready once the DB-init job has run to completion.
        root.Annotations.Add(new GallerelReadinessGateAnnotation(dbInit.Resource, GallerelReadinessGateKind.RanToCompletion));
    }

    /// <summary>
    /// Builds a <c>{url}{suffix}</c> expression for a Gallerel service container's http endpoint.
    /// </summary>
    private static ReferenceExpression ServiceUrlWithSuffix(GallerelResource root, string serviceName, string suffix)
    {
        var endpoint = root.ServiceContainerBuilders[serviceName].GetEndpoint("http");
        return ReferenceExpression.Create($"{endpoint.Property(EndpointProperty.Url)}{suffix}");
    }

    /// <summary>
    /// Resolves the host ports published for the environment's endpoints: pinned options or configuration values
    /// first, then the defaults of the host port mode. A <c>null</c> port is left to the AppHost.
    /// </summary>
    /// <returns>The resolved ports.</returns>
    private static GallerelHostPorts ResolveHostPorts(IDistributedApplicationBuilder builder, GallerelResourceOptions options)
    {
        // Publish mode always gets the compose-parity ports; stable and dynamic mode apply to run mode only.
        var defaults = builder.ExecutionContext.IsPublishMode
            ? ComposeParityHostPorts
            : (ResolveHostPortMode(builder, options) == GallerelHostPortMode.Dynamic
                ? new GallerelHostPorts(null, null, null, null)
                : DeriveStableHostPorts(builder));

        // Each port follows configuration, then option, then the mode's default; the secondary
        // service ports have no default in any mode, so unless pinned they stay null and the
        // AppHost picks them.
        var ports = new GallerelHostPorts(
            ResolveHostPort(builder, "SqlServerHostPort", options.SqlServerHostPort, defaults.SqlServer),
            ResolveHostPort(builder, "KeycloakHttpPort", options.KeycloakHttpPort, defaults.KeycloakHttp),
            ResolveHostPort(builder, "KeycloakManagementPort", options.KeycloakManagementPort, defaults.KeycloakManagement),
            ResolveHostPort(builder, "WebClientHostPort", options.WebClientHostPort, defaults.WebClient))
        {
            WebApi = ResolveHostPort(builder, "WebApiHostPort", options.WebApiHostPort, null),
            LogApi = ResolveHostPort(builder, "LogApiHostPort", options.LogApiHostPort, null),
            LoggingService = ResolveHostPort(builder, "LoggingServiceHostPort", options.LoggingServiceHostPort, null),
            MonitoringService = ResolveHostPort(builder, "MonitoringServiceHostPort", options.MonitoringServiceHostPort, null),
            McpServer = ResolveHostPort(builder, "McpServerHostPort", options.McpServerHostPort, null),
        };

        // Runs after pins are applied, so a pin that collides with a stable or compose-parity
        // default is caught too.
        EnsureDistinctHostPorts(ports);
        return ports;
    }

    /// <summary>
    /// Fails fast when two Gallerel host ports are the same, instead of the second container failing to bind
    /// later during the start.
    /// </summary>
    private static void EnsureDistinctHostPorts(GallerelHostPorts ports)
    {
        // Unset ports never collide; a group with more than one entry becomes text such as "20096:
        // A, B", where A and B are the names Named() returns.
        var collisions = ports.Named()
            .Where(p => p.HostPort is not null)
            .GroupBy(p => p.HostPort)
            .Where(g => g.Count() > 1)
            .Select(g => $"{g.Key}: {string.Join(", ", g.Select(p => p.Name))}")
            .ToList();

        if (collisions.Count > 0)
        {
            throw new DistributedApplicationException(
                $"Two Gallerel host ports are the same ({string.Join("; ", collisions)}). Pin a different port " +
                $"for one of them, in {nameof(GallerelResourceOptions)} or the Gallerel:{{Option}} configuration value.");
        }
    }

    /// <summary>
    /// Host port mode from the <c>Gallerel:HostPortMode</c> configuration, falling back to the
    /// <see cref="GallerelResourceOptions.HostPortMode"/> option. Per-port pins (options or configuration) always
    /// apply on top of either mode.
    /// </summary>
    private static GallerelHostPortMode ResolveHostPortMode(IDistributedApplicationBuilder builder, GallerelResourceOptions options)
    {
        // Consulted only outside publish mode, by ResolveHostPorts.
        var configured = builder.Configuration[HostPortModeConfigKey];
        if (string.IsNullOrWhiteSpace(configured))
        {
            return options.HostPortMode;
        }

        // Enum.TryParse also accepts numeric text such as "7", so IsDefined rejects numbers that
        // match no mode; "dynamic" maps to Dynamic because case is ignored.
        if (Enum.TryParse<GallerelHostPortMode>(configured, ignoreCase: true, out var mode)
            && Enum.IsDefined(mode))
        {
            return mode;
        }

        throw new DistributedApplicationException(
            $"The configuration value '{HostPortModeConfigKey}' is '{configured}'. Use " +
            $"'{GallerelHostPortMode.Stable}' or '{GallerelHostPortMode.Dynamic}', or remove the value.");
    }

    /// <summary>
    /// Resolves one host port: the <c>Gallerel:{Option}</c> configuration value wins, then the value from
    /// <see cref="GallerelResourceOptions"/>, then the <paramref name="fallback"/>.
    /// </summary>
    private static int? ResolveHostPort(IDistributedApplicationBuilder builder, string name, int? option, int? fallback)
    {
        // The name SqlServerHostPort reads Gallerel:SqlServerHostPort; a value of 14330 there wins
        // over any option, while an empty or blank value falls through to the option and then the
        // fallback.
        var configKey = "Gallerel:" + name;
        var configured = builder.Configuration[configKey];

        if (string.IsNullOrWhiteSpace(configured))
        {
            // The option is validated only here, when configuration does not replace it; a null
            // option yields the fallback, which is not validated.
            return ValidatePort(option, $"{nameof(GallerelResourceOptions)}.{name}") ?? fallback;
        }

        // NumberStyles.None rejects signs, spaces and separators, so " 1433" or "-1" throw the
        // not-a-port error, while "70000" parses and then fails ValidatePort.
        if (int.TryParse(configured, NumberStyles.None, CultureInfo.InvariantCulture, out var port))
        {
            return ValidatePort(port, configKey);
        }

        throw new DistributedApplicationException(
            $"The configuration value '{configKey}' is '{configured}', which is not a port number. Use a port " +
            $"between 1 and 65535, or remove the value.");
    }

    /// <summary>
    /// Null passes through unchanged and means no pin; 0, negatives and values above 65535 throw,
    /// naming the option or configuration key in the message.
    /// </summary>
    private static int? ValidatePort(int? port, string source)
    {
        if (port is null or (>= 1 and <= 65535))
        {
            return port;
        }

        throw new DistributedApplicationException($"{source} is {port}, which is not a port number. Use a port between 1 and 65535.");
    }

    /// <summary>
    /// Derives this environment's stable host ports (<see cref="GallerelHostPortMode.Stable"/>) from the AppHost
    /// identity, so the ports survive AppHost restarts. The ports come from one aligned 8-port block in
    /// [20000, 49152).
    /// </summary>
    private static GallerelHostPorts DeriveStableHostPorts(IDistributedApplicationBuilder builder)
    {
        // The identity is hashed again with SHA-256, so any identity string, even a long directory
        // path, becomes 32 bytes whose first four choose the block.
        var fingerprint = SHA256.HashData(Encoding.UTF8.GetBytes(GetAppHostIdentity(builder)));
        // If the first four bytes read little-endian as 7300, then 7300 % 3644 = 12 and first =
        // 20000 + 12 * 8 = 20096.
        var first = StableBlockFirstPort + (int)(BinaryPrimitives.ReadUInt32LittleEndian(fingerprint) % StableBlockCount) * StableBlockSize;
        // Continuing that example, the ports are 20096 to 20099 in the GallerelHostPorts
        // constructor order; 20100 to 20103 stay unused.
        return new GallerelHostPorts(first, first + 1, first + 2, first + 3);
    }

    /// <summary>
    /// The AppHost identity: the configured <c>AppHost:Sha256</c> value, or else a hash of the AppHost directory.
    /// Either way it stays stable across AppHost restarts.
    /// </summary>
    private static string GetAppHostIdentity(IDistributedApplicationBuilder builder)
        => builder.Configuration["AppHost:Sha256"] ?? Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.AppHostDirectory)));

    /// <summary>
    /// The URL a host browser uses to reach an endpoint. In publish mode with a published host port it is
    /// <c>{scheme}://localhost:{port}</c>; otherwise the endpoint's URL on the localhost network.
    /// </summary>
    private static ReferenceExpression BrowserFacingUrl<T>(
        IDistributedApplicationBuilder builder,
        IResourceBuilder<T> resource,
        string endpointName,
        int? publishedHostPort) where T : IResourceWithEndpoints
    {
        if (builder.ExecutionContext.IsPublishMode && publishedHostPort is int port)
        {
            var endpoint = resource.GetEndpoint(endpointName);
            return ReferenceExpression.Create($"{endpoint.Property(EndpointProperty.Scheme)}://localhost:{port.ToString(CultureInfo.InvariantCulture)}");
        }

        // Otherwise the endpoint is resolved for the localhost network, giving its address as seen
        // from the host.
        var run = resource.GetEndpoint(endpointName, KnownNetworkIdentifiers.LocalhostNetwork);
        return ReferenceExpression.Create($"{run.Property(EndpointProperty.Url)}");
    }

    /// <summary>
    /// The browser-facing dashboard URL. In run mode, when the AppHost's <c>ASPNETCORE_URLS</c> uses a
    /// <c>*.dev.localhost</c> host, it is <c>{scheme}://{resource-name}-{AppHost-label}.dev.localhost:{port}</c>;
    /// otherwise it falls back to <see cref="BrowserFacingUrl"/>.
    /// </summary>
    private static ReferenceExpression DashboardUrl<T>(
        IDistributedApplicationBuilder builder,
        IResourceBuilder<T> resource,
        string endpointName,
        int? publishedHostPort) where T : IResourceWithEndpoints
    {
        if (!builder.ExecutionContext.IsPublishMode && DashboardDevLocalhostAppHostLabel(builder.Configuration["ASPNETCORE_URLS"]) is { } appHostLabel)
        {
            var endpoint = resource.GetEndpoint(endpointName, KnownNetworkIdentifiers.LocalhostNetwork);
            return ReferenceExpression.Create($"{endpoint.Property(EndpointProperty.Scheme)}://{resource.Resource.Name.ToLowerInvariant()}-{appHostLabel}.dev.localhost:{endpoint.Property(EndpointProperty.Port)}");
        }

        return BrowserFacingUrl(builder, resource, endpointName, publishedHostPort);
    }

    /// <summary>
    /// The AppHost label from the first URL in <c>ASPNETCORE_URLS</c>: its host without the
    /// <c>.dev.localhost</c> suffix and without a trailing <c>-apphost</c>, <c>_apphost</c> or <c>.apphost</c>,
    /// or <c>null</c> when the host is not a <c>*.dev.localhost</c> host.
    /// </summary>
    private static string? DashboardDevLocalhostAppHostLabel(string? dashboardUrls)
    {
        // Only the first non-empty URL counts; a null or unparsable value returns null through
        // Uri.TryCreate.
        var first = dashboardUrls?.Split(';', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        if (!Uri.TryCreate(first, UriKind.Absolute, out var url)
            || !url.Host.EndsWith(".dev.localhost", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Cuts at the first .dev.localhost occurrence; Uri has already lowercased the host.
        var washed = url.Host[..url.Host.IndexOf(".dev.localhost", StringComparison.OrdinalIgnoreCase)];
        // At most one suffix is removed, checked in the order -, _, .; shop-apphost becomes shop,
        // while a bare apphost.dev.localhost keeps apphost because no separator precedes it.
        foreach (var separator in new[] { '-', '_', '.' })
        {
            var suffix = separator + "apphost";
            if (washed.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                return washed[..^suffix.Length];
            }
        }

        return washed;
    }

    /// <summary>
    /// Once the AppHost has allocated the resource's endpoints, logs the host-reachable address as a single
    /// line on the Gallerel environment's log.
    /// </summary>
    private static void LogHostAddressWhenAllocated<T>(
        IResourceBuilder<T> resource,
        GallerelResource root,
        string endpointName,
        Func<EndpointReference, string> describe) where T : IResourceWithEndpoints
    {
        // The callback runs when the AppHost allocates endpoints; the IsAllocated check means
        // describe only reads allocated values such as Url or Port.
        resource.OnResourceEndpointsAllocated((_, @event, _) =>
        {
            var endpoint = resource.GetEndpoint(endpointName);
            if (endpoint.IsAllocated)
            {
                var logger = @event.Services.GetRequiredService<ResourceLoggerService>().GetLogger(root);
                logger.LogInformation("{HostAddress}", describe(endpoint));
            }

            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Adds the Keycloak identity provider for the Gallerel stack, with a management endpoint, the realm import,
    /// and the WebClient's URLs as realm placeholders. Everything it creates is recorded as owned by the
    /// environment, so it can be removed again when Gallerel does not use Keycloak.
    /// </summary>
    private static void AddKeycloakInfrastructure(IDistributedApplicationBuilder builder, IResourceBuilder<GallerelResource> gallerel, GallerelResourceOptions options, GallerelHostPorts hostPorts)
    {
        var root = gallerel.Resource;
        IResourceBuilder<ParameterResource>? ownedAdminUsername = null;
        IResourceBuilder<ParameterResource>? ownedAdminPassword = null;

        // A caller-supplied parameter is used as is; otherwise one is created only when
        // Parameters:gallerel-keycloak-admin-user is set, and it is recorded in
        // KeycloakOwnedResources so removing Keycloak removes it too.
        var adminUsername = options.KeycloakAdminUsername;
        if (adminUsername is null)
        {
            adminUsername = AddConfigurationBackedParameterIfPresent(builder, "gallerel-keycloak-admin-user", secret: false, root.KeycloakOwnedResources);
            ownedAdminUsername = adminUsername;
        }

        var adminPassword = options.KeycloakAdminPassword;
        if (adminPassword is null)
        {
            adminPassword = AddConfigurationBackedParameterIfPresent(builder, "gallerel-keycloak-admin-password", secret: true, root.KeycloakOwnedResources);
            ownedAdminPassword = adminPassword;
        }

        // Taken after the admin parameters, which are already recorded as owned, so the difference
        // below catches only what AddKeycloak itself adds.
        var resourcesBeforeKeycloak = builder.Resources.ToHashSet();

        // A null KeycloakHttp port lets the AppHost choose one; the management endpoint is created
        // if it does not exist yet and gets its pinned host port when one is set.
        var keycloakBuilder = builder.AddKeycloak("identity-provider-discovery-endpoint", hostPorts.KeycloakHttp, adminUsername, adminPassword)
            .WithImageRegistry("quay.io")
            .WithImage("keycloak/keycloak", "26.2")
            .WithEndpoint("management", endpoint => endpoint.Port = hostPorts.KeycloakManagement, createIfNotExists: true)
            .WithEnvironment("KC_HTTP_ENABLED", "true")
            .WithGallerelParent(gallerel);

        // KC_HOSTNAME_BACKCHANNEL_DYNAMIC makes Keycloak derive the back-channel endpoint from the host that made
        // the request, so container-issued calls stay on the container network.
        keycloakBuilder
            .WithEnvironment("KC_HOSTNAME", DashboardUrl(builder, keycloakBuilder, "http", hostPorts.KeycloakHttp))
            .WithEnvironment("KC_HOSTNAME_BACKCHANNEL_DYNAMIC", "true");

        // A callback because the WebClient container is only added later by AddServiceContainers;
        // by the time the callback runs, the map holds it.
        keycloakBuilder.WithEnvironment(context =>
        {
            if (root.ServiceContainerBuilders.TryGetValue("gallerel-webclientcore", out var webClient))
            {
                context.EnvironmentVariables[WebClientUrlRealmPlaceholder] = BrowserFacingUrl(builder, webClient, "http", hostPorts.WebClient);
                context.EnvironmentVariables[WebClientDashboardUrlRealmPlaceholder] = DashboardUrl(builder, webClient, "http", hostPorts.WebClient);
            }
        });

        LogHostAddressWhenAllocated(keycloakBuilder, root, "http", endpoint => "Keycloak admin console: " + endpoint.Url);

        // HTTP only, in line with KC_HTTP_ENABLED above and the require-https-metadata default of
        // false.
        keycloakBuilder.WithoutHttpsCertificate();

        // An explicit realm import directory wins over the realm embedded in the package.
        var importDirectory = options.RealmImportDirectory ?? MaterializeEmbeddedRealm(builder);

        // Receives a directory: either the caller's own or the one MaterializeEmbeddedRealm fills
        // under obj in the AppHost directory.
        keycloakBuilder.WithRealmImport(importDirectory);

        // Resources created along with Keycloak are owned too, so removing Keycloak removes them as well.
        root.KeycloakOwnedResources.AddRange(builder.Resources.Except(resourcesBeforeKeycloak));

        // Stored last; ConfigureKeycloak, lifetime application and the discovery callbacks all
        // read it, and RemoveKeycloakResources sets it back to null.
        root.KeycloakBuilder = keycloakBuilder;

        // Shown under Keycloak only when created here; caller-supplied parameters keep their own
        // parent.
        ownedAdminUsername?.WithParentRelationship(keycloakBuilder);
        ownedAdminPassword?.WithParentRelationship(keycloakBuilder);
    }

    /// <summary>
    /// Uses an external OpenID Connect identity provider instead of the built-in Keycloak instance. The Gallerel
    /// containers are pointed at the provider's .well-known document, and the Keycloak resources are removed.
    /// </summary>
    /// <param name="builder">The Gallerel environment builder.</param>
    /// <param name="wellKnownUrl">OpenID Connect discovery document URL, including
    /// <c>/.well-known/openid-configuration</c>.</param>
    /// <example>
    /// <code>
    /// var gallerel = builder.AddGallerel()
    ///     .WithExternalIdentityProvider("https://identity.example/realms/demo/.well-known/openid-configuration");
    /// </code>
    /// </example>
    /// <returns>The same Gallerel environment builder, so the environment can be configured fluently.</returns>
    public static IResourceBuilder<GallerelResource> WithExternalIdentityProvider(this IResourceBuilder<GallerelResource> builder, string wellKnownUrl)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentException.ThrowIfNullOrEmpty(wellKnownUrl);

        // Mode and URL are read lazily by the environment callbacks, so calling this after
        // AddGallerel still points every container and agent at the external provider.
        builder.Resource.IdentityProviderMode = GallerelIdentityProviderMode.External;
        builder.Resource.ExternalIdentityProviderWellKnownUrl = wellKnownUrl;
        // Afterwards ConfigureKeycloak throws, and the Keycloak waits added by AddDbInitJob are
        // gone.
        RemoveKeycloakResources(builder);
        return builder;
    }

    /// <summary>
    /// Runs the Gallerel environment without an identity provider and removes the Keycloak resources.
    /// </summary>
    public static IResourceBuilder<GallerelResource> WithoutAuthentication(this IResourceBuilder<GallerelResource> builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // With mode None and no Keycloak builder, every discovery callback writes nothing, so
        // containers and agents get no identity provider keys.
        builder.Resource.IdentityProviderMode = GallerelIdentityProviderMode.None;
        builder.Resource.ExternalIdentityProviderWellKnownUrl = null;
        RemoveKeycloakResources(builder);
        return builder;
    }

    /// <summary>
    /// Lets the LogAPI accept anonymous calls: it gets no identity provider settings.
    /// </summary>
    public static IResourceBuilder<GallerelResource> WithAnonymousLogApi(this IResourceBuilder<GallerelResource> builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // Read when the LogAPI's environment is built, through the skip callback set in
        // AddServiceContainers, so this works after AddGallerel; agents still receive their own
        // settings.
        builder.Resource.AnonymousLogApi = true;
        return builder;
    }

    /// <summary>
    /// Configures the <see cref="KeycloakResource"/> created by <c>AddGallerel</c>.
    /// </summary>
    public static IResourceBuilder<GallerelResource> ConfigureKeycloak(
        this IResourceBuilder<GallerelResource> builder,
        Action<IResourceBuilder<KeycloakResource>> configure)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(configure);

        // Throws after WithExternalIdentityProvider or WithoutAuthentication, since both clear
        // KeycloakBuilder.
        var keycloakBuilder = builder.Resource.KeycloakBuilder ?? throw new InvalidOperationException(
            "The Gallerel environment has no Keycloak child (external identity provider or authentication disabled).");

        configure(keycloakBuilder);
        return builder;
    }

    /// <summary>
    /// Removes the Keycloak resources that <c>AddGallerel</c> added, and any
    /// waits on them, when Gallerel will not use them.
    /// </summary>
    private static void RemoveKeycloakResources(IResourceBuilder<GallerelResource> builder)
    {
        var root = builder.Resource;

        // Copied to a set so the wait filter below has quick lookups and the list can be cleared
        // afterwards.
        var owned = root.KeycloakOwnedResources.ToHashSet();

        foreach (var resource in owned)
        {
            builder.ApplicationBuilder.Resources.Remove(resource);
        }

        // Drop waits on any removed resource from the resources that remain.
        foreach (var resource in builder.ApplicationBuilder.Resources)
        {
            // Waits that point at a removed resource are dropped here; ToList copies the matches
            // first because the annotation collection changes inside the loop.
            foreach (var wait in resource.Annotations.OfType<WaitAnnotation>()
                         .Where(w => owned.Contains(w.Resource))
                         .ToList())
            {
                resource.Annotations.Remove(wait);
            }
        }

        // Clearing turns a second call, such as WithoutAuthentication after
        // WithExternalIdentityProvider, into a no-op for resources.
        root.KeycloakOwnedResources.Clear();
        root.KeycloakBuilder = null;
    }

    /// <summary>
    /// Writes the Keycloak realm embedded in the package to a project local directory and returns that
    /// directory. Keycloak container mounts require a directory, not a single file, so the embedded JSON stays the
    /// source of truth while the container receives a host folder.
    /// </summary>
    private static string MaterializeEmbeddedRealm(IDistributedApplicationBuilder builder)
    {
        // Under obj in the AppHost directory, so repeated runs reuse the same path.
        var directory = Path.Combine(builder.AppHostDirectory, "obj", "gallerel", "KeycloakConfiguration");
        Directory.CreateDirectory(directory);

        var path = Path.Combine(directory, "realm.json");

        // The manifest name joins the package's root namespace, folder and file name; renaming any
        // of them makes this throw at startup.
        using var stream = typeof(GallerelResourceBuilderExtensions).Assembly
            .GetManifestResourceStream("Gallerel.Aspire.Hosting.KeycloakConfiguration.realm.json")
            ?? throw new InvalidOperationException("Embedded realm resource 'Gallerel.Aspire.Hosting.KeycloakConfiguration.realm.json' is missing from the package.");

        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);

        // Only a changed file is rewritten, and always via a uniquely named temp file + atomic replace, so another
        // AppHost never reads a half-written realm file.
        var embedded = buffer.ToArray();
        // Compares every byte, so an unchanged realm is never rewritten and the file keeps its
        // timestamp.
        if (!File.Exists(path) || !embedded.AsSpan().SequenceEqual(File.ReadAllBytes(path)))
        {
            // A unique temp name keeps two AppHosts writing at once from sharing a temp file;
            // File.Move with overwrite then replaces the target in one step.
            var temp = Path.Combine(directory, $"realm.{Guid.NewGuid():N}.tmp");
            File.WriteAllBytes(temp, embedded);
            File.Move(temp, path, overwrite: true);
        }

        return directory;
    }

    /// <summary>
    /// Sets the lifetime of the Gallerel containers. The <c>Gallerel:UsePersistentContainers</c> configuration
    /// value overrides it, <c>UseEphemeralDatabase</c> keeps SQL Server on a session lifetime, and publish mode
    /// ignores it. Returns the <paramref name="builder"/> so calls can be chained.
    /// </summary>
    public static IResourceBuilder<GallerelResource> WithLifetime(this IResourceBuilder<GallerelResource> builder, ContainerLifetime lifetime)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // Replace keeps a single lifetime annotation, so the latest WithLifetime call wins when no
        // configuration value is set.
        builder.WithAnnotation(new GallerelContainerLifetimeAnnotation(lifetime), ResourceAnnotationMutationBehavior.Replace);
        // Applied at once so the child builders carry the lifetime; EnforceLifetimeAtStartup
        // re-applies it only when the configuration value is set.
        ApplyLifetimeToChildren(builder.ApplicationBuilder, builder.Resource);

        return builder;
    }

    /// <summary>
    /// Applies the requested environment lifetime to every Gallerel container. Run mode only.
    /// </summary>
    private static void ApplyLifetimeToChildren(IDistributedApplicationBuilder builder, GallerelResource root)
    {
        if (builder.ExecutionContext.IsPublishMode)
        {
            return;
        }

        var requested = GetRequestedLifetime(builder, root);
        // Neither configuration nor WithLifetime set a lifetime, so the children keep whatever
        // they have.
        if (requested is not { } lifetime)
        {
            return;
        }

        // The ephemeral SQL Server is always a session container.
        root.SqlServerBuilder?.WithLifetime(root.UseEphemeralDatabase ? ContainerLifetime.Session : lifetime);
        // Keycloak is skipped once removed; the DB-init job is not in ServiceContainerBuilders and
        // keeps its own lifetime.
        root.KeycloakBuilder?.WithLifetime(lifetime);
        foreach (var service in root.ServiceContainerBuilders.Values)
        {
            service.WithLifetime(lifetime);
        }
    }

    /// <summary>
    /// At startup, re-applies the lifetime when <c>Gallerel:UsePersistentContainers</c> is configured, and warns
    /// when <c>UseEphemeralDatabase</c> keeps SQL Server on a session lifetime although a persistent one was
    /// requested.
    /// </summary>
    private static void EnforceLifetimeAtStartup(IDistributedApplicationBuilder builder, IServiceProvider services, GallerelResource root)
    {
        // Only a parseable value triggers re-application; an unparseable value has already thrown
        // when AddGallerel applied lifetimes in run mode.
        if (bool.TryParse(builder.Configuration[UsePersistentContainersConfigKey], out _))
        {
            ApplyLifetimeToChildren(builder, root);
        }

        // Warns on the SQL Server's own log only when Persistent was requested; with Session
        // requested there is nothing to warn about.
        if (root.UseEphemeralDatabase && root.SqlServerBuilder is not null
            && GetRequestedLifetime(builder, root) is ContainerLifetime.Persistent)
        {
            services.GetRequiredService<ResourceLoggerService>().GetLogger(root.SqlServerBuilder.Resource).LogWarning(
                "UseEphemeralDatabase keeps '{Resource}' on a Session lifetime although Persistent was " +
                "requested, so every session starts from a fresh database. Drop UseEphemeralDatabase to persist " +
                "the database between sessions.", root.SqlServerBuilder.Resource.Name);
        }
    }

    /// <summary>
    /// Returns the lifetime the Gallerel containers should have: the <c>Gallerel:UsePersistentContainers</c>
    /// configuration value first, then the latest <see cref="GallerelContainerLifetimeAnnotation"/>, or null when
    /// neither is set.
    /// </summary>
    private static ContainerLifetime? GetRequestedLifetime(IDistributedApplicationBuilder builder, GallerelResource root)
    {
        // bool.TryParse ignores case and surrounding whitespace, so " TRUE " means persistent,
        // while "yes" or "1" throws.
        var configured = builder.Configuration[UsePersistentContainersConfigKey];
        if (!string.IsNullOrWhiteSpace(configured))
        {
            if (!bool.TryParse(configured, out var persistent))
            {
                throw new DistributedApplicationException(
                    $"The configuration value '{UsePersistentContainersConfigKey}' is '{configured}', which is not " +
                    "a boolean. Use 'true' (persistent containers) or 'false' (session containers), or remove the value " +
                    "to honor the WithLifetime() choice.");
            }

            return persistent ? ContainerLifetime.Persistent : ContainerLifetime.Session;
        }

        // LastOrDefault copes with several annotations, although WithLifetime replaces rather than
        // adds.
        return root.Annotations.OfType<GallerelContainerLifetimeAnnotation>().LastOrDefault()?.Lifetime;
    }

    /// <summary>
    /// Adds the environment's core parameters: the product key, the shared X-Api-Key and the customer name, and
    /// stores the database type and log service users.
    /// </summary>
    private static void AddCoreParameters(IDistributedApplicationBuilder builder, IResourceBuilder<GallerelResource> gallerel, GallerelResourceOptions options)
    {
        var root = gallerel.Resource;
        // Stored on the root as plain values for the DB-init arguments.
        root.DatabaseType = options.DatabaseType;
        root.LogServiceUsers = options.LogServiceUsers;

        IResourceBuilder<ParameterResource> productKeyParameter;
        // An explicit parameter wins; otherwise a configured value or publish mode creates a
        // secret parameter; in run mode with neither, startup stops with instructions.
        if (options.ProductKey is not null)
        {
            productKeyParameter = options.ProductKey;
        }
        else if (!string.IsNullOrEmpty(builder.Configuration["Parameters:gallerel-product-key"])
            || builder.ExecutionContext.IsPublishMode)
        {
            productKeyParameter = builder.AddParameter("gallerel-product-key", secret: true)
                .WithParentRelationship(root);
        }
        else
        {
            throw new DistributedApplicationException(
                $"The Gallerel product key is missing. Store it in the AppHost's user secrets:\n" +
                $"  dotnet user-secrets set Parameters:gallerel-product-key \"<your key>\"\n" +
                $"or pass a parameter via {nameof(GallerelResourceOptions)}.{nameof(GallerelResourceOptions.ProductKey)}. " +
                $"The key embeds the licensed customer name — when it is not the default 'VALRITO', also " +
                $"set Parameters:customer-name to the name your key encodes (a mismatch makes the environment " +
                $"unlicensed). Dev keys are generated in-house; see GenerateDevProductKey.md in the Gallerel repo.");
        }

        // The option wins; otherwise Parameters:gallerel-x-api-key if non-empty, else
        // DefaultXApiKey, as a secret parameter.
        var xApiKeyParameter = options.XApiKey
            ?? AddDefaultedParameter(builder, "gallerel-x-api-key", DefaultXApiKey, secret: true).WithParentRelationship(root);
        // An option value becomes a parameter published with that value as its default; otherwise
        // Parameters:customer-name or a built-in name. Either way it is a non-secret parameter
        // under the root.
        var customerNameParameter = (options.CustomerName is not null
                ? builder.AddParameter("customer-name", options.CustomerName, publishValueAsDefault: true, secret: false)
                : AddDefaultedParameter(builder, "customer-name", "VALRITO"))
            .WithParentRelationship(root);

        root.ProductKeyParameter = productKeyParameter;
        root.XApiKeyParameter = xApiKeyParameter;
        root.CustomerNameParameter = customerNameParameter;
    }

    /// <summary>
    /// Adds the Gallerel service containers with connection strings pointed at the Gallerel.ConfigDatabase
    /// SQL Server resource and the identity provider settings.
    /// </summary>
    private static void AddServiceContainers(IDistributedApplicationBuilder builder, IResourceBuilder<GallerelResource> gallerel, GallerelResourceOptions options, GallerelHostPorts hostPorts)
    {
        var root = gallerel.Resource;
        // Read lazily by the Keycloak discovery callbacks and IdentityProviderDiscoveryDocument,
        // so it can be set after Keycloak was added.
        root.KeycloakRealmName = options.KeycloakRealmName;
        // Shared by the WebAPI, LogAPI, MCP server and WebClient, and through the root by agents.
        var requireHttpsMetadataParameter = AddDefaultedParameter(builder, "require-https-metadata", "false");
        root.RequireHttpsMetadataParameter = requireHttpsMetadataParameter;
        var accessDeniedPathParameter = AddDefaultedParameter(builder, "authentication-access-denied-path", "/");
        var authenticationAudienceWebApiParameter = AddDefaultedParameter(builder, "authentication-audiences-webapi", "webapi");
        var authenticationAudienceLogApiParameter = AddDefaultedParameter(builder, "authentication-audiences-logapi", "logapi");
        var authenticationClientIdParameter = AddDefaultedParameter(builder, "authentication-client-id-webclient", "webclient");
        // As with the agent secrets, no parameter is created when the caller supplies one, and
        // only a created parameter is parented below.
        var authenticationClientSecretParameter = options.WebClientClientSecret is null
            ? AddDefaultedParameter(builder, "authentication-client-secret-webclient", "<client-secret>", secret: true)
            : null;
        var authenticationClientSecretPublicValue = options.WebClientClientSecret ?? authenticationClientSecretParameter;
        var authenticationSignedOutCallbackPathParameter = AddDefaultedParameter(builder, "authentication-signedout-callback-path", "/signout-callback-oidc");
        // Empty defaults pass empty variables; AddDefaultedParameter also treats an empty
        // configured value as unset.
        var authenticationCorrelationCookieSameSiteParameter = AddDefaultedParameter(builder, "authentication-correlation-cookie-samesite", string.Empty);
        var authenticationCorrelationCookieSecureParameter = AddDefaultedParameter(builder, "authentication-correlation-cookie-secure", string.Empty);
        // The default gives four entries, Authentication__Scopes__0 openid through __3
        // offline_access; the MCP audiences give __0 mcpserver and __1 account.
        var authenticationScopes = SplitDelimitedParameter(builder, "authentication-scopes", "openid profile email offline_access");
        var authenticationMcpAudiences = SplitDelimitedParameter(builder, "authentication-audiences-mcpserver", "mcpserver account");

        // One name for every service container of this environment, so they all mount the same
        // /certificates volume, and it stays the same across restarts.
        var certificatesVolumeName = CreateCertificatesVolumeName(builder, root.Name);

        IResourceBuilder<ContainerResource> AddServiceContainer(string name, string image, int? hostPort)
        {
            // hostPort null lets the AppHost pick the host side; the /IsAlive check makes the
            // container's health available to the RunningAndHealthy gates on the WebAPI and
            // WebClient.
            var childBuilder = builder.AddContainer(name, image)
                .WithImageRegistry("containers.example")
                .WithImageTag(GallerelContainerImageTags.Tag)
                .WithContainerRuntimeArgs("--user", "0:0")
                .WithHttpEndpoint(port: hostPort, targetPort: ServiceTargetPort, name: "http")
                .WithHttpHealthCheck("/IsAlive")
                .WithEnvironment("ASPNETCORE_FORWARDEDHEADERS_ENABLED", "true")
                .WithEnvironment("HTTP_PORTS", ServiceTargetPort.ToString())
                .WithVolume(certificatesVolumeName, "/certificates")
                .WithEnvironment("SecretManagement__DefaultCertificateStoreId", "FileCertificateStore")
                .WithEnvironment("SecretManagement__CertificateProvider__FileCertificateStore__DirectoryPath", "/certificates")
                .WithGallerelParent(gallerel);

            // Registering here makes the container visible to the DB-init waits, lifetimes, image
            // overrides, agent discovery and WithoutMcpServer.
            root.ServiceContainerBuilders[name] = childBuilder;
            root.RegistryImageContainers.Add(childBuilder);

            return childBuilder;
        }

        var gallerelLoggingServiceBuilder = AddServiceContainer("gallerel-loggingservicecore", "gallerel/loggingservicecore", hostPorts.LoggingService)
            .WithEnvironment("LoggingServiceSettings__DacpacPath", "/app/dacpac/")
            .WithEnvironment("LoggingServiceSettings__CreateDatabaseInterval", "3600");
        var monitoringServiceBuilder = AddServiceContainer("gallerel-monitoringservicecore", "gallerel/monitoringservicecore", hostPorts.MonitoringService);
        // The WebAPI gets the logging service URL directly; its identity provider settings come
        // from the callbacks added below.
        var gallerelWebApiBuilder = AddServiceContainer("gallerel-webapicore", "gallerel/webapicore", hostPorts.WebApi)
            .WithEnvironment("Authentication__Audiences__0", authenticationAudienceWebApiParameter)
            .WithEnvironment("Authentication__RequireHttpsMetadata", requireHttpsMetadataParameter)
            .WithEnvironment("Authentication__AccessDeniedPath", accessDeniedPathParameter)
            .WithEnvironment("services__gallerel-loggingservicecore__http__0", ServiceUrl(gallerelLoggingServiceBuilder));
        var gallerelLogApiBuilder = AddServiceContainer("gallerel-logapicore", "gallerel/logapicore", hostPorts.LogApi)
            .WithEnvironment("Authentication__Audiences__0", authenticationAudienceLogApiParameter)
            .WithEnvironment("Authentication__RequireHttpsMetadata", requireHttpsMetadataParameter)
            .WithEnvironment("Authentication__AccessDeniedPath", accessDeniedPathParameter);
        var gallerelMcpServerBuilder = AddServiceContainer("gallerel-mcpserver", "gallerel/mcpserver", hostPorts.McpServer)
            .WithEnvironment("Authentication__RequireHttpsMetadata", requireHttpsMetadataParameter);
        for (var i = 0; i < authenticationMcpAudiences.Length; i++)
        {
            gallerelMcpServerBuilder.WithEnvironment($"Authentication__Audiences__{i}", authenticationMcpAudiences[i]);
        }

        var mcpServerPublicUrl = ReferenceExpression.Create($"{gallerelMcpServerBuilder.GetEndpoint("http").Property(EndpointProperty.Url)}/mcp");
        gallerelMcpServerBuilder.WithEnvironment("Mcp__ResourceUrl", mcpServerPublicUrl);
        var gallerelWebClientBuilder = AddServiceContainer("gallerel-webclientcore", "gallerel/webclientcore", hostPorts.WebClient);
        // Authentication__SignedOutRedirectUri uses the dashboard URL, so sign-out returns to the
        // address the browser used.
        gallerelWebClientBuilder
            .WithEnvironment("services__gallerel-webapicore__http__0", ServiceUrl(gallerelWebApiBuilder))
            .WithEnvironment("Authentication__ClientId", authenticationClientIdParameter)
            .WithEnvironment("Authentication__ClientSecret", authenticationClientSecretPublicValue)
            .WithEnvironment("Authentication__SignedOutCallbackPath", authenticationSignedOutCallbackPathParameter)
            .WithEnvironment("Authentication__RequireHttpsMetadata", requireHttpsMetadataParameter)
            .WithEnvironment("Authentication__AccessDeniedPath", accessDeniedPathParameter)
            .WithEnvironment("Authentication__CorrelationCookieSameSite", authenticationCorrelationCookieSameSiteParameter)
            .WithEnvironment("Authentication__CorrelationCookieSecure", authenticationCorrelationCookieSecureParameter)
            .WithEnvironment("Authentication__SignedOutRedirectUri", DashboardUrl(builder, gallerelWebClientBuilder, "http", hostPorts.WebClient));

        LogHostAddressWhenAllocated(gallerelWebClientBuilder, root, "http", endpoint => $"Gallerel WebClient: {endpoint.Url}");

        for (var i = 0; i < authenticationScopes.Length; i++)
        {
            gallerelWebClientBuilder.WithEnvironment($"Authentication__Scopes__{i}", authenticationScopes[i]);
        }

        // A callback, unlike the WebAPI entry above, so after WithoutMcpServer the WebClient gets
        // no MCP entry instead of one for a removed container.
        gallerelWebClientBuilder.WithEnvironment(context =>
        {
            if (root.ServiceContainerBuilders.TryGetValue("gallerel-mcpserver", out var mcpServer))
            {
                context.EnvironmentVariables["services__gallerel-mcpserver__http__0"] = ServiceUrl(mcpServer);
            }
        });

        // The WebClient is left out and gets no config database settings.
        foreach (var service in new[] { gallerelLoggingServiceBuilder, monitoringServiceBuilder, gallerelWebApiBuilder, gallerelLogApiBuilder, gallerelMcpServerBuilder })
        {
            AddConfigDatabaseEnvironment(service, root);
        }

        foreach (var service in new[] { gallerelWebApiBuilder, gallerelWebClientBuilder, gallerelMcpServerBuilder })
        {
            AddIdentityProviderDiscoveryEnvironment(service, root, wellKnownFirst: true);
        }

        // The skip callback reads AnonymousLogApi when the environment is built, so
        // WithAnonymousLogApi works after AddGallerel.
        AddIdentityProviderDiscoveryEnvironment(gallerelLogApiBuilder, root, wellKnownFirst: true, skip: () => root.AnonymousLogApi);

        // The two background services get only the Keycloak base URL in __http__0, not the
        // discovery document.
        foreach (var service in new[] { gallerelLoggingServiceBuilder, monitoringServiceBuilder })
        {
            AddIdentityProviderDiscoveryEnvironment(service, root, wellKnownFirst: false);
        }

        // These gates require the WebAPI and WebClient to be running and healthy, alongside the
        // DB-init completion gate.
        root.Annotations.Add(new GallerelReadinessGateAnnotation(gallerelWebApiBuilder.Resource, GallerelReadinessGateKind.RunningAndHealthy));
        root.Annotations.Add(new GallerelReadinessGateAnnotation(gallerelWebClientBuilder.Resource, GallerelReadinessGateKind.RunningAndHealthy));

        // Parent relationships only change how the parameters are grouped under their owners.
        requireHttpsMetadataParameter.WithParentRelationship(gallerel);
        accessDeniedPathParameter.WithParentRelationship(gallerelWebClientBuilder);
        authenticationAudienceWebApiParameter.WithParentRelationship(gallerelWebApiBuilder);
        authenticationAudienceLogApiParameter.WithParentRelationship(gallerelLogApiBuilder);
        authenticationClientIdParameter.WithParentRelationship(gallerelWebClientBuilder);
        authenticationClientSecretParameter?.WithParentRelationship(gallerelWebClientBuilder);
        authenticationSignedOutCallbackPathParameter.WithParentRelationship(gallerelWebClientBuilder);
        authenticationCorrelationCookieSameSiteParameter.WithParentRelationship(gallerelWebClientBuilder);
        authenticationCorrelationCookieSecureParameter.WithParentRelationship(gallerelWebClientBuilder);
    }

    /// <summary>
    /// Removes the MCP server container from the Gallerel environment.
    /// </summary>
    public static IResourceBuilder<GallerelResource> WithoutMcpServer(this IResourceBuilder<GallerelResource> builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        var root = builder.Resource;
        // Removes it from the map, the model and the image list; waits it holds go with the
        // resource, and the WebClient's callback then skips its MCP entry.
        if (root.ServiceContainerBuilders.Remove("gallerel-mcpserver", out var child))
        {
            builder.ApplicationBuilder.Resources.Remove(child.Resource);
            root.RegistryImageContainers.Remove(child);
        }

        return builder;
    }

    /// <summary>
    /// Overrides the container registry for every Gallerel image container of this environment.
    /// </summary>
    public static IResourceBuilder<GallerelResource> WithImageRegistry(this IResourceBuilder<GallerelResource> builder, string registry)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentException.ThrowIfNullOrEmpty(registry);

        // Covers the service containers and the DB-init job only; SQL Server and Keycloak keep
        // their images. Only containers in the list at call time are changed.
        foreach (var container in builder.Resource.RegistryImageContainers)
        {
            container.WithImageRegistry(registry);
        }

        return builder;
    }

    /// <summary>
    /// Overrides the image tag for every Gallerel image container of this environment, including the DB-init job.
    /// </summary>
    public static IResourceBuilder<GallerelResource> WithImageTag(this IResourceBuilder<GallerelResource> builder, string tag)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentException.ThrowIfNullOrEmpty(tag);

        // Same set as WithImageRegistry, replacing GallerelContainerImageTags.Tag.
        foreach (var container in builder.Resource.RegistryImageContainers)
        {
            container.WithImageTag(tag);
        }

        return builder;
    }

    /// <summary>
    /// Returns the URL expression for the container's http endpoint, used as an explicit
    /// <c>services__{name}__http__0</c> service-discovery value.
    /// </summary>
    private static ReferenceExpression ServiceUrl(IResourceBuilder<ContainerResource> service)
        => ReferenceExpression.Create($"{service.GetEndpoint("http").Property(EndpointProperty.Url)}");

    /// <summary>
    /// Passes the config database connection string, and its parts as separate variables, to the service.
    /// </summary>
    private static void AddConfigDatabaseEnvironment(IResourceBuilder<ContainerResource> service, GallerelResource root)
    {
        // Requires AddSqlServerInfrastructure to have run.
        var sqlServer = root.SqlServerBuilder.Resource;
        var sqlServerEndpoint = sqlServer.PrimaryEndpoint;
        var sqlServerPassword = sqlServer.PasswordParameter;
        var databaseName = root.ConfigDatabaseBuilder.Resource.DatabaseName;

        // The full string as ConnectionStrings__GallerelConfig, plus its parts for consumers that
        // build their own.
        service.WithEnvironment("ConnectionStrings__GallerelConfig", root.ConfigDatabaseConnectionString);

        service.WithEnvironment("GALLERELCONFIG_HOST", ReferenceExpression.Create($"{sqlServerEndpoint.Property(EndpointProperty.Host)}"));
        service.WithEnvironment("GALLERELCONFIG_PORT", ReferenceExpression.Create($"{sqlServerEndpoint.Property(EndpointProperty.Port)}"));
        service.WithEnvironment("GALLERELCONFIG_USERNAME", "sa");
        service.WithEnvironment("GALLERELCONFIG_PASSWORD", ReferenceExpression.Create($"{sqlServerPassword}"));
        service.WithEnvironment("GALLERELCONFIG_URI", ReferenceExpression.Create($"mssql://sa:{sqlServerPassword}@{sqlServerEndpoint.Property(EndpointProperty.Host)}:{sqlServerEndpoint.Property(EndpointProperty.Port)}/{databaseName}"));
        // JDBC form with the same host and port, trusting the server certificate like the main
        // connection string.
        service.WithEnvironment("GALLERELCONFIG_JDBCCONNECTIONSTRING", ReferenceExpression.Create($"jdbc:sqlserver://{sqlServerEndpoint.Property(EndpointProperty.Host)}:{sqlServerEndpoint.Property(EndpointProperty.Port)};databaseName={databaseName};trustServerCertificate=true"));
        service.WithEnvironment("GALLERELCONFIG_DATABASENAME", databaseName);
    }

    /// <summary>
    /// Supplies a Gallerel service container with the identity provider discovery settings. With
    /// <paramref name="wellKnownFirst"/> the discovery document URL comes first and the Keycloak base URL second;
    /// otherwise only the Keycloak base URL is passed. The Keycloak management URL is passed as well.
    /// </summary>
    /// <param name="skip">When it returns <c>true</c>, no identity provider settings are passed.</param>
    private static void AddIdentityProviderDiscoveryEnvironment(
        IResourceBuilder<ContainerResource> service, GallerelResource root, bool wellKnownFirst, Func<bool>? skip = null)
    {
        service.WithEnvironment(context =>
        {
            // The skip check runs first, when the environment is built.
            if (skip?.Invoke() == true)
            {
                return;
            }
            switch (root.IdentityProviderMode)
            {
                // Needs both Keycloak mode and a builder; None mode and a removed Keycloak fall
                // through and set nothing.
                case GallerelIdentityProviderMode.Keycloak when root.KeycloakBuilder is not null:
                    var http = root.KeycloakBuilder.GetEndpoint("http");
                    var management = root.KeycloakBuilder.GetEndpoint("management");
                    var idpDockerInternalUrl = ReferenceExpression.Create($"{http.Property(EndpointProperty.Url)}");
                    if (wellKnownFirst)
                    {
                        // Realm r gives {url}/realms/r/.well-known/openid-configuration as
                        // __http__0 and the bare Keycloak URL as __http__1.
                        context.EnvironmentVariables[$"{IdpDiscoveryEnvPrefix}__http__0"] =
                            ReferenceExpression.Create($"{http.Property(EndpointProperty.Url)}/realms/{root.KeycloakRealmName}/.well-known/openid-configuration");
                        context.EnvironmentVariables[$"{IdpDiscoveryEnvPrefix}__http__1"] = idpDockerInternalUrl;
                    }
                    else
                    {
                        context.EnvironmentVariables[$"{IdpDiscoveryEnvPrefix}__http__0"] = idpDockerInternalUrl;
                    }

                    // The management URL is passed for both orders.
                    context.EnvironmentVariables[$"{IdpDiscoveryEnvPrefix}__management__0"] = ReferenceExpression.Create($"{management.Property(EndpointProperty.Url)}");
                    break;

                // External mode passes only the discovery document, with no management entry,
                // whatever wellKnownFirst says.
                case GallerelIdentityProviderMode.External when root.ExternalIdentityProviderWellKnownUrl is not null:
                    context.EnvironmentVariables[$"{IdpDiscoveryEnvPrefix}__http__0"] = root.ExternalIdentityProviderWellKnownUrl;
                    break;
            }
        });
    }

    /// <summary>
    /// Adds a parameter defaulting to <paramref name="defaultValue"/>. A non-empty <c>Parameters:{name}</c>
    /// configuration value overrides the default; an empty value is treated as unset. Non-secret values are
    /// published as defaults.
    /// </summary>
    /// <returns>The parameter resource.</returns>
    private static IResourceBuilder<ParameterResource> AddDefaultedParameter(IDistributedApplicationBuilder builder, string name, string defaultValue, bool secret = false)
    {
        var configured = builder.Configuration["Parameters:" + name];
        // IsNullOrEmpty, not whitespace: a configured single space is kept as the value.
        var value = string.IsNullOrEmpty(configured) ? defaultValue : configured;
        // Secrets are not published as defaults, so publish output does not carry their value.
        return builder.AddParameter(name, value, publishValueAsDefault: !secret, secret);
    }

    /// <summary>
    /// Splits a parameter, defaulting to a space-delimited value, into the elements a keyed
    /// configuration section needs. A configured value replaces the default as a whole.
    /// </summary>
    private static string[] SplitDelimitedParameter(IDistributedApplicationBuilder builder, string name, string defaultValue)
    {
        var configured = builder.Configuration["Parameters:" + name];
        // Whitespace-only counts as unset here; splitting drops empty entries, so "openid  api"
        // gives openid and api.
        var value = string.IsNullOrWhiteSpace(configured) ? defaultValue : configured;
        return value.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    /// <summary>
    /// Derives the certificates volume name from the application name, the AppHost identity and the resource name,
    /// so it stays the same across AppHost restarts.
    /// </summary>
    private static string CreateCertificatesVolumeName(IDistributedApplicationBuilder builder, string rootName)
    {
        var appHostIdentity = GetAppHostIdentity(builder);
        // Characters other than ASCII letters, digits, -, . and _ become '-', and leading or
        // trailing separators are trimmed, so "My App" becomes "My-App" before lowercasing.
        var appName = new string(builder.Environment.ApplicationName
            .Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_' ? c : '-')
            .ToArray()).Trim('-', '.', '_');

        // A name made only of replaced characters trims to empty and falls back to apphost.
        if (appName.Length == 0)
        {
            appName = "apphost";
        }

        // The result has the form my-app-{first ten identity characters}-gallerel-certificates;
        // the identity part keeps AppHosts with the same application name apart.
        return $"{appName.ToLowerInvariant()}-{appHostIdentity[..10].ToLowerInvariant()}-{rootName}-certificates";
    }

    /// <summary>
    /// Adds the SQL Server and the Gallerel.ConfigDatabase database, and builds the config database connection
    /// string.
    /// </summary>
    private static void AddSqlServerInfrastructure(IDistributedApplicationBuilder builder, IResourceBuilder<GallerelResource> gallerel, GallerelResourceOptions options, GallerelHostPorts hostPorts)
    {
        // Checked before anything is added, so conflicting options throw without a partly built
        // SQL Server.
        if (options.UseEphemeralDatabase && options.SqlServerDataVolumeName is not null)
        {
            throw new DistributedApplicationException(
                $"{nameof(GallerelResourceOptions)}.{nameof(GallerelResourceOptions.UseEphemeralDatabase)} and " +
                $"{nameof(GallerelResourceOptions.SqlServerDataVolumeName)} are mutually exclusive: an ephemeral " +
                $"database means no SQL Server data volume is mounted.");
        }

        gallerel.Resource.UseEphemeralDatabase = options.UseEphemeralDatabase;

        // Only a non-empty Parameters:sql-password creates a parameter; otherwise null is passed
        // to AddSqlServer, and later code reads the password parameter from the resource.
        var sqlServerPasswordParameter = options.SqlServerPassword is null
            ? AddConfigurationBackedParameterIfPresent(builder, "sql-password", secret: true)
            : null;
        var sqlServerPassword = options.SqlServerPassword ?? sqlServerPasswordParameter;

        var sqlServer = builder.AddSqlServer("gallerelsqlserver", password: sqlServerPassword, port: hostPorts.SqlServer)
            .WithImage("mssql/server", "2025-latest")
            .WithGallerelParent(gallerel);

        // A null volume name lets WithDataVolume choose its default name; ephemeral mode mounts
        // nothing, so the data lasts only as long as the container.
        if (!options.UseEphemeralDatabase)
        {
            sqlServer.WithDataVolume(options.SqlServerDataVolumeName, isReadOnly: false);
        }

        sqlServerPasswordParameter?.WithParentRelationship(sqlServer);

        LogHostAddressWhenAllocated(sqlServer, gallerel.Resource, "tcp",
            endpoint => $"SQL Server (SSMS, sqlcmd): localhost,{endpoint.Port.ToString(CultureInfo.InvariantCulture)} with user sa");

        // Environment TEST gives the database Gallerel_TEST_Config; the name also goes to the
        // DB-init job.
        var environmentName = ResolveEnvironmentName(builder, options);
        gallerel.Resource.EnvironmentName = environmentName;
        var configDatabaseName = $"Gallerel_{environmentName}_Config";
        var configDatabase = sqlServer.AddDatabase("GallerelConfig", configDatabaseName).WithGallerelParent(gallerel);
        gallerel.Resource.SqlServerBuilder = sqlServer;
        gallerel.Resource.ConfigDatabaseBuilder = configDatabase;
        var sqlServerEndpoint = sqlServer.Resource.PrimaryEndpoint;

        // The service containers and the DB-init job get this string; agent registration instead
        // resolves the database resource's own connection string.
        gallerel.Resource.ConfigDatabaseConnectionString = ReferenceExpression.Create(
            $"Server={sqlServerEndpoint.Property(EndpointProperty.Host)},{sqlServerEndpoint.Property(EndpointProperty.Port)};User ID=sa;" +
            $"Password={sqlServer.Resource.PasswordParameter};TrustServerCertificate=true;Initial Catalog={configDatabaseName}");
    }

    /// <summary>
    /// Configures the SQL Server resource created by <c>AddGallerel</c>.
    /// </summary>
    public static IResourceBuilder<GallerelResource> ConfigureSqlServer(
        this IResourceBuilder<GallerelResource> builder, Action<IResourceBuilder<SqlServerServerResource>> configure)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(configure);

        // Throws when the SQL Server was never created; lifetimes the callback sets may be
        // replaced at startup by the configuration value.
        configure(GetSqlServerBuilder(builder));
        return builder;
    }

    /// <summary>
    /// Persists the environment's SQL Server data in a named container volume, replacing any data volume mounted
    /// before. Cannot be combined with <see cref="GallerelResourceOptions.UseEphemeralDatabase"/>.
    /// </summary>
    /// <param name="name">Volume name; Aspire's default volume name when null.</param>
    public static IResourceBuilder<GallerelResource> WithDataVolume(this IResourceBuilder<GallerelResource> builder, string? name = null)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // Checked against the stored option, so a data volume and ephemeral mode never both apply.
        if (builder.Resource.UseEphemeralDatabase)
        {
            throw new DistributedApplicationException(
                $"WithDataVolume cannot be combined with {nameof(GallerelResourceOptions)}.{nameof(GallerelResourceOptions.UseEphemeralDatabase)}: " +
                $"an ephemeral database means no SQL Server data volume is mounted.");
        }

        var sqlServer = GetSqlServerBuilder(builder);
        // Any volume at the data root, whether from AddGallerel or an earlier call, is removed
        // first so the container never gets two volumes at the same target.
        foreach (var mount in sqlServer.Resource.Annotations.OfType<ContainerMountAnnotation>()
                     .Where(m => m.Type == ContainerMountType.Volume && m.Target == SqlServerDataMountTarget)
                     .ToList())
        {
            sqlServer.Resource.Annotations.Remove(mount);
        }

        sqlServer.WithDataVolume(name);
        return builder;
    }

    /// <summary>SQL Server data root inside the container — the SQL Server image default.</summary>
    private const string SqlServerDataMountTarget = "/var/opt/mssql";

    /// <summary>
    /// Returns the SQL Server resource, or throws a clear error when it was not created through AddGallerel.
    /// </summary>
    private static IResourceBuilder<SqlServerServerResource> GetSqlServerBuilder(IResourceBuilder<GallerelResource> builder) =>
        builder.Resource.SqlServerBuilder ?? throw new InvalidOperationException(
            "The Gallerel SQL Server child has not been created. Use AddGallerel() to create the environment first.");

    /// <summary>
    /// The environment name used for the config database name: the explicit <see cref="GallerelResourceOptions.EnvironmentName"/>,
    /// then a non-empty <c>Parameters:environment-name</c> configuration value, then <c>DEV</c>.
    /// </summary>
    private static string ResolveEnvironmentName(IDistributedApplicationBuilder builder, GallerelResourceOptions options)
    {
        // Whitespace-only option values fall through to configuration, then to DEV.
        if (!string.IsNullOrWhiteSpace(options.EnvironmentName))
        {
            return options.EnvironmentName;
        }

        var configured = builder.Configuration["Parameters:environment-name"];
        if (!string.IsNullOrWhiteSpace(configured))
        {
            return configured;
        }

        return "DEV";
    }

    /// <summary>
    /// Returns the configuration-backed parameter, or null when the <c>Parameters:{name}</c> configuration value
    /// is missing or empty.
    /// </summary>
    /// <param name="owned">
    /// Receives the parameter resource when given, so it can be removed together with the resources it belongs to.
    /// </param>
    private static IResourceBuilder<ParameterResource>? AddConfigurationBackedParameterIfPresent(IDistributedApplicationBuilder builder, string name, bool secret, List<IResource>? owned = null)
    {
        // An empty configured value returns null just like a missing one, so the caller takes its
        // default path.
        if (string.IsNullOrEmpty(builder.Configuration["Parameters:" + name]))
        {
            return null;
        }

        var parameter = builder.AddParameter(name, secret: secret);
        // Recording it lets RemoveKeycloakResources remove the parameter together with Keycloak.
        owned?.Add(parameter.Resource);
        return parameter;
    }
}
