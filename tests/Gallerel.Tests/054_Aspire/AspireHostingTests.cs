/*
 * Tests the Gallerel Aspire hosting in two ways. PublishAsync runs the built example AppHost as a
 * child dotnet process with the manifest publisher, then returns its combined console output and
 * its output folder, and the tests read the JSON manifest and Bicep modules in that folder.
 * CreateRunModeBuilder makes an in-process run-mode builder on which AddGallerel only builds the
 * resource model. SqlAndKeycloakPorts and GivenProductKeyParameter work on that builder: the first
 * reads the assigned endpoint ports and the second supplies a product key parameter with no value.
 * Every helper creates new uniquely named temporary folders, so separate tests share no folders.
 */
using System.Diagnostics;
using System.Text.Json;
using Aspire.Hosting;
using Aspire.Hosting.ApplicationModel;

namespace Gallerel.Tests.AspireHosting;

/// <summary>
/// Publishes the example AppHost (054_Aspire/AppHost) as a manifest, and builds the Gallerel environment in run mode to
/// read the host ports it assigns. Nothing is started: run mode needs Docker, and the product key stays unset.
/// </summary>
public sealed class AspireHostingTests
{
    /// <summary>
    /// A GUID in the 36-character, five-group form that the agent-unique-id validation accepts,
    /// unlike the value used in the refusal test.
    /// </summary>
    private const string GoodUniqueId = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";

