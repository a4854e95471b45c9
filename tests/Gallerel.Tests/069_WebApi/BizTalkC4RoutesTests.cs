/*
 * Exercises the BizTalk C4 endpoints at two levels. Over HTTP against the shared WebApiHost, each
 * route must stop at the licence filter with 426 after a connection is opened. Built directly from
 * a DI scope, BizTalkC4Controller gets its service wrapped in a Recorder proxy, so the one service
 * call each action makes, its name and its serialized arguments can be checked. The host's
 * SqlConnections counter, read before and compared after, shows the config database was reached.
 * With no SQL Server answering, actions end in 500. Recorder is public and is reused by other test
 * classes here.
 */
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Gallerel.WebApiCore.ApiControllers;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.Services.BizTalkArticles;

namespace Gallerel.Tests.WebApi;

/// <summary>
/// IClassFixture gives every test in the class the same WebApiHost instance, so counters on it keep
/// growing across tests.
/// </summary>
public class BizTalkC4RoutesTests(WebApiHost host) : IClassFixture<WebApiHost>
{
    // The routes the Web Client's wizard, end point buttons and Refresh from BizTalk call are mapped, under the licence:
    // the product-key filter asks the config database and answers 426.
    [Theory]
    [InlineData("POST", "api/C4/BizTalk/generate")]
    [InlineData("POST", "api/C4/BizTalk/articles/preview")]
    [InlineData("POST", "api/C4/BizTalk/articles/generate")]
    [InlineData("POST", "api/C4/BizTalk/articles/refresh")]
    [InlineData("GET", "api/C4/BizTalk/articles/7/options")]
    [InlineData("GET", "api/C4/BizTalk/articles/endpoints/5/context")]
    [InlineData("GET", "api/C4/BizTalk/articles/7/selection")]
    [InlineData("PUT", "api/C4/BizTalk/articles/7/selection")]
    [InlineData("POST", "api/C4/BizTalk/articles/select")]
    [InlineData("POST", "api/C4/BizTalk/articles/resolve?logAgentValueId=3")]
    [InlineData("GET", "api/C4/BizTalk/articles/systems/7/context")]
    [InlineData("GET", "api/C4/BizTalk/articles/systems/with-application?systemIds=7")]
    [InlineData("GET", "api/C4/BizTalk/articles/environments/3/application-systems")]
    public async Task Route_IsMappedBehindTheKeyCheck(string method, string url)
    {
        // The counter is cumulative on the shared host, so only its growth during this request
        // proves a connection was opened.
        var before = host.SqlConnections;
        // GET requests carry no body; every other verb sends an empty JSON object with a JSON
        // content type.
        var response = await host.Client().SendAsync(new HttpRequestMessage(new HttpMethod(method), url)
            { Content = method == "GET" ? null : new StringContent("{}", Encoding.UTF8, "application/json") });

        Assert.Equal((HttpStatusCode)426, response.StatusCode);
        // A path no route maps answers without opening a connection, so the growth shows the
        // request reached the product-key filter's database check.
        Assert.True(host.SqlConnections > before);
    }

