/*
 * Rewrites the Container Apps modules that Aspire generates for a web service or a Job. The public
 * methods are meant to run inside ConfigureInfrastructure callbacks, and each one edits the shared
 * AzureResourceInfrastructure in place. The edits cover adding, retargeting or removing
 * provisionables, and keeping the hosted model's own parameter list in step.
 * ConfigureSingleReplica and ConfigureJobRunAtDeployment both strip the registry login and then
 * prune its now-orphaned parameters through RemoveContainerRegistryParameters. The other methods
 * set values, add outputs or wrap environment variables in checks. WithoutContainerRegistry works
 * on the environment module instead and removes the registry itself.
 */
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Azure.Provisioning;
using Azure.Provisioning.AppContainers;
using Azure.Provisioning.Authorization;
using Azure.Provisioning.ContainerRegistry;
using Azure.Provisioning.Expressions;
using Azure.Provisioning.Resources;
using Azure.Provisioning.Roles;
using Aspire.Hosting;
using Aspire.Hosting.ApplicationModel;
using Aspire.Hosting.Azure;
using Aspire.Hosting.Azure.AppContainers;

namespace Gallerel.Aspire.Hosting.AzureContainerApps;

/// <summary>
/// Adjusts the Azure Container Apps resources Aspire generates for deployment.
///
/// - Registry access. Aspire's generated app logs into ACR with an account admin credential; the
///   registry rules, the identity and the registry parameters that belong to it are removed here.
///
/// - The probes. Startup, liveness and readiness probes are declared against the health endpoint,
///   so a revision receives traffic only once it answers.
/// </summary>
public static class AzureContainerAppsDeployment
{
    /// <summary>The parameter that carries the revision suffix.</summary>
    public const string RevisionSuffixParameterName = "application_revision_suffix";

    /// <summary>The parameter that carries the deployment's stamp.</summary>
    public const string DeploymentStampParameterName = "deployment_stamp";

    /// <summary>
    /// The output the composed deployment returns the run-job execution's name under.
    /// </summary>
    public const string JobExecutionOutputName = "executionName";

    /// <summary>The output that carries the resource's public address.</summary>
    public const string UrlOutputName = "url";

    /// <summary>Aspire names a parameter for each resource it builds with "<resource>_containerimage".</summary>
    private const string ContainerImageParameterSuffix = "_containerimage";

    /// <summary>
    /// The port counterpart of the image suffix. UseReleaseImage finds this parameter the same way,
    /// but only when a port is passed.
    /// </summary>
    private const string ContainerPortParameterSuffix = "_containerport";

    /// <summary>
    /// The built-in Container Apps Jobs Operator role.
    /// </summary>
    private const string ContainerAppsJobsOperatorRoleDefinitionId = "b9a307c4-5aa3-4b52-ba60-2b17c136cd7b";

    /// <summary>
    /// The manifest name of the embedded script. It must match the resource's logical name in this
    /// assembly, or RunJobScript throws the first time it is read.
    /// </summary>
    private const string RunJobScriptResource = "Gallerel.Aspire.Hosting.AzureContainerApps.run-job.sh";

