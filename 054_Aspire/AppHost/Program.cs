// Example AppHost for the Gallerel hosting library (054): the Gallerel environment, the Web Services agent (083) as a
// monitoring agent, and their Azure Container Apps deployment. Publish mode writes the manifest and the Bicep modules.
using Aspire.Hosting;
using Gallerel.Aspire.Hosting.AzureContainerApps;

var builder = DistributedApplication.CreateBuilder(args);

// The returned environment resource takes the agent at WithAgent and supplies the DB-init builder
// that is published as a job below.
var gallerel = builder.AddGallerel();
builder.AddAzureContainerAppEnvironment("aca").WithoutContainerRegistry();

// The parameter has no default, so a value must be supplied, and at publish the validation below
// rejects any value that Bicep.IsGuid does not accept.
var agentUniqueId = builder.AddParameter("agent-unique-id");
var agent = builder.AddProject("gallerel-agent-webservices", Path.Combine(builder.AppHostDirectory, "../../083_Gallerel/Gallerel.Agent.WebServices.csproj"))
    .WithHttpEndpoint(name: "http")
    .WithEnvironment("UniqueId", agentUniqueId)
    .PublishAsAzureContainerApp((infrastructure, app) =>
    {
        // The container runs a fixed release image instead of a locally built one, exposing port
        // 8080.
        AzureContainerAppsDeployment.UseReleaseImage(infrastructure, "containers.example/gallerel/agent-webservices:latest", 8080);
        AzureContainerAppsDeployment.ConfigureSingleReplica(infrastructure, app, "/isalive");
        AzureContainerAppsDeployment.AddUrlOutput(infrastructure, app);
        AzureContainerAppsDeployment.DescribeParameters(infrastructure);
        AzureContainerAppsDeployment.ValidateParameters(infrastructure, app,
        [
            new ParameterValidation(agentUniqueId.Resource, "agent-unique-id must be a GUID (36 characters in five groups).",
                context => Bicep.IsGuid(context.Value(agentUniqueId))),
        ]);
    });
// The registration name is set explicitly here; without it, the agent resource's name would be
// used.
gallerel.WithAgent(agent, options => options.Name = "Web Services agent");

// With publishValueAsDefault the "900" default is written into the published output.
var dbInitWaitSeconds = builder.AddParameter("db-init-wait-seconds", "900", publishValueAsDefault: true);
// The null-forgiving operator expects AddGallerel to have set DbInitBuilder; a null there throws
// at startup.
gallerel.Resource.DbInitBuilder!.PublishAsAzureContainerAppJob((infrastructure, job) =>
    AzureContainerAppsDeployment.ConfigureJobRunAtDeployment(infrastructure, job, dbInitWaitSeconds));

builder.Build().Run();
