/*
 * Reports the combined readiness of a Gallerel environment as one health check result. Readiness
 * gates are attached to the environment resource as annotations, each naming a child resource and
 * the state it must reach. Evaluate walks the gates in annotation order and judges each one
 * against the last snapshot stored for that child in ChildSnapshots. ChildSnapshots and
 * AgentRegistrationFailures are concurrent, case-insensitive dictionaries that other code writes
 * while the app runs, so the result is only as current as the latest snapshot. Any pending gate or
 * recorded registration failure makes the result Unhealthy, with all reasons joined into its
 * description.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Aspire.Hosting.ApplicationModel;

/// <summary>
/// Links an agent resource with the options used to register it.
/// </summary>
public sealed class GallerelAgentRegistrationAnnotation : IResourceAnnotation
{
    public GallerelAgentRegistrationAnnotation(IResourceWithEndpoints agent, GallerelAgentOptions options)
    {
        Agent = agent;
        Options = options;
    }

    public IResourceWithEndpoints Agent { get; }

    public GallerelAgentOptions Options { get; }
}

/// <summary>
/// Records the <see cref="ContainerLifetime"/> a container resource was declared with.
/// </summary>
internal sealed class GallerelContainerLifetimeAnnotation(ContainerLifetime lifetime) : IResourceAnnotation
{
    public ContainerLifetime Lifetime { get; } = lifetime;
}

public static class GallerelEnvironmentReadiness
{
    /// <summary>
    /// Example: a gate on db with no snapshot, plus a failure recorded as svc → timeout, gives
    /// Unhealthy with "waiting for: db (no state observed yet); agent registration failed for: svc
    /// (timeout)".
    /// </summary>
    public static HealthCheckResult Evaluate(GallerelResource resource)
    {
        ArgumentNullException.ThrowIfNull(resource);

        // Stays null until some gate is pending, so null means every gate passed and the ready
        // path allocates no list.
        List<string>? pending = null;
        foreach (var gate in resource.Annotations.OfType<GallerelReadinessGateAnnotation>())
        {
            var pendingReason = EvaluateGate(resource, gate);
            if (pendingReason is not null)
            {
                pending ??= [];
                pending.Add($"{gate.Resource.Name} ({pendingReason})");
            }
        }

        // Enumerating the concurrent dictionary does not throw if failures are added or removed
        // meanwhile. The order of its entries is not defined, so failure order in the message can
        // vary.
        List<string>? failures = resource.AgentRegistrationFailures.IsEmpty
            ? null
            : resource.AgentRegistrationFailures
                .Select(kv => $"{kv.Key} ({kv.Value})")
                .ToList();

        // With no gate annotations and no recorded failures, the environment is reported Healthy.
        if (pending is null && failures is null)
        {
            return HealthCheckResult.Healthy("Gallerel environment is ready.");
        }

        var reasons = new List<string>();
        if (pending is not null)
        {
            reasons.Add("waiting for: " + string.Join(", ", pending));
        }
        if (failures is not null)
        {
            reasons.Add("agent registration failed for: " + string.Join(", ", failures));
        }

        return HealthCheckResult.Unhealthy(string.Join("; ", reasons));
    }

    /// <summary>
    /// Returns null when the gate is satisfied and a short reason otherwise. The child is looked up
    /// by its name with case ignored, because ChildSnapshots uses a case-insensitive comparer.
    /// </summary>
    private static string? EvaluateGate(GallerelResource resource, GallerelReadinessGateAnnotation gate)
    {
        if (!resource.ChildSnapshots.TryGetValue(gate.Resource.Name, out var snapshot))
        {
            return "no state observed yet";
        }

        switch (gate.Kind)
        {
            case GallerelReadinessGateKind.RunningAndHealthy:
                if (snapshot.State?.Text != KnownResourceStates.Running)
                {
                    return $"state is '{snapshot.State?.Text ?? "unknown"}'";
                }
                // A running child that reports no health status at all counts as ready. Only a
                // reported status other than Healthy holds the gate.
                if (snapshot.HealthStatus is { } health && health != HealthStatus.Healthy)
                {
                    return $"health is {health}";
                }
                return null;

            case GallerelReadinessGateKind.RanToCompletion:
                // Finished and Exited both count as terminated. The state is checked before the
                // exit code, so a child that is still running reports its state rather than a
                // missing exit code.
                var stateIsTerminated = snapshot.State?.Text == KnownResourceStates.Finished
                    || snapshot.State?.Text == KnownResourceStates.Exited;
                // Only an exit code of exactly 0 passes. A terminated child with no exit code
                // yields "exit code unknown".
                var succeeded = snapshot.ExitCode is not null && snapshot.ExitCode.Value == 0;
                if (!stateIsTerminated)
                {
                    return $"state is '{snapshot.State?.Text ?? "unknown"}'";
                }
                if (!succeeded)
                {
                    return $"exit code {snapshot.ExitCode?.ToString() ?? "unknown"}";
                }
                return null;

            // Any other gate kind is treated as satisfied and never holds up readiness.
            default:
                return null;
        }
    }
}

/// <summary>
/// One readiness contract for the aggregated environment healthcheck.
/// </summary>
public sealed class GallerelReadinessGateAnnotation : IResourceAnnotation
{
    public GallerelReadinessGateAnnotation(IResource resource, GallerelReadinessGateKind kind)
    {
        Resource = resource;
        Kind = kind;
    }

    public IResource Resource { get; }

    public GallerelReadinessGateKind Kind { get; }
}

/// <summary>
/// Implementing IResourceWithWaitSupport lets other resources wait on this environment resource.
/// </summary>
public sealed class GallerelResource : Resource, IResourceWithWaitSupport
{
    public GallerelResource(string name) : base(name)
    {
    }

    public IResourceBuilder<SqlServerServerResource>? SqlServerBuilder { get; internal set; }
    public IResourceBuilder<SqlServerDatabaseResource>? ConfigDatabaseBuilder { get; internal set; }
    public IResourceBuilder<KeycloakResource>? KeycloakBuilder { get; internal set; }

    internal GallerelIdentityProviderMode IdentityProviderMode { get; set; }
    internal string KeycloakRealmName { get; set; } = "dev";
    internal string? ExternalIdentityProviderWellKnownUrl { get; set; }
    internal bool AnonymousLogApi { get; set; }
    internal IResourceBuilder<ParameterResource>? RequireHttpsMetadataParameter { get; set; }
    internal IResourceBuilder<ParameterResource>? AgentClientIdParameter { get; set; }
    internal IResourceBuilder<ParameterResource>? AgentClientSecretParameter { get; set; }
    internal IResourceBuilder<ParameterResource>? AgentRegistrationClientIdParameter { get; set; }
    internal IResourceBuilder<ParameterResource>? AgentRegistrationClientSecretParameter { get; set; }
    internal ReferenceExpression? ConfigDatabaseConnectionString { get; set; }
    public IResourceBuilder<ContainerResource>? DbInitBuilder { get; internal set; }

    /// <summary>
    /// Keys ignore case, so service names that differ only in case share one builder entry.
    /// </summary>
    internal Dictionary<string, IResourceBuilder<ContainerResource>> ServiceContainerBuilders { get; } =
        new(StringComparer.OrdinalIgnoreCase);
    internal List<IResourceBuilder<ContainerResource>> RegistryImageContainers { get; } = [];
    public IResourceBuilder<ParameterResource>? ProductKeyParameter { get; internal set; }
    public IResourceBuilder<ParameterResource>? XApiKeyParameter { get; internal set; }
    public IResourceBuilder<ParameterResource>? CustomerNameParameter { get; internal set; }

    public string EnvironmentName { get; internal set; } = "DEV";

    internal bool UseEphemeralDatabase { get; set; }

    public string DatabaseType { get; internal set; } = "Standalone";
    public string LogServiceUsers { get; internal set; } = "sa";

    internal bool MonitoringServiceHostGatewayAdded { get; set; }

    internal bool AgentRegistrationSubscribed { get; set; }

    /// <summary>
    /// Snapshot of the last <see cref="CustomResourceSnapshot"/> observed for each child Gallerel
    /// resource. The aggregated environment healthcheck reads from this dictionary to evaluate
    /// readiness gates.
    /// </summary>
    internal ConcurrentDictionary<string, CustomResourceSnapshot> ChildSnapshots { get; } =
        new(StringComparer.OrdinalIgnoreCase);

    internal List<IResource> KeycloakOwnedResources { get; } = [];

    /// <summary>
    /// Agent-registration failures, keyed by service resource name. An empty dictionary means no
    /// registration failure is reported by the environment healthcheck.
    /// </summary>
    public ConcurrentDictionary<string, string> AgentRegistrationFailures { get; } =
        new(StringComparer.OrdinalIgnoreCase);
}