    /// <summary>
    /// Binds the revision suffix to the composed deployment, pins the app to exactly one replica,
    /// declares the probes and removes the registry login Aspire generated.
    /// </summary>
    /// <param name="infrastructure">The infrastructure-as-code deployment.</param>
    /// <param name="containerApp">The Container App the generated template hangs off.</param>
    /// <param name="probePath">The health endpoint every probe points at.</param>
    public static void ConfigureSingleReplica(
        AzureResourceInfrastructure infrastructure,
        ContainerApp containerApp,
        string probePath)
    {
        ArgumentNullException.ThrowIfNull(infrastructure);
        ArgumentNullException.ThrowIfNull(containerApp);
        // Every probe's HTTP path comes from this value, so an empty or blank path is rejected
        // before any template change is made.
        ArgumentException.ThrowIfNullOrWhiteSpace(probePath);

        // The composed deployment supplies a fresh suffix each time, so every deployment rolls a new revision.
        ProvisioningParameter suffix = RevisionSuffixReference.Instance.AsProvisioningParameter(infrastructure, RevisionSuffixParameterName);
        suffix.Description = "Revision suffix of this deployment, supplied by the composed deployment from its timestamp, " +
                             "so every deployment rolls a fresh revision.";
        // Binding the template to a parameter rather than a literal means the suffix is only known
        // at deployment time. The module itself stays the same from one deployment to the next.
        containerApp.Template.RevisionSuffix = suffix;
        // Equal minimum and maximum fix the count at one instance, so the app neither scales out
        // nor scales to zero.
        containerApp.Template.Scale.MinReplicas = 1;
        containerApp.Template.Scale.MaxReplicas = 1;

        // Three probes that together hold the revision off traffic until the health endpoint answers.
        var container = containerApp.Template.Containers[0].Value
            ?? throw new InvalidOperationException("The generated Container App template has no container to probe.");
        // The startup probe allows 60 × 5 s = 300 s to come up. Liveness restarts the container
        // after 3 × 20 s = 60 s of failures, and readiness pulls it from traffic after 3 × 10 s =
        // 30 s.
        container.Probes.Add(CreateProbe(ContainerAppProbeType.Startup, failureThreshold: 60, periodSeconds: 5));
        container.Probes.Add(CreateProbe(ContainerAppProbeType.Liveness, failureThreshold: 3, periodSeconds: 20));
        container.Probes.Add(CreateProbe(ContainerAppProbeType.Readiness, failureThreshold: 3, periodSeconds: 10));

        // One pull path: the registry login with account admin credentials Aspire added is removed.
        containerApp.Configuration.Registries.Clear();
        // Replacing the identity with type None drops the identity the removed registry login
        // relied on, so the app declares no managed identity at all.
        containerApp.Identity = NoIdentity();
        // The registry parameters fed the removed configuration. Left in the module they would still
        // be asked for as inputs.
        RemoveContainerRegistryParameters(infrastructure);

        // This local function captures probePath and containerApp. Each probe targets the
        // ingress's target port, so it checks the same port that traffic reaches, and it gives up
        // on a single check after 3 seconds.
        ContainerAppProbe CreateProbe(ContainerAppProbeType probeType, int failureThreshold, int periodSeconds) =>
            new()
            {
                ProbeType = probeType,
                FailureThreshold = failureThreshold,
                PeriodSeconds = periodSeconds,
                TimeoutSeconds = 3,
                HttpGet = new ContainerAppHttpRequestInfo
                {
                    Path = probePath,
                    Port = containerApp.Configuration.Ingress.TargetPort
                }
            };
    }

