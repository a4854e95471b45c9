/*
 * Tests the logging service through LoggingServiceHost's HTTP API and by calling its background
 * services and helpers directly. Every database call meets the counting port, so these tests check
 * that a call reached the configured address and failed there with SqlException or a 500, rather
 * than checking any data. Private background-service methods are reached by reflection. Smaller
 * tests cover search-field extraction, EDIFACT header parsing, MIME body decoding and the
 * protection of the saved settings file.
 */
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Dac.Model;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.EDI;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Service.LoggingServiceCore.BackgroundServices;
using Gallerel.Service.LoggingServiceCore.DeployDatabase;
using Gallerel.Service.LoggingServiceCore.Models;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Tests.LoggingService;

/// <summary>
/// One host is shared by every test in the class, so the maintenance mode, the dacpac in Root and
/// the settings file are shared state between them.
/// </summary>
public class LoggingServiceTests(LoggingServiceHost host) : IClassFixture<LoggingServiceHost>
{
    private static async Task<JsonElement> Json(HttpResponseMessage response) => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    /// <summary>
    /// Posts an expression test with Context Country=SE and returns the values of the first item
    /// sorted. The assert message carries the response body when the status is not OK.
    /// </summary>
    private async Task<string[]> Extract(int typeId, string expression, string body)
    {
        var response = await host.Http.PostAsJsonAsync("SearchFieldExpressionTest", new { SearchFieldExpressionTypeId = typeId, Expression = expression, Body = Encoding.UTF8.GetBytes(body), Context = new Dictionary<string, string> { ["Country"] = "SE" } });
        Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
        var data = (await Json(response)).GetProperty("collection").GetProperty("items")[0].GetProperty("data");
        // Sorting makes the comparison independent of the order in which a plugin reports its
        // matches.
        return data.GetProperty("values").EnumerateArray().Select(v => v.GetString()!).Order().ToArray();
    }

    /// <summary>
    /// Builds a one-table dacpac named Gallerel.LogDatabase at version 6.1.0. DacPacVersion is
    /// expected to report this version once the file sits in the configured DacpacPath.
    /// </summary>
    private static string BuildDacpac(string folder)
    {
        var path = Path.Combine(folder, "Gallerel.LogDatabase.dacpac");
        using var model = new TSqlModel(SqlServerVersion.Sql160, new TSqlModelOptions());
        model.AddObjects("CREATE TABLE [dbo].[Events] ([EventId] UNIQUEIDENTIFIER NOT NULL PRIMARY KEY)");
        DacPackageExtensions.BuildPackage(path, model, new PackageMetadata { Name = "Gallerel.LogDatabase", Version = "6.1.0" });
        return path;
    }

    [Fact]
    public async Task Start_waits_for_the_config_database_at_the_configured_address()
    {
        // A SqlPort of its own keeps this test's count apart from the shared host's.
        var sql = new SqlPort();
        string[] args = ["--contentRoot", sql.ContentRoot(), "--urls", "http://127.0.0.1:0", "--applicationName", "Gallerel.Service.LoggingServiceCore"];
        // Runs the service's real entry point with these arguments, through TestPorts.Run.
        TestPorts.Run(() => typeof(LoggingServiceGlobalState).Assembly.EntryPoint!.Invoke(null, [args]));

        // Polls up to 100 times at 200 ms, about 20 seconds, until at least two connections are
        // seen.
        for (var i = 0; i < 100 && sql.Connections < 2; i++) await Task.Delay(200);

        // RunApplication asks IsSqlServeraAliveService again and again before the host runs.
        Assert.True(sql.Connections >= 2);
    }

    [Fact]
    public async Task Search_field_plugins_extract_the_values_of_a_given_event()
    {
        // Type id 1 with the expression Country and an empty body yields SE, the value given in
        // the request's Context.
        Assert.Equal(["SE"], await Extract(1, "Country", ""));
        // \d+ matches both Id values, so two values come back; sorting gives 4711 before 4712.
        Assert.Equal(["4711", "4712"], await Extract(2, @"\d+", "<Order><Id>4711</Id><Id>4712</Id></Order>"));
        Assert.Equal(["Alice"], await Extract(3, "$.customer.name", """{ "customer": { "name": "Alice" } }"""));
        Assert.Equal(["4711"], await Extract(4, "/Order/Id", "<Order><Id>4711</Id></Order>"));
    }

