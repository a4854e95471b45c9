/*
 * Tests the MCP server end to end through McpHost: clients connect over streamable HTTP with a
 * bearer token, list and call tools and prompts, and check the tools' own error texts when the SQL
 * listener drops their connection. Raw JSON-RPC posts check the 401 and 403 replies for a missing,
 * foreign-signed or under-scoped token. Other tests call server classes directly: the allowed-user
 * handler, the document profile tool service with DispatchProxy fakes for its store and validator,
 * and the BizTalk C4 container diagram.
 */
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Gallerel.Core.McpServer.Authorization;
using Gallerel.Core.McpServer.Features.Articles.Application;
using Gallerel.Core.McpServer.Features.BizTalk.Application;
using Gallerel.Core.McpServer.Features.DocumentProfiles.Application;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Tests.McpServer;

public class McpServerTests
{
    /// <summary>
    /// Space-separated scope claim with the five read scopes given to the clients these tests
    /// connect.
    /// </summary>
    private const string AllScopes = "mcp:monitoragents.read mcp:monitorviews.read mcp:integrations.read mcp:repository.read mcp:logviews.read";

    private static McpHost Host => McpHost.Instance;

    /// <summary>
    /// Each client sends its token as a fixed Authorization header on every request of its session.
    /// </summary>
    private static Task<McpClient> ConnectAsync(string scope) => McpClient.CreateAsync(new HttpClientTransport(new HttpClientTransportOptions
    {
        Endpoint = Host.Mcp,
        TransportMode = HttpTransportMode.StreamableHttp,
        AdditionalHeaders = new Dictionary<string, string> { ["Authorization"] = "Bearer " + Host.Token(scope) },
    }));

