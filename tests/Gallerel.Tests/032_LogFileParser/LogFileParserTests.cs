/*
 * Runs against one shared LfpHost: most tests poll GET source for a resource's StatusCode and
 * LogText, or call the agent's actions for listing, downloading, deleting, clearing errors and
 * saving configuration. Two tests call LfpServiceHelper directly, and one calls the channel
 * extension on its own. Because every test shares the running agent, each test reads or writes
 * only its own resource folder. In the asserts, status 0 goes with no finding, 1 with a warning
 * threshold and 2 with an error. ShippedSettingsTests uses ShippedLfpHost to check that the
 * shipped settings file survives a save.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Agent.LogFileParser.DataPipelines;
using Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Helpers;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;

namespace Gallerel.Tests.LogFileParser;

/// <summary>
/// xUnit builds one LfpHost for the whole class and passes it to each test instance.
/// </summary>
public class LogFileParserTests(LfpHost host) : IClassFixture<LfpHost>
{
    /// <summary>
    /// Category and application names are URL-encoded, with %20 for each space.
    /// </summary>
    private const string Events = "categoryName=Log%20File%20Events&applicationName=Local";
    private const string Content = "categoryName=Content%20File&applicationName=Local";

    [Fact]
    public async Task Correlated_lines_give_the_state_of_the_slowest_pair_and_other_lines_do_not_count()
    {
        // A1 took 2 s, B2 took 20 s: over the 5 s warning, under the 30 s error threshold.
        var orders = await host.ResourceAsync("Orders", 1);

        // ResourceAsync returns the last state even after a timeout, so this assert is what
        // actually checks the status.
        Assert.Equal(1, orders.GetProperty("StatusCode").GetInt32());
        // Only B2 goes past the warning threshold, so only its value is named.
        Assert.Contains("'B2', took longer time than the allowed warning threshold", orders.GetProperty("LogText").GetString());
    }

    [Fact]
    public async Task A_newer_line_after_the_last_read_is_picked_up()
    {
        // Waiting for Ok first makes sure the agent has read the file before the new line is
        // appended.
        Assert.Equal(0, (await host.ResourceAsync("Pickup", 0)).GetProperty("StatusCode").GetInt32());

        // A start 60 s old with no end is already past the 30 s error threshold.
        host.Write("Pickup", "a.log", $"{LfpHost.At(-60)} START order=Z9");

        var pickup = await host.ResourceAsync("Pickup", 2);
        Assert.Equal(2, pickup.GetProperty("StatusCode").GetInt32());
        Assert.Contains("Start Match Value 'Z9'", pickup.GetProperty("LogText").GetString());
    }

    [Fact]
    public async Task A_resource_whose_application_is_missing_is_skipped_and_the_later_ones_are_collected()
    {
        // Orphan comes first in both lists, so seeing later resources from both lists proves the
        // collection went on past it.
        Assert.Equal(1, (await host.ResourceAsync("Orders", 1)).GetProperty("StatusCode").GetInt32());
        Assert.Equal(0, (await host.ResourceAsync("Absent", 0)).GetProperty("StatusCode").GetInt32());

        using var source = JsonDocument.Parse(await host.Http.GetStringAsync("source"));
        Assert.DoesNotContain(source.RootElement.GetProperty("Resources").EnumerateArray(), r => r.GetProperty("Name").GetString() == "Orphan");
    }

    [Fact]
    public void The_error_report_of_interleaved_events_keeps_each_row_and_takes_a_start_without_value()
    {
        host.Write("Report", "a.log", $"{LfpHost.At(-100)} START order=A1", $"{LfpHost.At(-100)} START order=B2", $"{LfpHost.At(-90)} START order=A1", $"{LfpHost.At(-80)} END order=B2", $"{LfpHost.At(-70)} START");
        var lfe = new LogFileEvent
        {
            Name = "Report", Folder = host.Folder("Report"), Filter = "\\.log$", WarningTimeSpan = "00:00:05", ErrorTimeSpan = "00:00:30",
            StartMatch = new RegexMatch { LineContains = "START", MatchDate = "^\\S+", MatchValue = "order=(\\w+)", MatchValueGroups = "1" },
            EndMatch = new RegexMatch { LineContains = "END", MatchDate = "^\\S+", MatchValue = "order=(\\w+)", MatchValueGroups = "1" }
        };

        var report = new LfpServiceHelper(NullLogger<LfpServiceHelper>.Instance).GetDetails_LogFileEvent(lfe, "Local", "Log File Events", 10, 1);

        // The second A1 start reports the first one, and the late B2 end gets a row of its own.
        Assert.Contains(report.Events, e => e.ErrorText == "Start match value: 'A1' on line: 1 in file: 'a.log' has no ending match");
        // B2's end arrives 20 s after its start, past the 5 s warning and under 30 s, and it must
        // give exactly one row.
        Assert.Contains("Warning threshold", Assert.Single(report.Events, e => e.Value == "B2").ErrorDescription);
    }

    [Fact]
    public async Task An_end_line_with_the_error_value_gives_error()
    {
        var failing = await host.ResourceAsync("Failing", 2);

        // FAILED is the ErrorIfOnLine value configured for the Failing resource.
        Assert.Contains("contains the value 'FAILED'", failing.GetProperty("LogText").GetString());
    }

    [Fact]
    public async Task Content_present_absent_and_dated_before_the_clear_time_give_their_states()
    {
        // Line numbers count from 1, and the ERROR is the second line of a.log.
        Assert.Equal("Error found in line #2 in the Log file 'a.log'", (await host.ResourceAsync("Present", 2)).GetProperty("LogText").GetString());
        Assert.Equal(0, (await host.ResourceAsync("Absent", 0)).GetProperty("StatusCode").GetInt32());
        // Dated's only error is older than its ClearDateTime, so it counts as no error.
        Assert.Equal(0, (await host.ResourceAsync("Dated", 0)).GetProperty("StatusCode").GetInt32());
    }

    [Fact]
    public async Task Show_log_files_lists_the_files_of_the_resource()
    {
        using var result = JsonDocument.Parse(await host.Http.GetStringAsync($"showlogfiles?resourceName=Present&{Content}&page=1"));

        var files = result.RootElement.GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data").GetProperty("Files");
        // Order() is applied because the listing order is not part of the check.
        Assert.Equal(["a.log", "b.log"], files.EnumerateArray().Select(f => f.GetProperty("Name").GetString()).Order());
    }

    [Fact]
    public async Task Download_gives_the_file_gzipped_and_download_all_gives_a_zip_of_every_file()
    {
        var file = Path.Combine(host.Folder("Present"), "a.log");
        // The identifier is the file's full path, escaped so that separators and colons survive
        // the query string.
        var one = await DataAsync($"DownloadLogFile?resourceName=Present&{Content}&identifier={Uri.EscapeDataString(file)}");
        // Content arrives as base64 of gzip data.
        using var gzip = new GZipStream(new MemoryStream(one.GetProperty("Content").GetBytesFromBase64()), CompressionMode.Decompress);
        Assert.Equal(File.ReadAllText(file), new StreamReader(gzip).ReadToEnd());

        var all = await DataAsync($"DownloadAllLogFiles?resourceName=Present&{Content}&identifier=all");
        // Download all wraps a zip archive in gzip, so it is unpacked twice.
        using var zipped = new GZipStream(new MemoryStream(all.GetProperty("Content").GetBytesFromBase64()), CompressionMode.Decompress);
        using var zip = new ZipArchive(zipped);
        Assert.Equal(["a.log", "b.log"], zip.Entries.Select(e => e.Name).Order());
    }

    [Fact]
    public async Task Files_outside_the_configured_folder_are_refused()
    {
        // A real file in a sibling folder that is not Present's folder.
        var outside = Path.Combine(host.Folder("Absent"), "a.log");

        var download = await host.Http.GetAsync($"DownloadLogFile?resourceName=Present&{Content}&identifier={Uri.EscapeDataString(outside)}");
        // The path begins with Present's folder, but the .. segment climbs into Absent's folder.
        var delete = await host.Http.PostAsJsonAsync("DeleteAction", new { ResourceName = "Present", CategoryName = "Content File", ApplicationName = "Local", Data = Path.Combine(host.Folder("Present"), "..", "Absent", "a.log") });

        Assert.Equal(HttpStatusCode.InternalServerError, download.StatusCode);
        Assert.Contains("WRONG PATH!", await download.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, delete.StatusCode);
        // The file still exists, so the refused delete removed nothing.
        Assert.True(File.Exists(outside));
    }

    [Fact]
    public async Task Clear_errors_ignores_the_earlier_lines_and_is_saved()
    {
        // Waits until the error is reported, so the clear has something to clear.
        await host.ResourceAsync("Clearable", 2);

        var response = await host.Http.PostAsJsonAsync("clearerrors", new { ResourceName = "Clearable", CategoryName = "Content File", ApplicationName = "Local", Data = "" });

        response.EnsureSuccessStatusCode();
        Assert.Equal(0, (await host.ResourceAsync("Clearable", 0)).GetProperty("StatusCode").GetInt32());
        // The clear is written into the settings file, not kept only in memory.
        Assert.Contains("\"ClearDateTime\"", File.ReadAllText(Path.Combine(host.Root, "appsettings.json")));

        // The action reads the date from the third character on; a date with an offset is saved as the same instant in UTC.
        (await host.Http.PostAsJsonAsync("clearerrors", new { ResourceName = "Clearable", CategoryName = "Content File", ApplicationName = "Local", Data = "  2026-01-02T05:04:05+02:00" })).EnsureSuccessStatusCode();
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")));
        var clearable = settings.RootElement.GetProperty("Settings").GetProperty("Monitoring").GetProperty("LogFiles").EnumerateArray().Single(e => e.GetProperty("Name").GetString() == "Clearable");
        // Saved in the round-trip "o" format, with seven fractional digits and Z; 05:04:05+02:00
        // becomes 03:04:05Z.
        Assert.Equal("2026-01-02T03:04:05.0000000Z", clearable.GetProperty("ClearDateTime").GetString());
    }

    [Fact]
    public async Task Save_file_configuration_writes_the_thresholds_and_refuses_an_invalid_one()
    {
        // "soon" is not a time span, so the save fails with a server error.
        var bad = await host.Http.PostAsJsonAsync("SaveFileConfig", new { ResourceName = "Tunable", CategoryName = "Log File Events", ApplicationName = "Local", Data = """{"WarningTimeSpan":"soon","ErrorTimeSpan":"00:09:00"}""" });
        Assert.Equal(HttpStatusCode.InternalServerError, bad.StatusCode);

        // "0.00:07" reads as days.hours:minutes, i.e. 0 days, 0 hours and 7 minutes, which the
        // save writes back as "00:07:00".
        var response = await host.Http.PostAsJsonAsync("SaveFileConfig", new { ResourceName = "Tunable", CategoryName = "Log File Events", ApplicationName = "Local", Data = """{"Description":"Tuned","WarningTimeSpan":"00:02:00","ErrorTimeSpan":"0.00:07"}""" });

        response.EnsureSuccessStatusCode();
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")));
        var tunable = settings.RootElement.GetProperty("Settings").GetProperty("Monitoring").GetProperty("LogFileEvents").EnumerateArray().Single(e => e.GetProperty("Name").GetString() == "Tunable");
        Assert.Equal("Tuned", tunable.GetProperty("Description").GetString());
        Assert.Equal("00:07:00", tunable.GetProperty("ErrorTimeSpan").GetString());
    }

    [Fact]
    public async Task A_repeated_error_scan_keeps_the_time_of_the_first_failure()
    {
        var first = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        var result = new AIDiagnosticsResult { StatusCode = ResourceStatusCodeDto.Error, Timestamp = first, Analysis = "Disk full" };

        // The result is already Error before the call, and the new scan reports Error again.
        await Channel.CreateUnbounded<MonitorUnionType>().Writer.WriteDataToTheChannelAsync(result, 60, "Disk still full", ResourceStatusCodeDto.Error, DateTime.UtcNow);

        // The timestamp stays at the first failure while the analysis text is replaced by the new
        // one.
        Assert.Equal(first, result.Timestamp);
        Assert.Equal("Disk still full", result.Analysis);
    }

    private async Task<JsonElement> DataAsync(string url)
    {
        using var result = JsonDocument.Parse(await host.Http.GetStringAsync(url));
        // Cloned so the element outlives the disposed document.
        return result.RootElement.GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data").Clone();
    }
}

public class ShippedSettingsTests(ShippedLfpHost host) : IClassFixture<ShippedLfpHost>
{
    [Fact]
    public async Task Shipped_settings_save_back_unchanged_and_the_error_report_dates_its_rows()
    {
        HttpResponseMessage read;
        // Up to 60 tries, 500 ms apart. TryGet turns a refused connection into 503, so the loop
        // keeps waiting while the agent starts.
        for (var i = 0; !(read = await TryGet("configuration")).IsSuccessStatusCode && i < 60; i++) await Task.Delay(500);
        var data = (await read.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data");
        // Settings is JSON text nested as a string inside the response.
        var settings = data.GetProperty("Settings").GetString()!;
        // The generated certificate's validity is asked for while automatic management is on.
        Assert.Contains("certificatevaliditydays\",\"attr\":{\"NgShow\":\"$data.SecretManagement.AutoGenerateCertificate\"", data.GetProperty("Schema").GetString());

        // Sends the served settings back unchanged; a failure status shows the body in the assert
        // message.
        var save = await host.Http.PutAsJsonAsync("saveconfiguration", settings);

        Assert.True(save.IsSuccessStatusCode, await save.Content.ReadAsStringAsync());
        // The error report action gives its rows from this helper (its template is read from disk in a Debug build).
        var logFile = JsonDocument.Parse(settings).RootElement.GetProperty("Settings").GetProperty("Monitoring").GetProperty("LogFiles")[0].Deserialize<LogFile>()!;
        var report = new LfpServiceHelper(NullLogger<LfpServiceHelper>.Instance).GetDetails_ContentLogFile(logFile, "Content File", 10, 1, "Local");
        // Expected: the first space-separated token of ErrorLine with its T replaced by a space.
        Assert.Equal(host.ErrorLine.Split(' ')[0].Replace('T', ' '), Assert.Single(report.Events).Time);
    }

    private async Task<HttpResponseMessage> TryGet(string url)
    {
        // A refused connection becomes 503 instead of an exception, so the polling loop can keep
        // going.
        try { return await host.Http.GetAsync(url); }
        catch (HttpRequestException) { return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable); }
    }
}