    [Fact]
    public async Task Api_actions_answer_and_refuse_without_a_key_or_a_plugin()
    {
        // Writes the dacpac into Root, which the settings name as DacpacPath, before DacPacVersion
        // is asked.
        BuildDacpac(host.Root);
        // A client without the X-ApiKey header, used to check the refusal.
        var noKey = new HttpClient { BaseAddress = host.Http.BaseAddress };

        Assert.Equal(HttpStatusCode.Unauthorized, (await noKey.GetAsync("Actions")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.Http.GetAsync("Actions")).StatusCode);
        // Maintenance mode is switched on, read back and then switched off again, so the shared
        // host is left as it was.
        Assert.Equal(HttpStatusCode.OK, (await host.Http.PutAsync("MaintenanceMode?isMaintenance=true", null)).StatusCode);
        Assert.True((await Json(await host.Http.GetAsync("MaintenanceMode"))).GetProperty("collection").GetProperty("items")[0].GetProperty("data").GetBoolean());
        await host.Http.PutAsync("MaintenanceMode?isMaintenance=false", null);
        Assert.Contains("6.1.0", await host.Http.GetStringAsync("DacPacVersion"));
        Assert.Equal(HttpStatusCode.OK, (await host.Http.PostAsJsonAsync("SearchFieldResolveExpressions", new { SearchFieldExpressionTypeId = 3, Body = Encoding.UTF8.GetBytes("""{ "id": 1 }"""), BodyInputSelection = new { StartLine = 1, StartChar = 3 } })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.Http.PostAsJsonAsync("ReindexEvents", Array.Empty<object>())).StatusCode);

        var noPlugin = await host.Http.PostAsJsonAsync("SearchFieldExpressionTest", new { SearchFieldExpressionTypeId = 99, Expression = "x", Body = new byte[1] });
        Assert.Equal(HttpStatusCode.BadRequest, noPlugin.StatusCode);
        Assert.Contains("The search plugin was not found", await noPlugin.Content.ReadAsStringAsync());

        // These read the config database: SqlClient reaches the configured address and the code's own 500 answers.
        var before = host.Connections;
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Http.GetAsync("Information")).StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Http.PostAsJsonAsync("Reindex", new[] { new { MessageTypeId = 4, Name = "Order" } })).StatusCode);
        Assert.True(host.Connections > before);
    }

    [Fact]
    public async Task Dta_copy_log_database_creation_and_event_processing_reach_their_database_calls()
    {
        // Uses the host's scope factory and settings, so the background services reach the same
        // counting port.
        var scopes = host.Services.GetRequiredService<IServiceScopeFactory>();
        var options = host.Services.GetRequiredService<IOptionsMonitor<LoggingServiceSettingsModel>>();
        var state = new LoggingServiceGlobalState { HasSyncEndPointsWithBizTalkBackgroundServiceRunForTheFirstTime = true };
        var copy = new CopyTrackedEventsAndDataBackgroundService(NullLogger<CopyTrackedEventsAndDataBackgroundService>.Instance, options, scopes, new LazyCache.CachingService(), state, false);
        var logAgent = new LogAgent { LogAgentValueId = 7, Name = "BizTalk", BizTalkLogAgent = new BizTalkLogAgent { MaxNumberOfDataRows = 100, MaxNumberOfEvents = 100 } };

        // The copy of tracked data fails at SQL Server and so does the audit of that failure.
        var before = host.Connections;
        // The worker is private and invoked by reflection, which wraps its exception in
        // TargetInvocationException; the SqlException is the inner one.
        var failed = Assert.Throws<TargetInvocationException>(() => typeof(CopyTrackedEventsAndDataBackgroundService).GetMethod("CopyTrackedEventsAndDataWorker", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(copy, [logAgent]));
        Assert.IsType<Microsoft.Data.SqlClient.SqlException>(failed.InnerException);
        // With pooling off, each of the two database attempts opens a connection, so the count
        // rises by at least two.
        Assert.True(host.Connections >= before + 2);

        var create = new CreateDatabaseBackgroundService(NullLogger<CreateDatabaseBackgroundService>.Instance, options, new LazyCache.CachingService(), scopes, false);
        before = host.Connections;
        // The SqlException surfaces when the returned task is awaited, not wrapped, because the
        // invoked method fails inside its task.
        await Assert.ThrowsAsync<Microsoft.Data.SqlClient.SqlException>(() => (Task)typeof(CreateDatabaseBackgroundService).GetMethod("DoWorkAsync", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(create, [options.CurrentValue, CancellationToken.None])!);
        Assert.True(host.Connections >= before + 2);

        // Event processing reads the active log database from the config database first.
        var processing = new EventProcessingActiveDatabaseBackgroundService(NullLogger<EventProcessingActiveDatabaseBackgroundService>.Instance, options, scopes, host.Services.GetServices<ProcessingPlugin>());
        before = host.Connections;
        // DoWorkAsync is declared on the base class EventProcessingDatabaseBase, so it is looked
        // up there and invoked on the derived instance.
        await Assert.ThrowsAsync<Microsoft.Data.SqlClient.SqlException>(() => (Task)typeof(EventProcessingDatabaseBase).GetMethod("DoWorkAsync", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(processing, [options.CurrentValue, CancellationToken.None])!);
        Assert.True(host.Connections > before);

        // The DacFx deploy the new log database is made with, from a dacpac built here. DacFx retries a failed
        // connection ten times over some five minutes, so only its first try is waited for.
        var sql = new SqlPort();
        var dacpac = BuildDacpac(Directory.CreateTempSubdirectory().FullName);
        // The deploy is left running in the background and is never awaited, so its later retries
        // do not hold up the test.
        _ = Task.Run(() => Deployer.DeployWithSqlPackage(sql.ConnectionString, "Gallerel.Log.Test", dacpac, () => new DacDeployOptions()));
        // Polls up to about 20 seconds, only until the first connection arrives.
        for (var i = 0; i < 100 && sql.Connections == 0; i++) await Task.Delay(200);
        Assert.True(sql.Connections > 0);
    }

    [Fact]
    public async Task Saved_settings_are_protected_and_read_back_decrypted()
    {
        var file = Path.Combine(host.Root, "appsettings.json");
        // Waits up to about 20 seconds for the service to rewrite the settings file with a
        // PROTECTED_ value, then one more second before the checks read it.
        for (var i = 0; i < 100 && !File.ReadAllText(file).Contains("PROTECTED_"); i++) await Task.Delay(200);
        await Task.Delay(1000);

        // The plain password written by ContentRoot must no longer be in the file.
        Assert.DoesNotContain("Password=gallerel", File.ReadAllText(file));
        using var scope = host.Services.CreateScope();
        // A fresh scope gives IOptionsSnapshot the current values: the decrypted string, equal to
        // the one SqlPort wrote.
        Assert.Equal(host.ConnectionString, scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value.GallerelConfigDatabaseConnectionString);
    }

    [Fact]
    public void Edifact_header_is_read_with_the_separators_of_its_UNA()
    {
        // The UNA segment sets the component separator to |, the data element separator to *, the
        // decimal mark to ., the release character to ?, reserves the space, and sets ' as the
        // segment terminator.
        var unh = new EDIParser("UNA|*.? '").ParseEdifactUNHHeader("UNA|*.? 'UNB*UNOC|3*SENDER*RECEIVER'UNH*ME?*1*ORDERS|D|96A|UN|EAN008'BGM*220'");

        // The release character ? makes the * in ME?*1 literal, so the reference number is ME*1.
        Assert.Equal("ME*1", unh["MessageReferenceNumber"]);
        // The message identifier has five components; the sixth, the code list directory version,
        // is absent and reads as an empty string.
        Assert.Equal(["ORDERS", "D", "96A", "UN", "EAN008", ""], new[] { unh["MessageType"], unh["MessageVersionNumber"], unh["MessageReleaseNumber"], unh["ControllingAgencyCoded"], unh["AssociationAssignedCode"], unh["CodeListDirectoryVersionNumber"] });
        // A body with no EDIFACT header gives null instead of a dictionary.
        Assert.Null(new EDIParser("").ParseEdifactUNHHeader("<Order/>"));
    }

    /// <summary>
    /// A minimal MIME mail whose text is base64-encoded UTF-8, with the ö in it to check the
    /// decoding.
    /// </summary>
    private static readonly byte[] MimeMail = Encoding.ASCII.GetBytes("From: shop@example.com\r\nSubject: Order\r\nMIME-Version: 1.0\r\n" +
        "Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Order 42 shipped to Malmö")) + "\r\n");

    [Fact]
    public void Mime_mail_body_is_read_as_the_text_of_the_mail()
    {
        using var reader = Gallerel.Service.LoggingServiceCore.Helpers.MessageBodyEncodingHelper.ToUtf8Reader(MimeMail, MessageEncodingType.MimeMailToText);

        Assert.Equal("Order 42 shipped to Malmö", reader.ReadToEnd());
    }

    [Fact]
    public void Body_that_is_not_a_mime_mail_is_read_as_stored()
    {
        // MimeKit throws FormatException on its worker thread; uncaught there it would end the process.
        using var reader = Gallerel.Service.LoggingServiceCore.Helpers.MessageBodyEncodingHelper.ToUtf8Reader(Encoding.UTF8.GetBytes("Order 42 shipped"), MessageEncodingType.MimeMailToText);

        // Text that is not a MIME mail comes back unchanged instead of failing.
        Assert.Equal("Order 42 shipped", reader.ReadToEnd());
    }
}