    private static Task<HttpResponseMessage> PostAsync(string? token, object message)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, Host.Mcp) { Content = JsonContent.Create(message) };
        // Streamable HTTP posts accept both JSON and event-stream replies.
        request.Headers.Accept.ParseAdd("application/json, text/event-stream");
        if (token is not null) request.Headers.Authorization = new("Bearer", token);
        return Host.Http.SendAsync(request);
    }

    [Fact]
    public async Task IsAlive_answers_true() => Assert.Equal("true", await Host.Http.GetStringAsync("IsAlive"));

    [Fact]
    public async Task Initialize_and_tools_list_show_the_tool_groups()
    {
        await using var client = await ConnectAsync(AllScopes);
        Assert.NotNull(client.ServerCapabilities.Prompts);
        // Each tool's group id is read from its metadata under com.gallerel/group; a tool without
        // one adds null to the set.
        var groups = (await client.ListToolsAsync()).Select(t => (string?)t.ProtocolTool.Meta?["com.gallerel/group"]?["id"]).ToHashSet();
        // Superset lets the server expose extra groups, or a null from ungrouped tools, without
        // failing.
        Assert.Superset(new HashSet<string?> { "health", "monitor-agents", "log-views", "repository", "documentation", "c4-diagrams", "biztalk", "integrations", "monitor-views" }, groups);
    }

    [Fact]
    public async Task Prompts_list_and_get_fill_in_the_arguments()
    {
        await using var client = await ConnectAsync(AllScopes);
        Assert.Equal(["document-c4-node", "document-resource"], (await client.ListPromptsAsync()).Select(p => p.Name).Order());

        // The argument is filled into the prompt text as resourceIds [42].
        var resource = await client.GetPromptAsync("document-resource", new Dictionary<string, object?> { ["resourceId"] = 42 });
        Assert.Contains("resourceIds [42]", ((TextContentBlock)resource.Messages[0].Content).Text);
        var node = await client.GetPromptAsync("document-c4-node", new Dictionary<string, object?> { ["diagramId"] = 3, ["nodeId"] = 7 });
        Assert.Contains("diagramId 3, nodeId 7", ((TextContentBlock)node.Messages[0].Content).Text);
    }

    [Fact]
    public async Task The_health_tool_answers()
    {
        await using var client = await ConnectAsync(AllScopes);
        var result = await client.CallToolAsync("health", new Dictionary<string, object?>());
        // NotEqual(true) also accepts an IsError that is null.
        Assert.NotEqual(true, result.IsError);
        // With the SQL listener closing each connection, health still answers normally but reports
        // the database unreachable.
        Assert.Contains("Configuration database not reachable.", ((TextContentBlock)result.Content[0]).Text);
    }

    [Fact]
    public async Task A_mistake_in_the_arguments_gets_the_tools_own_answer()
    {
        await using var client = await ConnectAsync(AllScopes);
        // Only from is given, which the tool answers with its own message instead of failing the
        // call.
        var result = await client.CallToolAsync("list_failed_log_events", new Dictionary<string, object?> { ["from"] = "2026-10-02T08:00:00Z" });
        Assert.Equal("Give both 'from' and 'to', or neither (then 'period' is used).", ((TextContentBlock)result.Content[0]).Text);
    }

    [Theory]
    [InlineData("c4_list_diagrams", null, "Failed to list C4 diagrams.")]
    [InlineData("get_domain_by_name", "name", "Failed to retrieve domain 'x'.")]
    [InlineData("list_biz_talk_environments", null, "{\"message\":\"The EnableAiForBizTalk feature flag is not enabled.")]
    [InlineData("get_document_profile", "slug", "Failed to get document profile.")]
    [InlineData("get_log_view_by_name", "name", "Failed to retrieve log view 'x'.")]
    [InlineData("get_source_by_name", "name", "Failed to retrieve source 'x'.")]
    [InlineData("explain_integration", "name", "Failed to explain integration 'x'.")]
    [InlineData("explain_monitor_view", "name", "Failed to explain monitor view 'x'.")]
    public async Task Each_tool_group_reaches_sql_server_at_the_configured_address(string tool, string? argument, string answer)
    {
        await using var client = await ConnectAsync(AllScopes);
        // Read before the call; the count rises only if the tool connected to the configured
        // address.
        var before = Host.SqlConnections;

        // A tool with a required argument gets x for it, which is why the expected texts quote
        // 'x'.
        var result = await client.CallToolAsync(tool, argument is null ? new Dictionary<string, object?>() : new() { [argument] = "x" });

        // The manager or EF context opened the configured connection; with no SQL Server behind it the tool answers with its own error
        // (BizTalk: the feature flag could not be read, so the capability is off).
        Assert.StartsWith(answer, ((TextContentBlock)result.Content[0]).Text);
        Assert.True(Host.SqlConnections > before);
    }

    [Fact]
    public async Task A_call_without_a_valid_token_is_refused()
    {
        var list = new { jsonrpc = "2.0", id = 1, method = "tools/list" };
        var anonymous = await PostAsync(null, list);
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        // The challenge names the Bearer scheme, so clients know a token is expected.
        Assert.StartsWith("Bearer", anonymous.Headers.WwwAuthenticate.ToString());

        // Signed with a key the identity provider never published.
        Assert.Equal(HttpStatusCode.Unauthorized, (await PostAsync(Host.Token("mcp:repository.read", RSA.Create(2048)), list)).StatusCode);
    }

    [Fact]
    public async Task A_token_without_the_tools_scope_gets_insufficient_scope()
    {
        var call = new { jsonrpc = "2.0", id = 2, method = "tools/call", @params = new { name = "c4_list_diagrams", arguments = new { } } };
        // A valid token holding only the log-view scope calls a C4 tool: it is authenticated but
        // refused with 403 and insufficient_scope.
        var response = await PostAsync(Host.Token("mcp:logviews.read"), call);
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains("insufficient_scope", response.Headers.WwwAuthenticate.ToString());
    }

    [Fact]
    public async Task A_bare_allowed_user_does_not_admit_the_same_name_of_another_domain()
    {
        var handler = new AllowedUserAuthorizationHandler(
            Options.Create(new Gallerel.Core.McpServer.Models.Options.AuthenticationOptions { AllowedUsers = ["bob"] }),
            NullLogger<AllowedUserAuthorizationHandler>.Instance);
        var requirement = new AllowedUserRequirement();
        // Each context holds the single requirement and one Negotiate identity with the given name
        // claim.
        AuthorizationHandlerContext Context(string name) =>
            new([requirement], new ClaimsPrincipal(new ClaimsIdentity([new System.Security.Claims.Claim(ClaimTypes.Name, name)], "Negotiate")), null);

        // A bare allowed name is accepted only with the local machine name as its domain part.
        var local = Context(Environment.MachineName + "\\bob");
        var foreign = Context("OTHERDOMAIN\\bob");
        await handler.HandleAsync(local);
        await handler.HandleAsync(foreign);

        Assert.True(local.HasSucceeded);
        Assert.False(foreign.HasSucceeded);
    }

    [Fact]
    public async Task An_article_from_a_profile_and_template_keeps_the_main_body_given_as_a_content_part()
    {
        // DispatchProxy builds the interface at run time and sends every call to Fake.Answer with
        // the method name and arguments.
        var store = DispatchProxy.Create<IDocumentProfileStore, Fake>();
        Article? written = null;
        ((Fake)(object)store).Answer = (name, args) => name switch
        {
            "GetBySlug" => (string)args[0]! == "profile"
                ? new Article { ArticleId = 1, Slug = "profile", DocumentType = ArticleDocumentType.Profile }
                : new Article { ArticleId = 2, Slug = "template", DocumentType = ArticleDocumentType.Template, Content = "Template text" },
            "IsTitleAvailable" => true,
            "ResolveNewSlug" => "orders",
            "GetParts" => new List<DocumentProfilePart> { new() { DocumentProfilePartId = 10, Name = "Main Body", Kind = DocumentProfilePartKind.Content, IsMasterContentPart = true } },
            "CreateArticleFromProfile" => written = new Article { ArticleId = 5, Content = ((Article)args[0]!).Content },
            _ => null,
        };
        // The validator's methods return Task, so Answer gives back a completed task for each.
        var validator = DispatchProxy.Create<IArticleReferenceValidator, Fake>();
        ((Fake)(object)validator).Answer = (_, _) => Task.CompletedTask;

        // The profile's only part is the master content part Main Body and the template has its
        // own text; the Main Body text given here must win over the template's.
        await new DocumentProfileToolService(store, validator).CreateArticleFromProfileAsync(new CreateArticleFromProfileRequestDto(
            "Orders", "profile", ContentParts: [new ContentPartInput("Main Body", "My text")], TemplateSlug: "template"));

        // written is set only when CreateArticleFromProfile is called, capturing the content
        // passed to it.
        Assert.Equal("My text", written?.Content);
    }

    [Fact]
    public void A_send_port_in_two_groups_is_declared_once_in_the_container_diagram()
    {
        TopologyNode Node(string id, string type) => new(id, type, id, "FILE", "", new Dictionary<string, string>());
        // sp_out belongs to both send port groups through two contains-send-port edges.
        var graph = new BizTalkTopologyGraph("Orders", "", false,
            [Node("spg_a", "SendPortGroup"), Node("spg_b", "SendPortGroup"), Node("sp_out", "SendPort")],
            [new TopologyEdge("spg_a", "sp_out", "contains-send-port", "", ""), new TopologyEdge("spg_b", "sp_out", "contains-send-port", "", "")],
            new TopologyScopeInfo("Orders", [], false, 3, 2, ""));

        var mermaid = new BizTalkC4DiagramService().GenerateContainerDiagram(graph).MermaidDsl;

        // Exactly one line declares Container(sp_out, ...), although the port is reached twice.
        Assert.Single(mermaid.Split('\n'), line => line.TrimStart().StartsWith("Container(sp_out,"));
    }

    public class Fake : DispatchProxy
    {
        /// <summary>
        /// Returns null for every method until a test sets it.
        /// </summary>
        public Func<string, object?[], object?> Answer = (_, _) => null;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            var answer = Answer(method!.Name, args ?? []);
            // A null answer for a value-type return becomes that type's default, since null cannot
            // be unboxed to it; void and reference returns get the answer as is.
            return answer is null && method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : answer;
        }
    }
}
