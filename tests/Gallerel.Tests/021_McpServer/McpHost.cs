/*
 * A single static instance serves every test. The fake identity provider and the counting SQL
 * listener start first, their addresses are written into appsettings.json under a new temporary
 * content root, and only then is the server started with that root on a free port. The constructor
 * polls IsAlive up to 60 times at 500 ms intervals, about 30 seconds, and returns even if the
 * server never answered. SqlConnections lets tests compare the number of accepted TCP connections
 * before and after a call.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Gallerel.Tests.McpServer;

/// <summary>
/// Starts the MCP server's own Program on 127.0.0.1 in OAuth mode. Its identity provider is a loopback listener
/// publishing a signing key made here; its config database is a loopback listener standing in for SQL Server.
/// </summary>
public sealed class McpHost
{
    public static readonly McpHost Instance = new();

    /// <summary>
    /// Private signing key; only its public modulus and exponent are published in the key set,
    /// under kid k1.
    /// </summary>
    private readonly RSA _key = RSA.Create(2048);
    /// <summary>
    /// Incremented with Interlocked from the accept loop and read through SqlConnections.
    /// </summary>
    private int _sqlConnections;

    public string Issuer { get; }

    public HttpClient Http { get; }

    public int SqlConnections => _sqlConnections;

    private McpHost()
    {
        Issuer = $"http://127.0.0.1:{TestPorts.FreePort()}";
        var idp = new HttpListener();
        idp.Prefixes.Add(Issuer + "/");
        idp.Start();
        _ = ServeIdentityProviderAsync(idp);

        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for the
        // connection string.
        var sql = new TcpListener(IPAddress.Loopback, 0);
        sql.Start();
        _ = AcceptSqlAsync(sql);

        var root = Directory.CreateTempSubdirectory("mcp").FullName;
        // Pooling is off, so each open makes a new TCP connection that the listener counts, and
        // the 3 second timeout makes it fail soon; RequireHttpsMetadata false allows the plain
        // http discovery URL, and the audience matches Token's.
        File.WriteAllText(Path.Combine(root, "appsettings.json"), $$"""
            { "ConnectionStrings": { "GallerelConfig": "Server=127.0.0.1,{{((IPEndPoint)sql.LocalEndpoint).Port}};Database=Gallerel.Config;User Id=gallerel;Password=gallerel;Encrypt=False;Connect Timeout=3;Pooling=False" },
              "Services": { "identity-provider-discovery-endpoint": { "http": [ "{{Issuer}}/.well-known/openid-configuration" ] } },
              "Authentication": { "RequireHttpsMetadata": false, "Audiences": [ "gallerel-mcp" ] } }
            """);

        // The function receives the chosen port and supplies the content root and a loopback
        // listen URL; the port it returns becomes the client's base address.
        var port = TestPorts.Start(typeof(Gallerel.Core.McpServer.Tools.ToolRefusal), p => ["--contentRoot", root, "--urls", $"http://127.0.0.1:{p}"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        for (var i = 0; i < 60 && !IsUp(); i++) Thread.Sleep(500);
    }

    public Uri Mcp => new(Http.BaseAddress!, "mcp");

    /// <summary>A bearer token for this server's audience, signed with the published key unless another is given.</summary>
    public string Token(string scope, RSA? key = null) => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = Issuer,
        Audience = "gallerel-mcp",
        Expires = DateTime.UtcNow.AddMinutes(5),
        Claims = new Dictionary<string, object> { ["sub"] = "tester", ["scope"] = scope },
        SigningCredentials = new SigningCredentials(new RsaSecurityKey(key ?? _key) { KeyId = "k1" }, SecurityAlgorithms.RsaSha256),
    });

    private bool IsUp()
    {
        // Connection failures surface from .Result as AggregateException and count as not yet up.
        try { return Http.GetAsync("IsAlive").Result.IsSuccessStatusCode; }
        catch (AggregateException) { return false; }
    }

    private async Task ServeIdentityProviderAsync(HttpListener listener)
    {
        var key = _key.ExportParameters(false);
        var jwks = $$"""{"keys":[{"kty":"RSA","use":"sig","alg":"RS256","kid":"k1","n":"{{Base64UrlEncoder.Encode(key.Modulus)}}","e":"{{Base64UrlEncoder.Encode(key.Exponent)}}"}]}""";
        var discovery = $$"""{"issuer":"{{Issuer}}","jwks_uri":"{{Issuer}}/jwks"}""";
        while (true)
        {
            var context = await listener.GetContextAsync();
            // A path ending in /jwks gets the key set; every other path gets the discovery
            // document, whose jwks_uri points there.
            var body = Encoding.UTF8.GetBytes(context.Request.Url!.AbsolutePath.EndsWith("/jwks") ? jwks : discovery);
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    private async Task AcceptSqlAsync(TcpListener listener)
    {
        while (true)
        {
            // using disposes the client at the end of each iteration, closing the connection right
            // after it is counted.
            using var client = await listener.AcceptTcpClientAsync();
            Interlocked.Increment(ref _sqlConnections);
        }
    }
}