    // Each action, built by the host's container, hands what was sent to its registered service (seen through a recorder
    // passed on to it), and the service's first step asks the config database (SQL Server, not here: 500).
    [Theory]
    [InlineData(nameof(BizTalkC4Controller.Generate), typeof(IBizTalkC4PersistenceService), "FindConflictingSetAsync", "Orders, Billing",
        """{"LogAgentValueId":3,"BizTalkApplicationNames":["Orders","Billing"],"DiagramTypesToGenerate":[0]}""")]
    [InlineData(nameof(BizTalkC4Controller.Preview), typeof(IBizTalkArticleGenerationService), "PreviewAsync", "Orders", """{"LogAgentValueId":3,"BizTalkApplicationNames":["Orders"]}""")]
    [InlineData(nameof(BizTalkC4Controller.GenerateArticles), typeof(IBizTalkArticleGenerationService), "Validate", "RP.Orders",
        """{"LogAgentValueId":3,"Articles":{"EntryPointArticles":true,"EntryPointReceivePortNames":["RP.Orders"],"ExistingArticlesMode":"Update","OrchestrationDesign":"Odx"}}""")]
    [InlineData(nameof(BizTalkC4Controller.Refresh), typeof(IBizTalkArticleRefreshService), "RefreshAsync", "[7]", """{"ArticleIds":[7]}""")]
    [InlineData(nameof(BizTalkC4Controller.Refresh), typeof(IBizTalkArticleRefreshService), "RefreshWithOptionsAsync", "\"OrchestrationDesign\":\"None\"",
        """{"ArticleIds":[7],"BizTalkMonitorAgentId":2,"Options":{"OrchestrationDesign":"None"}}""")]
    [InlineData(nameof(BizTalkC4Controller.GetStoredOptions), typeof(IBizTalkArticleRefreshService), "GetStoredOptions", "7", null)]
    [InlineData(nameof(BizTalkC4Controller.GetEndPointContext), typeof(IBizTalkEndPointArticleService), "GetContextAsync", "7", null)]
    [InlineData(nameof(BizTalkC4Controller.GetSelection), typeof(IBizTalkArticleRefreshService), "GetSelection", "7", null)]
    [InlineData(nameof(BizTalkC4Controller.UpdateSelection), typeof(IBizTalkArticleRefreshService), "UpdateSelectionAsync", "route-1", """{"RouteIds":["route-1"]}""")]
    [InlineData(nameof(BizTalkC4Controller.GetSelections), typeof(IBizTalkArticleRefreshService), "GetSelections", "[7,8]", """{"ArticleIds":[7,8]}""")]
    [InlineData(nameof(BizTalkC4Controller.ResolveTitles), typeof(IBizTalkArticleRefreshService), "FindSelectionsByTitles", "[3,[\"INT0042\"]]", """{"Titles":["INT0042"]}""")]
    [InlineData(nameof(BizTalkC4Controller.GetSystemContext), typeof(IBizTalkSystemArticleService), "GetContextAsync", "7", null)]
    [InlineData(nameof(BizTalkC4Controller.GetSystemIdsWithApplication), typeof(IBizTalkSystemArticleService), "GetSystemIdsWithApplicationAsync", "[7,8]", "[7,8]")]
    [InlineData(nameof(BizTalkC4Controller.GetApplicationSystems), typeof(IBizTalkSystemArticleService), "GetApplicationSystems", "3", null)]
    public async Task Action_HandsTheBodyToItsServiceWhichAsksTheConfigDatabase(string action, Type service, string call, string sent, string? json)
    {
        // A fresh scope per case resolves scoped services anew and disposes them when the test
        // ends.
        using var scope = host.Services.CreateScope();
        // The non-generic DispatchProxy.Create builds an object that implements the service
        // interface and sends every call to Recorder.Invoke. The next line points it at the real
        // registered service, so behaviour is unchanged and each call is recorded.
        var recorder = DispatchProxy.Create(service, typeof(Recorder));
        ((Recorder)recorder).Target = scope.ServiceProvider.GetRequiredService(service);
        // ActivatorUtilities matches the recorder to the constructor parameter of the service's
        // type and resolves the remaining parameters from the scope, so the controller talks only
        // to the recorder for that service.
        var controller = ActivatorUtilities.CreateInstance<BizTalkC4Controller>(scope.ServiceProvider, recorder);
        // RequestServices is set so anything the action resolves from HttpContext comes from the
        // same scope.
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider } };
        // The method is found by name alone, so each action name must be unique on the controller.
        var method = typeof(BizTalkC4Controller).GetMethod(action)!;
        // Arguments are made by parameter type: an int gets 7, a long 3, a token
        // CancellationToken.None, and any other type is deserialized from json. For
        // GetStoredOptions(int) the service therefore sees 7. Rows with null json must have only
        // int, long or token parameters.
        var arguments = method.GetParameters().Select(p => p.ParameterType == typeof(int) ? 7 : p.ParameterType == typeof(long) ? 3L
            : p.ParameterType == typeof(CancellationToken) ? CancellationToken.None : JsonConvert.DeserializeObject(json!, p.ParameterType)).ToArray();
        var before = host.SqlConnections;

        // Every listed action must return exactly Task<ActionResult> whose result is an
        // ObjectResult, or one of the casts throws.
        var result = (ObjectResult)await (Task<ActionResult>)method.Invoke(controller, arguments)!;

        // The database failure comes back as a 500 result rather than as an exception escaping the
        // action.
        Assert.Equal(500, result.StatusCode);
        Assert.True(host.SqlConnections > before);
        // Exactly one call is recorded: the failure in the first service call ends the action.
        var (name, args) = Assert.Single(((Recorder)recorder).Calls);
        Assert.Equal(call, name);
        // Tokens are removed so only the data passed is serialized, and the check is a substring
        // match. For Refresh with {"ArticleIds":[7]}, the arguments serialize as [[7]], which
        // contains "[7]".
        Assert.Contains(sent, JsonConvert.SerializeObject(args.Where(a => a is not CancellationToken)));
    }

    // With "new-version" the name check is skipped, and the wizard's groundings reach the persistence service on the graph
    // BizTalk gives (stood in for here): the application's system scope and the external party's system, in its mode names.
    [Fact]
    public async Task Generate_NewVersion_PutsTheGroundingsOnTheGraphItPersists()
    {
        using var scope = host.Services.CreateScope();
        // The generic Create returns the interface type, so the proxy is reached as Recorder by
        // casting through object.
        var recorder = DispatchProxy.Create<IBizTalkC4PersistenceService, Recorder>();
        ((Recorder)(object)recorder).Target = scope.ServiceProvider.GetRequiredService<IBizTalkC4PersistenceService>();
        // The extra BizTalk argument supplies the discovery service, so the graph Generate
        // persists is the one that class builds.
        var controller = ActivatorUtilities.CreateInstance<BizTalkC4Controller>(scope.ServiceProvider, recorder, new BizTalk());
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() };
        var request = JsonConvert.DeserializeObject<BizTalkC4GenerateRequest>("""
            {"BizTalkApplicationName":"Orders","DiagramSetName":"Orders","ConflictResolution":"new-version",
             "ApplicationGroundings":[{"BizTalkApplicationName":"Orders","ScopeEntityId":12}],
             "ExternalPartyGroundings":[{"PartyKey":"ftp://partner","Mode":"BindExisting","SystemId":4}]}
            """)!;

        var result = (ObjectResult)await controller.Generate(request, CancellationToken.None);

        Assert.Equal(500, result.StatusCode);
        var (name, args) = Assert.Single(((Recorder)(object)recorder).Calls);
        // Only CreateNewVersionAsync is recorded; FindConflictingSetAsync, the first call in the
        // plain Generate case above, is not made.
        Assert.Equal("CreateNewVersionAsync", name);
        // The third argument is the list of graphs to persist; this request names one application,
        // so it holds one graph.
        var graph = ((IReadOnlyList<BizTalkTopologyGraphDto>)args[2]!).Single();
        // The application grounding's ScopeEntityId 12 is stored on the graph as the string "12".
        Assert.Equal("12", graph.Properties["BizTalk.Grounding.ScopeEntityId"]);
        Assert.Equal(("Existing", "4"), (graph.Nodes[0].Properties["BizTalk.Grounding.ExternalParty.Mode"], graph.Nodes[0].Properties["BizTalk.Grounding.ExternalParty.SystemId"]));
    }

    private class BizTalk : IBizTalkDiscoveryService
    {
        public Task<BizTalkTopologyGraphDto> BuildTopologyGraphAsync(long logAgentValueId, string applicationName, bool includeReferencedApplications,
            BizTalkRuntimeEvidenceBounds? runtimeEvidenceBounds = null, bool includeRuntimeEvidence = true, CancellationToken ct = default) =>
            Task.FromResult(new BizTalkTopologyGraphDto { ApplicationName = applicationName, Nodes =
                [new() { Id = "ext", NodeType = "ExternalEndpoint", Properties = new() { ["BizTalk.ExternalParty.Key"] = "ftp://partner" } }] });
        public Task<List<BizTalkDiscoveryEnvironmentDto>> GetActiveEnvironmentsAsync(CancellationToken ct = default) => throw new NotSupportedException();
        public Task<List<BizTalkDiscoveryApplicationDto>> GetApplicationsAsync(long logAgentValueId, string term, int take, int skip, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<List<BizTalkDiscoveryRecommendationDto>> GetRecommendationsAsync(long logAgentValueId, string applicationName,
            BizTalkRuntimeEvidenceBounds? runtimeEvidenceBounds = null, bool includeRuntimeEvidence = false, CancellationToken ct = default) => throw new NotSupportedException();
    }

    /// <summary>
    /// DispatchProxy requires a non-sealed class with a parameterless constructor. This one is
    /// public so other test classes can wrap their own interfaces with it.
    /// </summary>
    public class Recorder : DispatchProxy
    {
        /// <summary>
        /// Must be assigned right after Create and before any call through the proxy.
        /// </summary>
        public object Target = null!;
        /// <summary>
        /// Every call made through the proxy, in order, with its method name and the argument array
        /// as passed.
        /// </summary>
        public List<(string Name, object?[] Args)> Calls = [];

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            // The call is recorded before the target runs, so a call whose target throws, such as
            // on the database, still shows up.
            Calls.Add((method!.Name, args!));
            // Reflection wraps the target's exception in TargetInvocationException; rethrowing the
            // inner one lets the controller see the real error, for example a SqlException.
            try { return method.Invoke(Target, args); }
            catch (TargetInvocationException e) { throw e.InnerException!; }
        }
    }
}
