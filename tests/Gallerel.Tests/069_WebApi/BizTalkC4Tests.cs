/*
 * Two checks on the BizTalk C4 persistence service, both sharing the WebApiHost fixture. The first
 * resolves the service from the host's own container and calls GenerateAsync. The local SQL port
 * accepts each connection and closes it at once, so the call fails with SqlException, and a rise
 * in the host's connection count shows the DAL was reached. The second calls the static
 * BuildContainerConnectorEdges directly on a hand-built topology, with no host involved.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Services;

namespace Gallerel.Tests.WebApi;

public class BizTalkC4Tests(WebApiHost host) : IClassFixture<WebApiHost>
{
    // The host's container builds the persistence service with its 17 dependencies; generation reaches the DAL.
    [Fact]
    public async Task Generate_ResolvedFromTheHost_ReachesTheConfigDatabase()
    {
        // Resolving inside a scope lets the container build the service's scoped dependencies;
        // disposing the scope releases them.
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IBizTalkC4PersistenceService>();
        // The fixture is shared by the class, so the count is compared with a snapshot taken now
        // rather than with zero.
        var before = host.SqlConnections;

        await Assert.ThrowsAsync<SqlException>(() => service.GenerateAsync("Orders", [C4DiagramType.Context],
            new BizTalkTopologyGraphDto { ApplicationName = "Orders" }, "tester"));
        Assert.True(host.SqlConnections > before);
    }

    // A receive port's routing edge is drawn from each of its locations, once per inbound message type.
    [Fact]
    public void ContainerConnectors_ExpandReceivePortToLocationsPerMessageType()
    {
        // Worked case: rp owns location rl, rl takes message types mt1 and mt2, and rp routes to
        // sp twice. The result is one rl>sp edge per type, so the duplicate routes-to edge adds
        // nothing.
        var topology = new BizTalkTopologyGraphDto
        {
            Nodes = [new() { Id = "rp", NodeType = "ReceivePort" }, new() { Id = "rl", NodeType = "ReceiveLocation" }, new() { Id = "sp", NodeType = "SendPort" }],
            Edges =
            [
                new() { SourceId = "rp", TargetId = "rl", EdgeType = "has-receive-location" },
                new() { SourceId = "mt1", TargetId = "rl", EdgeType = "inbound-message-type" },
                new() { SourceId = "mt2", TargetId = "rl", EdgeType = "inbound-message-type" },
                new() { SourceId = "rp", TargetId = "sp", EdgeType = "routes-to" },
                new() { SourceId = "rp", TargetId = "sp", EdgeType = "routes-to" },
            ],
        };

        var edges = BizTalkC4PersistenceService.BuildContainerConnectorEdges(topology).Where(e => e.EdgeType == "routes-to").ToList();

        // Single throws unless each edge's Properties holds exactly one value, the message type
        // id.
        Assert.Equal(["rl>sp:mt1", "rl>sp:mt2"], edges.Select(e => $"{e.SourceId}>{e.TargetId}:{e.Properties!.Values.Single()}"));
    }
}
