using System.Net;
using System.Net.Sockets;
using Gallerel.LogApiCore.v1.Controllers;

namespace Gallerel.Tests.LogApi;

/// <summary>
/// Starts the Log API's own Program on 127.0.0.1 with a settings file in a temporary content root.
/// Its config database address is a local port that only counts the connections SqlClient makes.
/// </summary>
public class LogApiHost
{
    private int sqlConnections;

    public HttpClient Http { get; }

    public int SqlConnections => sqlConnections;

    public LogApiHost() : this("") { }

    protected LogApiHost(string identityProvider)
    {
        var sql = new TcpListener(IPAddress.Loopback, 0);
        sql.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                (await sql.AcceptTcpClientAsync()).Dispose();
                Interlocked.Increment(ref sqlConnections);
            }
        });

        var root = Directory.CreateTempSubdirectory("logapi").FullName;
        File.WriteAllText(Path.Combine(root, "appsettings.json"), $$"""
            { "SecretManagement": { "DefaultCertificateStoreId": "FileCertificateStore" },
              "ConnectionStrings": { "GallerelConfig": "Server=127.0.0.1,{{((IPEndPoint)sql.LocalEndpoint).Port}};Database=Gallerel.Config;User Id=gallerel;Password=gallerel;TrustServerCertificate=True;Connect Timeout=5" },
              "Services": { "identity-provider-discovery-endpoint": { "http": [ "{{identityProvider}}" ] } },
              "Authentication": { "RequireHttpsMetadata": false, "Audiences": [ "gallerel-logapicore" ] } }
            """);

        var port = TestPorts.Start(typeof(LogEventController), p => ["--contentRoot", root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.LogApiCore"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    /// <summary>
    /// Posts JSON once the host answers.
    /// </summary>
    public async Task<HttpResponseMessage> PostAsync(string path, string json)
    {
        for (var i = 0; ; i++)
        {
            try
            {
                return await Http.PostAsync(path, new StringContent(json, System.Text.Encoding.UTF8, "application/json"));
            }
            catch (HttpRequestException) when (i < 60)
            {
                await Task.Delay(500);
            }
        }
    }
}

/// <summary>
/// The same start in OpenId mode; the identity provider is never reached by an unauthenticated call.
/// </summary>
public class OpenIdLogApiHost() : LogApiHost("http://127.0.0.1:9/.well-known/openid-configuration");
