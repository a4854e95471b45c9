using System.Net;
using System.Net.Sockets;
using Gallerel.Service.MonitoringServiceCore;
using Microsoft.AspNetCore.Builder;

namespace Gallerel.Tests.MonitoringService;

/// <summary>
/// The Monitoring Service's own app (Program.Build) on 127.0.0.1, with a settings file in a temporary
/// content root. Its config database address is a local port that only counts the connections
/// SqlClient makes. One per test run: the background services register their timers by name, once.
/// </summary>
public sealed class MonitoringServiceHost : IAsyncLifetime
{
    public const string ApiKey = "API_KEY_PLACEHOLDER";

    private int sqlConnections;

    public int SqlConnections => sqlConnections;

    public WebApplication App { get; private set; }

    public HttpClient Http { get; private set; }

    /// <summary>
    /// A content root whose config database is a counting port; returns the Program arguments.
    /// </summary>
    public static string[] Args(Action onSqlConnection)
    {
        var sql = new TcpListener(IPAddress.Loopback, 0);
        sql.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                (await sql.AcceptTcpClientAsync()).Dispose();
                onSqlConnection();
            }
        });

        var root = Directory.CreateTempSubdirectory("monitoring").FullName;
        File.WriteAllText(Path.Combine(root, "appsettings.json"), $$"""
            { "SecretManagement": { "DefaultCertificateStoreId": "FileCertificateStore" },
              "ConnectionStrings": { "GallerelConfig": "Server=127.0.0.1,{{((IPEndPoint)sql.LocalEndpoint).Port}};Database=Gallerel.Config;User Id=gallerel;Password=gallerel;TrustServerCertificate=True;Connect Timeout=5;Pooling=False" } }
            """);

        return ["--contentRoot", root, "--urls", "http://127.0.0.1:0", "--applicationName", "Gallerel.Service.MonitoringServiceCore"];
    }

    public async Task InitializeAsync()
    {
        App = global::Gallerel.Service.MonitoringServiceCore.Program.Build(Args(() => Interlocked.Increment(ref sqlConnections)));
        await App.StartAsync();
        Http = new HttpClient { BaseAddress = new Uri(App.Urls.First() + "/Service/Monitoring/") };
        Http.DefaultRequestHeaders.Add("X-ApiKey", ApiKey);
    }

    // The app stays up until the test process ends: its background timers run async callbacks that must not
    // outlive a stopped host.
    public Task DisposeAsync() => Task.CompletedTask;
}
