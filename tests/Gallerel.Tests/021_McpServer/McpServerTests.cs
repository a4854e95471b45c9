using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace Gallerel.Tests.McpServer;

public class McpServerTests
{
    private static McpHost Host => McpHost.Instance;

    private static Task<McpClient> ConnectAsync(string scope) => McpClient.CreateAsync(new HttpClientTransport(new HttpClientTransportOptions
    {
        Endpoint = Host.Mcp,
        TransportMode = HttpTransportMode.StreamableHttp,
        AdditionalHeaders = new Dictionary<string, string> { ["Authorization"] = "Bearer " + Host.Token(scope) },
    }));

    private static Task<HttpResponseMessage> PostAsync(string? token, object message)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, Host.Mcp) { Content = JsonContent.Create(message) };
        request.Headers.Accept.ParseAdd("application/json, text/event-stream");
        if (token is not null) request.Headers.Authorization = new("Bearer", token);
        return Host.Http.SendAsync(request);
    }

    [Fact]
    public async Task IsAlive_answers_true() => Assert.Equal("true", await Host.Http.GetStringAsync("IsAlive"));

    [Fact]
    public async Task Initialize_and_tools_list_show_the_tool_groups()
    {
        await using var client = await ConnectAsync("mcp:repository.read");
        var groups = (await client.ListToolsAsync()).Select(t => (string?)t.ProtocolTool.Meta?["com.gallerel/group"]?["id"]).ToHashSet();
        Assert.Superset(new HashSet<string?> { "health", "monitor-agents", "log-views", "repository", "documentation", "c4-diagrams", "biztalk" }, groups);
    }

    [Fact]
    public async Task A_call_without_a_valid_token_is_refused()
    {
        var list = new { jsonrpc = "2.0", id = 1, method = "tools/list" };
        var anonymous = await PostAsync(null, list);
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        Assert.StartsWith("Bearer", anonymous.Headers.WwwAuthenticate.ToString());

        // Signed with a key the identity provider never published.
        Assert.Equal(HttpStatusCode.Unauthorized, (await PostAsync(Host.Token("mcp:repository.read", RSA.Create(2048)), list)).StatusCode);
    }

    [Fact]
    public async Task A_token_without_the_tools_scope_gets_insufficient_scope()
    {
        var call = new { jsonrpc = "2.0", id = 2, method = "tools/call", @params = new { name = "c4_list_diagrams", arguments = new { } } };
        var response = await PostAsync(Host.Token("mcp:logviews.read"), call);
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains("insufficient_scope", response.Headers.WwwAuthenticate.ToString());
    }

    [Fact]
    public async Task A_tool_call_reaches_sql_server_through_its_manager_and_the_dal()
    {
        await using var client = await ConnectAsync("mcp:repository.read");
        var before = Host.SqlConnections;

        var result = await client.CallToolAsync("c4_list_diagrams", new Dictionary<string, object?>());

        // The repository opened the configured connection; with no SQL Server behind it the tool answers with its own error.
        Assert.True(result.IsError);
        Assert.Equal("Failed to list C4 diagrams. Please try again.", ((TextContentBlock)result.Content[0]).Text);
        Assert.True(Host.SqlConnections > before);
    }
}