    [Fact]
    public async Task PublishWritesTheManifestAndTheBicepModulesWithTheGivenParameters()
    {
        // Both parameters reach the AppHost as configuration on its command line. The manifest
        // then refers to agent-unique-id by a placeholder rather than by its value, as the
        // assertions on params show.
        var (output, directory) = await PublishAsync($"--Parameters:agent-unique-id={GoodUniqueId}", "--Parameters:environment-name=TEST");

        using var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(directory, "aspire-manifest.json")));
        var resources = manifest.RootElement.GetProperty("resources");
        Assert.Equal("container.v0", resources.GetProperty("gallerel-webapicore").GetProperty("type").GetString());
        // Keeps only the text after the last '=' and trims closing braces and semicolons, so a
        // connection string ending in "=Gallerel_TEST_Config;" compares as Gallerel_TEST_Config,
        // which carries the TEST environment name.
        Assert.Equal("Gallerel_TEST_Config", resources.GetProperty("GallerelConfig").GetProperty("connectionString").GetString()!.Split('=').Last().TrimEnd('}', ';'));
        var app = resources.GetProperty("gallerel-agent-webservices-containerapp");
        Assert.Equal("azure.bicep.v0", app.GetProperty("type").GetString());
        Assert.Equal("{agent-unique-id.value}", app.GetProperty("params").GetProperty("agent_unique_id").GetString());
        Assert.Equal("{deployment.revisionSuffix}", app.GetProperty("params").GetProperty("application_revision_suffix").GetString());

        // Path.Combine returns the second path when it is absolute, so the module is found whether
        // the manifest's path is relative to the output folder or not.
        var bicep = File.ReadAllText(Path.Combine(directory, app.GetProperty("path").GetString()!));
        Assert.Contains("revisionSuffix: application_revision_suffix", bicep);
        Assert.Contains("minReplicas: 1", bicep);
        Assert.Contains("param gallerel_agent_webservices_containerimage string = 'containers.example/gallerel/agent-webservices:latest'", bicep);
        Assert.Contains("value: agent_unique_id_checked", bicep);
        Assert.Contains("output url string = 'https://${gallerel_agent_webservices.properties.configuration.ingress.fqdn}'", bicep);
        // Together with the image parameter checked above, the module must name its image directly
        // and carry no registries section.
        Assert.DoesNotContain("registries", bicep);

        // WithoutContainerRegistry leaves the environment without its registry, identities and registry outputs.
        var environment = File.ReadAllText(Path.Combine(directory, "aca.module.bicep"));
        Assert.Contains("Microsoft.App/managedEnvironments", environment);
        Assert.DoesNotContain("Microsoft.ContainerRegistry", environment);
        Assert.DoesNotContain("AZURE_CONTAINER_REGISTRY_", environment);
        Assert.DoesNotContain("userPrincipalId", environment);

        // The DB-init job runs once per deployment through its deployment script.
        var job = File.ReadAllText(Path.Combine(directory, "gallerel-db-init-containerappjob.module.bicep"));
        Assert.Contains("forceUpdateTag: deployment_stamp", job);
        Assert.Contains("output executionName string = gallerel_db_init_run.properties.outputs.executionName", job);
    }

    [Fact]
    public async Task PublishRefusesAParameterThatFailsItsValidation()
    {
        // Only agent-unique-id is given, and its value fails GUID validation, so publish must stop
        // before it writes the container app module.
        var (output, directory) = await PublishAsync("--Parameters:agent-unique-id=not-a-guid");

        // The message may arrive on standard output or on standard error, because PublishAsync
        // joins both.
        Assert.Contains("agent-unique-id must be a GUID (36 characters in five groups).", output);
        Assert.False(File.Exists(Path.Combine(directory, "gallerel-agent-webservices-containerapp.module.bicep")));
    }

    [Fact]
    public void StableHostPortsFollowTheAppHostIdentity()
    {
        // The identity is the AppHost's: Aspire derives AppHost:Sha256 from the AppHost's project directory.
        var appHost = Directory.CreateTempSubdirectory("t054-apphost").FullName;
        int[] Ports(string directory) => SqlAndKeycloakPorts(CreateRunModeBuilder(directory));

        var first = Ports(appHost);
        Assert.Equal(first, Ports(appHost));
        // The base port must lie in 20000..49148, so that base+2 stays below 49151, and it must
        // sit on an 8-port step from 20000. For example, a base of 20016 gives SQL 20016 and
        // Keycloak 20017 and 20018.
        Assert.InRange(first[0], 20000, 49151 - 3);
        Assert.Equal(0, (first[0] - 20000) % 8);
        Assert.Equal([first[0], first[0] + 1, first[0] + 2], first);
        // A second, new directory gives another AppHost identity and, as asserted, another block
        // of ports.
        Assert.NotEqual(first, Ports(Directory.CreateTempSubdirectory("t054-apphost").FullName));
    }

    [Fact]
    public void PinnedHostPortsThatCollideAreRefused()
    {
        // Both ports are pinned to 25000, and AddGallerel must refuse this while it builds the
        // model and name both settings in its message.
        var builder = CreateRunModeBuilder(null, "--Gallerel:WebApiHostPort=25000", "--Gallerel:LogApiHostPort=25000");

        var error = Assert.Throws<DistributedApplicationException>(() => builder.AddGallerel(configure: GivenProductKeyParameter(builder)));
        Assert.Contains("25000: WebApiHostPort, LogApiHostPort", error.Message);
    }

    [Fact]
    public void RunModeStopsWithoutAProductKey()
    {
        // No configure callback is passed to AddGallerel below, so no product key parameter exists
        // and run mode must stop.
        var builder = CreateRunModeBuilder(null, "--Gallerel:HostPortMode=Dynamic");

        var error = Assert.Throws<DistributedApplicationException>(() => builder.AddGallerel());
        Assert.Contains("The Gallerel product key is missing", error.Message);
    }

    /// <summary>The host ports of SQL Server, Keycloak http and Keycloak management.</summary>
    private static int[] SqlAndKeycloakPorts(IDistributedApplicationBuilder builder)
    {
        builder.AddGallerel(configure: GivenProductKeyParameter(builder));
        // Single throws when the resource or endpoint is missing or appears twice, and Port!.Value
        // throws when no port was assigned, so the helper fails instead of returning a default.
        int Port(string resource, string endpoint) => builder.Resources.Single(r => r.Name == resource)
            .Annotations.OfType<EndpointAnnotation>().Single(e => e.Name == endpoint).Port!.Value;
        return [Port("gallerelsqlserver", "tcp"), Port("identity-provider-discovery-endpoint", "http"), Port("identity-provider-discovery-endpoint", "management")];
    }

    /// <summary>The product key parameter the AppHost would read, with no value: the model is built, nothing is started.</summary>
    private static Action<GallerelResourceOptions> GivenProductKeyParameter(IDistributedApplicationBuilder builder) => options =>
    {
        // Declared as a secret parameter with no value; nothing reads that value, because the
        // application is never started.
        options.ProductKey = builder.AddParameter("gallerel-product-key", secret: true);
        // Each builder gets its own new, empty folder as the realm import directory.
        options.RealmImportDirectory = Directory.CreateTempSubdirectory("t054-realm").FullName;
    };

    /// <summary>
    /// A null appHostDirectory gets a new temporary folder, so each such builder has its own
    /// AppHost identity and its own block of ports.
    /// </summary>
    private static IDistributedApplicationBuilder CreateRunModeBuilder(string? appHostDirectory, params string[] args) =>
        DistributedApplication.CreateBuilder(new DistributedApplicationOptions
        {
            Args = args,
            DisableDashboard = true,
            ProjectDirectory = appHostDirectory ?? Directory.CreateTempSubdirectory("t054-apphost").FullName,
        });

    /// <summary>Runs the example AppHost's publish with the manifest publisher into a new folder.</summary>
    private static async Task<(string Output, string Directory)> PublishAsync(params string[] args)
    {
        var directory = Directory.CreateTempSubdirectory("t054-publish").FullName;
        // The configuration name is the parent of the output folder. For example,
        // bin/Debug/net10.0/ gives Debug, so the test runs the AppHost built in the same
        // configuration.
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        // The repository root is everything before the first "/tests/" in the base directory. A
        // path without that forward-slash segment makes IndexOf return -1, and the range then
        // throws.
        var root = AppContext.BaseDirectory[..AppContext.BaseDirectory.IndexOf("/tests/", StringComparison.Ordinal)];
        var appHost = Path.Combine(root, "054_Aspire", "AppHost", "bin", configuration, "net10.0", "Gallerel.Aspire.AppHost.dll");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = directory };
        // ArgumentList passes each item as one argument, so paths with spaces need no quoting; the
        // caller's args follow the publisher options.
        foreach (var arg in new[] { appHost, "--publisher", "manifest", "--output-path", Path.Combine(directory, "aspire-manifest.json") }.Concat(args))
        {
            start.ArgumentList.Add(arg);
        }

        using var process = Process.Start(start)!;
        // Both streams are read while the process runs, so a child that fills one pipe cannot
        // stall waiting for a reader.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));
        // After two minutes the wait is cancelled and throws, which fails the test instead of
        // hanging it.
        await process.WaitForExitAsync(timeout.Token);
        // Standard output comes first and standard error second, joined into one string.
        return (await output + await error, directory);
    }
}