    /// <summary>
    /// Replaces the resource's image with the release image.
    /// </summary>
    /// <remarks>
    /// Aspire names a resource's image parameter after the resource, so the parameter is found here
    /// by its suffix rather than guessed from the resource's name.
    /// </remarks>
    /// <param name="infrastructure">The infrastructure-as-code deployment.</param>
    /// <param name="image">A fully qualified image reference.</param>
    /// <param name="containerPort">The deployed container's listening port, if it is to be set.</param>
    public static void UseReleaseImage(
        AzureResourceInfrastructure infrastructure,
        string image,
        int? containerPort = null)
    {
        ArgumentNullException.ThrowIfNull(infrastructure);
        ArgumentException.ThrowIfNullOrWhiteSpace(image);

        // The image parameter is found by its suffix. The lookup throws unless exactly one
        // parameter matches, so a wrong or missing parameter is never set silently.
        SingleParameterEndingWith(infrastructure, ContainerImageParameterSuffix).Value = image;
        if (containerPort is { } port)
        {
            // Invariant culture writes the number without culture-specific formatting, so 8080
            // always becomes the string "8080".
            SingleParameterEndingWith(infrastructure, ContainerPortParameterSuffix).Value = port.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Publishes the resource's public address as an output, so nothing has to guess it after the
    /// deployment.
    /// </summary>
    /// <param name="infrastructure">The infrastructure-as-code deployment.</param>
    /// <param name="containerApp">The Container App the generated template hangs off.</param>
    public static void AddUrlOutput(AzureResourceInfrastructure infrastructure, ContainerApp containerApp)
    {
        ArgumentNullException.ThrowIfNull(infrastructure);
        ArgumentNullException.ThrowIfNull(containerApp);

        // No ingress means no public address.
        if (containerApp.Configuration.Ingress.TargetPort.IsEmpty)
        {
            throw new InvalidOperationException(
                $"Container App '{infrastructure.AspireResource.Name}' has no ingress, so it has no URL to output.");
        }

        infrastructure.Add(new ProvisioningOutput(UrlOutputName, typeof(string))
        {
            Value = BicepFunction.Interpolate($"https://{containerApp.Configuration.Ingress.Fqdn}")
        });
    }

    /// <summary>
    /// Copies each Aspire parameter's description and default onto the deployment parameter of the
    /// same name.
    /// </summary>
    /// <param name="infrastructure">The infrastructure-as-code deployment.</param>
    public static void DescribeParameters(AzureResourceInfrastructure infrastructure)
    {
        ArgumentNullException.ThrowIfNull(infrastructure);

        // Every provisionable parameter is bound to its Aspire parameter by identifier.
        var provisioningParameters = infrastructure.GetProvisionableResources()
            .OfType<ProvisioningParameter>()
            .ToDictionary(p => p.BicepIdentifier, StringComparer.Ordinal);

        foreach (var (name, value) in infrastructure.AspireResource.Parameters)
        {
            // Entries that are not ParameterResource values, such as output references, are
            // skipped. So are names the module does not declare as a parameter.
            if (value is not ParameterResource parameter
                || !provisioningParameters.TryGetValue(name, out var provisioningParameter))
            {
                continue;
            }

            // The description is the operator's whole help text for the parameter.
            if (!string.IsNullOrWhiteSpace(parameter.Description))
            {
                provisioningParameter.Description = parameter.Description;
            }

            // A secret's fallback is never shared. A secret with no value stays empty.
            if (!parameter.Secret && parameter.Default is { } fallback)
            {
                // A non-secret parameter without a default keeps whatever value the generated
                // parameter already had.
                provisioningParameter.Value = fallback.GetDefaultValue();
            }
        }
    }

    /// <summary>
    /// Runs the Job once on every deployment, from a deployment script that starts an execution and
    /// waits for it.
    /// </summary>
    /// <remarks>
    /// A dedicated user-assigned identity holds the Container Apps Jobs Operator role on the Job and
    /// runs the script. The script reruns whenever the deployment stamp changes, and it reports the
    /// execution's name as the <see cref="JobExecutionOutputName"/> output.
    /// </remarks>
    public static void ConfigureJobRunAtDeployment(
        AzureResourceInfrastructure infrastructure,
        ContainerAppJob job,
        IResourceBuilder<ParameterResource> waitSeconds)
    {
        ArgumentNullException.ThrowIfNull(infrastructure);
        ArgumentNullException.ThrowIfNull(job);
        ArgumentNullException.ThrowIfNull(waitSeconds);

        // The same declarations ConfigureSingleReplica makes for the web resource.
        job.Configuration.Registries.Clear();
        job.Identity = NoIdentity();
        RemoveContainerRegistryParameters(infrastructure);

        // The stamp becomes the deployment script's ForceUpdateTag below. A changed stamp makes
        // the script run again, and an unchanged one leaves the earlier run in place.
        var stamp = DeploymentStampReference.Instance.AsProvisioningParameter(infrastructure, DeploymentStampParameterName);
        stamp.Description =
            "Timestamp of this deployment, supplied by the composed deployment; a new value runs the Job again.";
        // The wait parameter is declared secure exactly when the Aspire parameter is marked
        // secret.
        var waitSecondsParameter = waitSeconds.Resource.AsProvisioningParameter(
            infrastructure,
            isSecure: waitSeconds.Resource.Secret);

        // The role definition is addressed as a subscription-scoped resource id built from the
        // built-in role's GUID.
        var jobsOperatorRoleDefinitionId = BicepFunction.GetSubscriptionResourceId(
            "Microsoft.Authorization/roleDefinitions",
            ContainerAppsJobsOperatorRoleDefinitionId);
        // Both the Bicep identifier and the Azure name are derived from the Job's, so each Job
        // gets its own runner identity.
        var runner = new UserAssignedIdentity($"{job.BicepIdentifier}_runner")
        {
            Name = BicepFunction.Interpolate($"{job.Name}-runner")
        };
        infrastructure.Add(runner);
        var operatorAssignment = new RoleAssignment($"{job.BicepIdentifier}_runner_jobs_operator")
        {
            Name = BicepFunction.CreateGuid(job.Id, runner.Id, jobsOperatorRoleDefinitionId),
            Scope = new IdentifierExpression(job.BicepIdentifier),
            PrincipalId = runner.PrincipalId,
            PrincipalType = RoleManagementPrincipalType.ServicePrincipal,
            RoleDefinitionId = jobsOperatorRoleDefinitionId
        };
        infrastructure.Add(operatorAssignment);
        // The script's timeout is the wait plus 300 seconds.
        var scriptWaitSeconds = new BinaryExpression(
            new FunctionCallExpression(
                new IdentifierExpression("int"),
                new IdentifierExpression(waitSecondsParameter.BicepIdentifier)),
            BinaryBicepOperator.Add,
            new IntLiteralExpression(300));
        // The script runs as the runner identity. The identity's id is compiled to text because
        // the user-assigned identities dictionary is keyed by string. DependsOn makes the role
        // assignment exist before the script tries to start the Job. JOB_ID and WAIT_SECONDS are
        // the script's only inputs. A successful run's resources are cleaned up, and the run is
        // retained for one day.
        var run = new AzureCliScript($"{job.BicepIdentifier}_run")
        {
            Name = BicepFunction.Interpolate($"{job.Name}-run"),
            Identity = new ArmDeploymentScriptManagedIdentity
            {
                IdentityType = ArmDeploymentScriptManagedIdentityType.UserAssigned,
                UserAssignedIdentities =
                {
                    // The dictionary is keyed by the identity's id, compiled to its expression text.
                    [BicepFunction.Interpolate($"{runner.Id}").Compile().ToString()!] = new UserAssignedIdentityDetails(),
                }
            },
            AzCliVersion = "2.89.0",
            ForceUpdateTag = stamp,
            Timeout = new BicepValue<TimeSpan>(
                new InterpolatedStringExpression(new BicepExpression[]
                {
                    new StringLiteralExpression("PT"),
                    scriptWaitSeconds,
                    new StringLiteralExpression("S")
                })),
            RetentionInterval = TimeSpan.FromDays(1),
            CleanupPreference = ScriptCleanupOptions.OnSuccess,
            EnvironmentVariables =
            {
                new ScriptEnvironmentVariable { Name = "JOB_ID", Value = new BicepValue<string>(job.Id.Compile()) },
                new ScriptEnvironmentVariable { Name = "WAIT_SECONDS", Value = waitSecondsParameter }
            },
            ScriptContent = RunJobScript.Value,
            DependsOn = { operatorAssignment }
        };
        infrastructure.Add(run);
        // The output reads run.properties.outputs.executionName, so the embedded script must write
        // its result under that same key.
        infrastructure.Add(new ProvisioningOutput(JobExecutionOutputName, typeof(string))
        {
            // The script reports the execution's name among its outputs.
            Value = new MemberExpression(
                new MemberExpression(
                    new MemberExpression(new IdentifierExpression(run.BicepIdentifier), "properties"),
                    "outputs"),
                JobExecutionOutputName)
        });
    }

    /// <summary>
    /// Replaces each validated parameter's environment variables on the app with a checked value
    /// that fails the deployment when the validation's condition does not hold.
    /// </summary>
    public static void ValidateParameters(
        AzureResourceInfrastructure infrastructure,
        ContainerApp containerApp,
        IEnumerable<ParameterValidation> validations)
    {
        // Only containerApp is checked here. The shared overload checks infrastructure and
        // validations.
        ArgumentNullException.ThrowIfNull(containerApp);
        ValidateParameters(infrastructure, containerApp.Template.Containers, validations);
    }

    /// <summary>
    /// Replaces each validated parameter's environment variables on the Job with a checked value - see
    /// <see cref="ValidateParameters(AzureResourceInfrastructure, ContainerApp, IEnumerable{ParameterValidation})"/>.
    /// </summary>
    public static void ValidateParameters(
        AzureResourceInfrastructure infrastructure,
        ContainerAppJob job,
        IEnumerable<ParameterValidation> validations)
    {
        ArgumentNullException.ThrowIfNull(job);
        ValidateParameters(infrastructure, job.Template.Containers, validations);
    }

    /// <summary>
    /// Both public overloads end here, passing only the containers of their template. The same
    /// logic then serves apps and Jobs.
    /// </summary>
    private static void ValidateParameters(
        AzureResourceInfrastructure infrastructure,
        BicepList<ContainerAppContainer> containers,
        IEnumerable<ParameterValidation> validations)
    {
        ArgumentNullException.ThrowIfNull(infrastructure);
        ArgumentNullException.ThrowIfNull(validations);

        // Each Aspire parameter by the name the module declares it under; the first name wins.
        var aspireParameters = new Dictionary<ParameterResource, string>(ReferenceEqualityComparer.Instance);
        foreach (var (name, value) in infrastructure.AspireResource.Parameters)
        {
            if (value is ParameterResource parameter)
            {
                // TryAdd keeps the first name when one parameter is passed under several names;
                // later names are ignored.
                aspireParameters.TryAdd(parameter, name);
            }
        }

        var seen = new HashSet<ParameterResource>(ReferenceEqualityComparer.Instance);
        foreach (var validation in validations)
        {
            // Add's boolean also distinguishes a duplicate.
            if (!seen.Add(validation.Parameter))
            {
                throw new InvalidOperationException(
                    $"Parameter '{validation.Parameter.Name}' has more than one validation; combine them into one rule.");
            }

            // A validation for a parameter this resource never receives is skipped without error.
            if (aspireParameters.TryGetValue(validation.Parameter, out var key))
            {
                // Each validation gets a fresh context, so definitions recorded while building a
                // skipped or failing condition are never committed.
                var parameterContext = new ParameterValidationContext(infrastructure, aspireParameters);
                var condition = validation.Condition(parameterContext);
                // A condition that refers to parameters the module does not declare leaves the
                // whole validation unapplied: no variable is added and nothing is rebound.
                if (parameterContext.MissingParameters.Count > 0)
                {
                    continue;
                }

                // For a parameter declared as p, this emits var p_checked = condition ? p :
                // fail(message). The Bicep fail function stops the deployment with the message
                // whenever the condition is false.
                var checked_ = new ProvisioningVariable($"{key}_checked", typeof(string))
                {
                    Value = new ConditionalExpression(
                        condition,
                        new IdentifierExpression(key),
                        new FunctionCallExpression(
                            new IdentifierExpression("fail"),
                            new StringLiteralExpression(validation.Message)))
                };

                // Every container that binds the raw value is repointed at the checked one.
                var rebound = 0;
                foreach (var container in containers.Select(c => c.Value).OfType<ContainerAppContainer>())
                {
                    foreach (var variable in container.Env.Select(e => e.Value).OfType<ContainerAppEnvironmentVariable>())
                    {
                        // Only variables whose compiled value is exactly the bare parameter
                        // identifier are repointed. Interpolations, secret references or
                        // expressions that merely contain the identifier do not match.
                        if (variable.Value.Compile() is IdentifierExpression { Name: var identifier } && identifier == key)
                        {
                            variable.Value = checked_;
                            rebound++;
                        }
                    }
                }

                // With nothing rebound, the checked variable would be referenced by nothing and
                // its condition would never be evaluated, so this throws instead.
                if (rebound == 0)
                {
                    throw new InvalidOperationException(
                        $"Resource '{infrastructure.AspireResource.Name}' receives parameter '{validation.Parameter.Name}' but not as a plain environment variable, " +
                        "so the checked value cannot replace the raw one. Pass it with WithEnvironment.");
                }

                // Commits the definitions the condition recorded, now that the whole condition built successfully.
                parameterContext.CommitDefinitions();
                // The variable is added only after rebinding succeeded, so a throw above leaves no
                // unused variable behind.
                infrastructure.Add(checked_);
            }
        }
    }

    /// <summary>Removes Aspire's Azure Container Registry from the environment.</summary>
    /// <remarks>
    /// The registry, the identities and role assignments, the registry's outputs and the parameters
    /// that only the registry used are removed, from the template and from the hosted model's
    /// parameter list.
    /// </remarks>
    public static IResourceBuilder<AzureContainerAppEnvironmentResource> WithoutContainerRegistry(
        this IResourceBuilder<AzureContainerAppEnvironmentResource> builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        return builder.ConfigureInfrastructure(infrastructure =>
        {
            // The list is materialized first because the loop below removes items from the same
            // infrastructure.
            var provisionables = infrastructure.GetProvisionableResources().ToList();
            var registries = provisionables.OfType<ContainerRegistryService>().ToList();
            // An environment without a registry is left untouched.
            if (registries.Count == 0)
            {
                return;
            }

            // A registry's name counts as a removable parameter only when it compiles to a bare
            // identifier, meaning it comes straight from a parameter. The user principal id
            // parameter is always added to the set.
            var removedParameters = registries
                .Select(r => r.Name.Compile())
                .OfType<IdentifierExpression>()
                .Select(e => e.Name)
                .Append(AzureBicepResource.KnownParameters.UserPrincipalId)
                .ToHashSet(StringComparer.Ordinal);

            foreach (var provisionable in provisionables)
            {
                // Every user-assigned identity and role assignment in the environment module is
                // removed, not only those tied to the registry. Outputs are matched by their
                // AZURE_CONTAINER_REGISTRY_ prefix.
                var remove = provisionable switch
                {
                    ContainerRegistryService => true,
                    UserAssignedIdentity => true,
                    RoleAssignment => true,
                    ProvisioningParameter p => removedParameters.Contains(p.BicepIdentifier),
                    ProvisioningOutput o => o.BicepIdentifier.StartsWith("AZURE_CONTAINER_REGISTRY_", StringComparison.Ordinal),
                    _ => false
                };
                if (remove)
                {
                    infrastructure.Remove(provisionable);
                }
            }

            // The hosted model keeps its own parameter list even after the generated template
            // stops declaring those names, so they are removed there too.
            var aspireResource = infrastructure.AspireResource;
            // The names are copied into a list before removal so the dictionary is not changed
            // while it is being enumerated.
            var staleParameterNames = aspireResource.Parameters
                .Where(p => removedParameters.Contains(p.Key))
                .Select(p => p.Key)
                .ToList();
            foreach (var name in staleParameterNames)
            {
                aspireResource.Parameters.Remove(name);
            }
        });
    }

    /// <summary>An HTTPS address for a service's endpoint inside the environment, followed by a suffix.</summary>
    public static ReferenceExpression BuildServiceUrl(
        IResourceBuilder<AzureContainerAppEnvironmentResource> environment,
        IResourceBuilder<ProjectResource> service,
        string suffix)
    {
        ArgumentNullException.ThrowIfNull(environment);
        ArgumentNullException.ThrowIfNull(service);

        var host = environment.Resource.GetHostAddressExpression(service.GetEndpoint("http"));
        return ReferenceExpression.Create($"https://{host}{suffix}");
    }

    /// <summary>An identity of type <c>None</c>.</summary>
    private static ManagedServiceIdentity NoIdentity() =>
        new() { ManagedServiceIdentityType = ManagedServiceIdentityType.None };

    /// <summary>Removes the registry parameters no longer reachable from the generated template.</summary>
    private static void RemoveContainerRegistryParameters(AzureResourceInfrastructure infrastructure)
    {
        var aspireResource = infrastructure.AspireResource;
        // Only parameters bound to these two registry outputs of the environment count as stale.
        // They are removed both from the hosted model and, where declared, from the template.
        var staleOutputNames = aspireResource.Parameters
            .Where(p => p.Value is BicepOutputReference
            {
                Name: "AZURE_CONTAINER_REGISTRY_ENDPOINT" or "AZURE_CONTAINER_REGISTRY_MANAGED_IDENTITY_ID"
            })
            .Select(p => p.Key)
            .ToList();
        var remainingProvisionableParameters = infrastructure.GetProvisionableResources()
            .OfType<ProvisioningParameter>()
            .ToList();
        foreach (var name in staleOutputNames)
        {
            aspireResource.Parameters.Remove(name);
            // The template may not declare a parameter of that name, in which case only the hosted
            // model's entry is removed.
            var parameter = remainingProvisionableParameters.SingleOrDefault(p => p.BicepIdentifier == name);
            if (parameter is not null)
            {
                infrastructure.Remove(parameter);
            }
        }
    }

    /// <summary>The one parameter whose name ends with the suffix Aspire appends.</summary>
    /// <remarks>
    /// Finding zero or several fails here, naming the module, rather than setting the wrong
    /// parameter or none at all.
    /// </remarks>
    private static ProvisioningParameter SingleParameterEndingWith(AzureResourceInfrastructure infrastructure, string suffix)
    {
        // The match is an ordinal, case-sensitive suffix test on the Bicep identifier.
        var parameters = infrastructure.GetProvisionableResources()
            .OfType<ProvisioningParameter>()
            .Where(p => p.BicepIdentifier.EndsWith(suffix, StringComparison.Ordinal))
            .ToList();

        // Zero matches typically mean a resource with a fixed image or port, and several mean the
        // suffix is ambiguous. Both cases throw.
        if (parameters.Count != 1)
        {
            throw new InvalidOperationException(
                $"Module '{infrastructure.AspireResource.Name}' declares {parameters.Count} parameter(s) ending in '{suffix}'; expected exactly one. " +
                "Aspire declares one for a resource whose image it builds (a project or a Dockerfile) - a resource with a fixed image or port has none to default.");
        }

        return parameters[0];
    }

    /// <summary>The shell script the deployment script runs to start the Job, read from an embedded resource.</summary>
    private static readonly Lazy<string> RunJobScript = new(() =>
    {
        var assembly = typeof(AzureContainerAppsDeployment).Assembly;
        using var stream = assembly.GetManifestResourceStream(RunJobScriptResource)
            ?? throw new InvalidOperationException(
                $"Embedded resource '{RunJobScriptResource}' is missing from {assembly.GetName().Name}.");
        using var reader = new StreamReader(stream);
        // Line endings are normalized to LF so the shell script runs the same whatever endings the
        // embedded file has.
        return reader.ReadToEnd().Replace("\r\n", "\n");
    });
}
