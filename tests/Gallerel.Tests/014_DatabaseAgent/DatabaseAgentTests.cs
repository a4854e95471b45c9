/*
 * Integration tests for the database agent. A class fixture creates a fresh PostgreSQL database,
 * writes a settings file that names it along with several unreachable servers, starts the agent,
 * and exposes an HttpClient. Tests poll the source endpoint until a named resource reaches a given
 * status, post actions, and read or save the remote configuration, which rewrites the fixture's
 * settings file. A few tests call a size-check processor or a schedule view model directly,
 * without the host.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Npgsql;
using Gallerel.Agent.Database.DAL;
using Gallerel.Agent.Database.DataPipelines;
using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Processors;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.ViewModels;
using Gallerel.Agent.Database.Services;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Tests.DatabaseAgent;

/// <summary>
/// Starts the agent's own Program on 127.0.0.1 with a settings file in a temporary content root. It
/// monitors a database the test creates on the PostgreSQL server of GALLEREL_POSTGRES (default
/// Host=127.0.0.1;Port=5432;Username=postgres;Password=gallerel), the same server with a wrong
/// password, and SQL Server and Azure SQL addresses on 127.0.0.1 where nothing listens.
/// </summary>
public sealed class DatabaseAgentHost
{
    /// <summary>
    /// The connection string must allow CREATE DATABASE on that server.
    /// </summary>
    public static string Server { get; } = Environment.GetEnvironmentVariable("GALLEREL_POSTGRES") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=gallerel";

    /// <summary>
    /// Eight hex digits after a letter-led prefix keep each fixture's database name unique and
    /// usable unquoted in SQL.
    /// </summary>
    public string Database { get; } = "t014_" + Guid.NewGuid().ToString("N")[..8];
    public string Root { get; } = Directory.CreateTempSubdirectory("agent014").FullName;
    public HttpClient Http { get; }

    public DatabaseAgentHost()
    {
        // The database is created before the agent starts, so its first monitoring run already
        // finds it.
        using (var connection = new NpgsqlConnection(Server))
        {
            connection.Open();
            new NpgsqlCommand($"CREATE DATABASE {Database}", connection).ExecuteNonQuery();
        }

        var orders = new NpgsqlConnectionStringBuilder(Server) { Database = Database }.ConnectionString;
        // Only the password differs from orders, so this connection fails at authentication and
        // not at the network level.
        var wrong = new NpgsqlConnectionStringBuilder(orders) { Password = "wrong" }.ConnectionString;
        const string sqlServer = "Data Source=127.0.0.1,1;Initial Catalog=msdb;User ID=sa;Password=secret;TrustServerCertificate=True;Connect Timeout=2";
        // With two dollar signs, {{...}} marks the interpolation holes and single braces stay
        // literal JSON, and the $$ of the DO block is plain text. The short two-second interval
        // keeps the polling brief.
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), $$"""
            { "Environment": "Test", "Version": "9.0.0",
              "SecretManagement": { "AutoGenerateCertificate": true, "DefaultCertificateStoreId": "FileCertificateStore" },
              "Settings": { "Monitoring": { "IntervalInSeconds": 2,
                "PostgreSqlDatabases": [
                  { "ConfigurationId": "00000000-0000-0000-0000-000000000141", "Name": "Orders", "ConnectionString": "{{orders}}",
                    "SqlStatements": [ { "Enabled": true, "DisplayName": "Checks",
                      "MonitoringStatements": [
                        { "Enabled": true, "DisplayName": "Sessions", "CommandType": 1, "ExecuteCommand": "SELECT count(*) FROM pg_stat_activity WHERE datname = current_database()" },
                        { "Enabled": true, "DisplayName": "Backlog", "CommandType": 1, "ExecuteCommand": "DO $$ BEGIN RAISE EXCEPTION 'backlog' USING HINT = 'Backlog above 100 orders'; END $$" } ],
                      "SqlScripts": [ { "Visible": true, "DisplayName": "Database", "CommandType": 1, "ExecuteCommand": "SELECT current_database() AS name" },
                        { "Visible": true, "DisplayName": "Empty first", "CommandType": 1, "ExecuteCommand": "SELECT 1 AS none WHERE false; SELECT 2 AS two" } ] } ] },
                  { "ConfigurationId": "00000000-0000-0000-0000-000000000142", "Name": "Wrong password", "ConnectionString": "{{wrong}}" } ],
                "Connections": [ { "ConfigurationId": "00000000-0000-0000-0000-000000000143", "Name": "SQL Server", "ConnectionString": "{{sqlServer}}" } ],
                "AzureSqlDatabases": [ { "ConfigurationId": "00000000-0000-0000-0000-000000000144", "Name": "Azure SQL", "ConnectionString": "{{sqlServer}}" } ] } } }
            """);

        // The content root points at Root, so the settings written above are the ones the agent
        // loads, and the agent binds to the loopback address on the port handed to the lambda.
        var port = TestPorts.Start(typeof(CategoryTypeService), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.Database"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    /// <summary>
    /// Polls GET source until the resource has the wanted status code, and returns it.
    /// </summary>
    public async Task<JsonElement> ResourceAsync(string name, ResourceStatusCodeDto statusCode)
    {
        // This stays default (Undefined) if the resource never appears, and the caller's
        // GetProperty then throws.
        JsonElement resource = default;
        // 120 tries, half a second apart, give the agent about a minute to report the status.
        for (var i = 0; i < 120; i++)
        {
            try
            {
                using var source = JsonDocument.Parse(await Http.GetStringAsync("source"));
                // Clone detaches the element from the document, which is disposed at the end of
                // each iteration.
                resource = source.RootElement.GetProperty("Resources").EnumerateArray().Where(r => r.GetProperty("Name").GetString() == name).Select(r => r.Clone()).FirstOrDefault();
                // A match with another status is kept while polling goes on, so on timeout the
                // last state seen is returned and the caller's assertion shows it.
                if (resource.ValueKind != JsonValueKind.Undefined && resource.GetProperty("StatusCode").GetInt32() == (int)statusCode)
                    return resource;
            }
            catch (Exception e) when (e is HttpRequestException or JsonException) { }

            await Task.Delay(500);
        }

        return resource;
    }

    /// <summary>
    /// The response is returned unchecked, so tests can assert on error statuses and messages.
    /// </summary>
    public Task<HttpResponseMessage> ActionAsync(string action, string resource, string category, string application, string data)
        => Http.PostAsJsonAsync(action, new { ResourceName = resource, CategoryName = category, ApplicationName = application, Data = data });
}

/// <summary>
/// IClassFixture gives every test in this class the same host, so they share one database, one
/// agent and one settings file.
/// </summary>
public class DatabaseAgentTests(DatabaseAgentHost host) : IClassFixture<DatabaseAgentHost>
{
    [Fact]
    public async Task PostgreSqlDatabaseIsListedWithTheStatesTheServerReports()
    {
        Assert.Equal((int)ResourceStatusCodeDto.OK, (await host.ResourceAsync("Orders", ResourceStatusCodeDto.OK)).GetProperty("StatusCode").GetInt32());
        var sessions = await host.ResourceAsync("Sessions", ResourceStatusCodeDto.OK);
        // LogText holds the count, and only its being a non-negative integer is checked.
        Assert.True(int.Parse(sessions.GetProperty("LogText").GetString()!) >= 0);
        // RAISE (SQLSTATE P0001) is a warning whose text is the server's hint.
        var backlog = await host.ResourceAsync("Backlog", ResourceStatusCodeDto.WARNING);
        Assert.Equal("Backlog above 100 orders", backlog.GetProperty("LogText").GetString());
    }

    [Fact]
    public async Task WrongPasswordShowsTheConnectionErrorState()
    {
        // A failed login shows as Degraded, and the log text carries PostgreSQL's SQLSTATE 28P01
        // for an invalid password.
        var resource = await host.ResourceAsync("Wrong password", ResourceStatusCodeDto.Degraded);
        Assert.Equal((int)ResourceStatusCodeDto.Degraded, resource.GetProperty("StatusCode").GetInt32());
        Assert.Contains("28P01", resource.GetProperty("LogText").GetString());
    }

    [Fact]
    public async Task SqlServerAndAzureSqlAreFollowedToTheirSqlClientCall()
    {
        // The same network failure maps to Unavailable for SQL Server but to FAIL for Azure SQL.
        Assert.Contains("network-related", (await host.ResourceAsync("SQL Server", ResourceStatusCodeDto.Unavailable)).GetProperty("LogText").GetString());
        Assert.Contains("network-related", (await host.ResourceAsync("Azure SQL", ResourceStatusCodeDto.FAIL)).GetProperty("LogText").GetString());

        // A numeric process id passes validation and reaches the connection, which fails with 500.
        var terminate = await host.ActionAsync("terminate", "SQL Server blocked processes", CategoryTypeService.SqlServerBlocking.Name, "SQL Server", "55");
        Assert.Equal(HttpStatusCode.InternalServerError, terminate.StatusCode);
        Assert.Contains("Cannot connect to or terminate on 'SQL Server'", await terminate.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ActionsWithAHarmlessMistakeAreRefusedWithTheCodesMessage()
    {
        // abc is not a number, so the request gets 400 instead of the 500 that a valid id gets.
        var terminate = await host.ActionAsync("terminate", "SQL Server blocked processes", CategoryTypeService.SqlServerBlocking.Name, "SQL Server", "abc");
        Assert.Equal(HttpStatusCode.BadRequest, terminate.StatusCode);
        Assert.Contains("The provided Server Process ID (SPID) is not valid", await terminate.Content.ReadAsStringAsync());

        // Shrink is asked for on the jobs category, while only the size-check category supports
        // it.
        var shrink = await host.ActionAsync("shrink", "msdb", CategoryTypeService.SqlServerJobs.Name, "SQL Server", "-");
        Assert.Contains("Shrink operation is only supported for SQL Size Checks category", await shrink.Content.ReadAsStringAsync());

        // The warning span is written in words instead of time-span form, and the reply quotes it
        // back.
        var save = await host.ActionAsync("savedata", "msdb", CategoryTypeService.SqlServerBackups.Name, "SQL Server", """{"warningTimeSpan":"90 minutes","errorTimeSpan":"2.00:00:00"}""");
        Assert.Contains("Invalid backup Warning Time Span: 90 minutes", await save.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ActionScriptRunsOnThePostgreSqlServer()
    {
        // Waiting until Sessions is OK shows the agent has loaded its configuration before the
        // action is posted.
        await host.ResourceAsync("Sessions", ResourceStatusCodeDto.OK);
        var result = await host.ActionAsync("executeactionscript", "Sessions", CategoryTypeService.PostgreSqlStatements.Name, "Orders", "Database");
        // The raw result is the column name followed by one line per row, so the name returned
        // shows that the script ran on the created database.
        Assert.Contains($"name\n{host.Database}\n", JsonNode.Parse(await result.Content.ReadAsStringAsync())!["Collection"]!["Items"]![0]!["Data"]!["raw"]!.GetValue<string>());
    }

    [Fact]
    public async Task ActionScriptKeepsTheResultSetsAfterAnEmptyOne()
    {
        await host.ResourceAsync("Sessions", ResourceStatusCodeDto.OK);
        var result = await host.ActionAsync("executeactionscript", "Sessions", CategoryTypeService.PostgreSqlStatements.Name, "Orders", "Empty first");
        // The empty first result set still prints its header line, and the separator and the
        // second set follow it.
        Assert.Contains("none\n\n --O--O--O--  NEW TABLE --O--O--O--  \n\ntwo\n2\n", JsonNode.Parse(await result.Content.ReadAsStringAsync())!["Collection"]!["Items"]![0]!["Data"]!["raw"]!.GetValue<string>());
    }

    [Fact]
    public async Task SizeCheckAddsThePagesOfAllDataFilesBeforeTheThreshold()
    {
        // Settings are built in memory, with one connection named Sizes and a 9 MB warning
        // threshold; no host is involved.
        var options = new ServiceCollection().Configure<AgentSettingsModel>(s => s.Monitoring = new() { Connections = [new() { Name = "Sizes", SizeCheck = new() { WarningSizeMB = 9 } }] })
            .BuildServiceProvider().GetRequiredService<IOptionsMonitor<AgentSettingsModel>>();
        var processor = new SqlServerSizeCheckProcessor(options, NullLogger<SqlServerSizeCheckProcessor>.Instance);
        // 1,000 + 300 pages are 10 MB, above the 9 MB warning.
        await processor.ProcessAsync(new MonitorUnionType { SqlServerFullStateData = new() { ApplicationName = "Sizes", SqlServerSizeCheck = new() { Databases = [new() { Name = "Sales", Files = [new() { SizeInPages = 1000 }, new() { SizeInPages = 300 }] }] } } }, default);
        // The resource takes the database's name, Sales, not the connection's name.
        Assert.Equal(ResourceStatusCodeDto.Warning, processor.Resources.Single(r => r.Name == "Sales").StatusCode);
    }

    [Fact]
    public void AnOverdueNextRunIsShownAsTimeAgo()
    {
        // Read as yyyyMMdd and HHmmss, next_run_date and next_run_time give 08:00 on the same day,
        // two hours before the 10:00 passed in as now, so the next run is already past.
        var schedule = new JobDetailsScheduleViewModel(new JobScheduleDb { enabled = 1, freq_type = 4, freq_interval = 1, active_start_date = 20240101, active_end_date = 99991231, active_end_time = 235959, next_run_date = 20240101, next_run_time = 80000 }, new DateTime(2024, 1, 1, 10, 0, 0), "en-US");
        Assert.EndsWith("ago", schedule.NextRunDateTime);
    }

    [Fact]
    public async Task RemoteConfigurationIsChangedAndSavedWithProtectedValues()
    {
        // The first item carries the settings as a JSON string, together with their schema.
        var data = JsonNode.Parse(await host.Http.GetStringAsync("configuration"))!["Collection"]!["Items"]![0]!["Data"]!;
        Assert.Contains("Settings.Monitoring.PostgreSqlDatabases", data["Schema"]!.GetValue<string>());

        var settings = JsonNode.Parse(data["Settings"]!.GetValue<string>())!;
        var sqlServer = settings["Settings"]!["Monitoring"]!["Connections"]![0]!;
        sqlServer["Description"] = "changed remotely";
        // A plain password is sent so the test can check that it never reaches the file as
        // written.
        sqlServer["ConnectionString"] = "Data Source=127.0.0.1,1;User ID=sa;Password=plain-secret";
        // The settings are sent as a JSON string value, the same form in which the GET returned
        // them.
        var saved = await host.Http.PutAsJsonAsync("saveconfiguration", settings.ToJsonString());
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);

        var file = JsonNode.Parse(await File.ReadAllTextAsync(Path.Combine(host.Root, "appsettings.json")))!["Settings"]!["Monitoring"]!["Connections"]![0]!;
        Assert.Equal("changed remotely", file["Description"]!.GetValue<string>());
        Assert.StartsWith("PROTECTED_", file["ConnectionString"]!.GetValue<string>());
        // The whole file is searched, so the password appears nowhere else either.
        Assert.DoesNotContain("plain-secret", await File.ReadAllTextAsync(Path.Combine(host.Root, "appsettings.json")));
    }

    [Fact]
    public async Task SaveIsRefusedWhenTheConfigurationIsInvalid()
    {
        // A JSON string whose content is not valid JSON is refused with 400.
        var saved = await host.Http.PutAsJsonAsync("saveconfiguration", "{ not json");
        Assert.Equal(HttpStatusCode.BadRequest, saved.StatusCode);
    }
}
