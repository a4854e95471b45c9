/*
 * Builds a throwaway content root holding a generated appsettings.json and seeded log folders,
 * then launches the log file parser agent against it on a loopback port. The log lines carry
 * timestamps relative to now, so each resource lands in a known state against its 5 s warning and
 * 30 s error thresholds. The agent rescans on its own 1 s interval, so tests read results through
 * ResourceAsync, which polls GET source rather than reading once. ShippedLfpHost uses the same
 * Start method but copies the shipped settings file and points its folder paths into its own root.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Gallerel.Agent.LogFileParser.Models;

namespace Gallerel.Tests.LogFileParser;

/// <summary>
/// Starts the agent's own Program on 127.0.0.1 with a settings file and log folders in a temporary content root.
/// </summary>
public sealed class LfpHost
{
    /// <summary>
    /// CreateTempSubdirectory makes a new, uniquely named folder for each host, so two fixtures
    /// never share settings or log files.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("lfp").FullName;

    public HttpClient Http { get; }

    public LfpHost()
    {
        // Each resource watches its own folder, so the tests do not disturb one another.
        // "Orphan" comes first in both lists and names application 2, which is not configured.
        string[] events = ["Orphan", "Orders", "Pickup", "Failing", "Tunable"];
        // Index i becomes the last digit of ConfigurationId; events use the ...1i ids and contents
        // use ...2i, so with five names each (i from 0 to 4) all ten ids differ.
        string[] contents = ["Orphan", "Present", "Absent", "Dated", "Clearable"];
        // In a $$ raw string, {{...}} interpolates and single braces stay literal JSON. The
        // "\\.log$" text is JSON for the regex \.log$. Only Orphan gets ApplicationId 2.
        var eventSettings = events.Select((name, i) => $$"""
            { "ConfigurationId": "00000000-0000-0000-0000-00000000001{{i}}", "ApplicationId": {{(name == "Orphan" ? 2 : 1)}}, "Name": "{{name}}", "Folder": "{{Folder(name)}}", "Filter": "\\.log$",
              "WarningTimeSpan": "00:00:05", "ErrorTimeSpan": "00:00:30",
              "StartMatch": { "LineContains": "START", "MatchDate": "^\\S+", "MatchValue": "order=(\\w+)", "MatchValueGroups": "1" },
              "EndMatch": { "LineContains": "END", "MatchDate": "^\\S+", "MatchValue": "order=(\\w+)", "MatchValueGroups": "1", "ErrorIfOnLine": "FAILED" } }
            """);
        // Only Dated gets a ClearDateTime, set one hour back; its only ERROR line is two hours old
        // (see Write("Dated")), so that error falls before the clear time.
        var contentSettings = contents.Select((name, i) => $$"""
            { "ConfigurationId": "00000000-0000-0000-0000-00000000002{{i}}", "ApplicationId": {{(name == "Orphan" ? 2 : 1)}}, "Name": "{{name}}", "Folder": "{{Folder(name)}}", "Filter": "\\.log$",
              "IsDateMatch": true, {{(name == "Dated" ? $"\"ClearDateTime\": \"{At(-3600)}\"," : "")}}
              "Match": { "LineContains": "ERROR", "MatchDate": "^\\S+" } }
            """);
        // Monitoring runs every second so new lines show up quickly, and only application 1,
        // "Local", is declared, which leaves Orphan's application 2 unknown.
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), $$"""
            { "Environment": "Test", "Version": "9.0.0",
              "SecretManagement": { "AutoGenerateCertificate": true, "DefaultCertificateStoreId": "FileCertificateStore" },
              "AiDiagnostics": { "Enabled": false },
              "Settings": {
                "Monitoring": { "IntervalInSeconds": 1, "Applications": [ { "ApplicationId": 1, "Name": "Local" } ],
                  "LogFileEvents": [ {{string.Join(",", eventSettings)}} ], "LogFiles": [ {{string.Join(",", contentSettings)}} ] },
                "Logging": { "IntervalInSeconds": 60 } } }
            """);

        // The INFO line carries order=A1 but neither START nor END, so it must not end or restart
        // the A1 pair.
        Write("Orders", "a.log", $"{At(-100)} START order=A1", $"{At(-99)} INFO order=A1 is not a start or end line", $"{At(-98)} END order=A1", $"{At(-90)} START order=B2", $"{At(-70)} END order=B2");
        // A 1 s pair stays under the warning threshold, so Pickup starts out Ok until a test
        // appends to it.
        Write("Pickup", "a.log", $"{At(-100)} START order=A1", $"{At(-99)} END order=A1");
        // FAILED on the END line is the ErrorIfOnLine value of EndMatch.
        Write("Failing", "a.log", $"{At(-100)} START order=A1", $"{At(-99)} END order=A1 FAILED");
        Write("Tunable", "a.log", $"{At(-100)} START order=A1", $"{At(-99)} END order=A1");
        // The ERROR is the second line of a.log, and b.log holds no error; it only gives the
        // listing and zip tests a second file.
        Write("Present", "a.log", $"{At(-100)} INFO started", $"{At(-90)} ERROR disk full");
        Write("Present", "b.log", $"{At(-80)} INFO second file");
        Write("Absent", "a.log", $"{At(-100)} INFO started");
        // Written 7200 s ago, before Dated's ClearDateTime of 3600 s ago.
        Write("Dated", "a.log", $"{At(-7200)} ERROR before the clear time");
        Write("Clearable", "a.log", $"{At(-100)} ERROR disk full");

        // The agent starts only after every file exists, so its first scan already sees them.
        Http = Start(Root);
    }

    public static HttpClient Start(string root)
    {
        // The lambda gets the chosen port and builds the agent's command line: --contentRoot makes
        // it read the appsettings.json written into Root.
        var port = TestPorts.Start(typeof(SourceInformation), p => ["--contentRoot", root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.LogFileParser"]);
        return new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    /// <summary>
    /// CreateDirectory returns the existing folder when it is already there, so the settings and
    /// Write always agree on the path.
    /// </summary>
    public string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;

    /// <summary>
    /// A negative argument gives a past time, e.g. At(-100) is 100 s ago, formatted to the second
    /// in UTC; MatchDate ^\S+ takes exactly this first token.
    /// </summary>
    public static string At(int seconds) => DateTime.UtcNow.AddSeconds(seconds).ToString("yyyy-MM-ddTHH:mm:ssZ");

    /// <summary>
    /// Appending lets a test extend a file that is already being watched, as the Pickup test does.
    /// </summary>
    public void Write(string name, string file, params string[] lines) => File.AppendAllLines(Path.Combine(Folder(name), file), lines);

    /// <summary>
    /// Polls GET source until the resource has the wanted status code, and returns it.
    /// </summary>
    public async Task<JsonElement> ResourceAsync(string name, int statusCode)
    {
        // A default JsonElement has ValueKind Undefined, which marks "not listed yet".
        JsonElement resource = default;
        // 60 tries with 500 ms between them give about 30 s before giving up.
        for (var i = 0; i < 60; i++)
        {
            try
            {
                using var source = JsonDocument.Parse(await Http.GetStringAsync("source"));
                // Clone is needed because the document is disposed at the end of each iteration.
                // FirstOrDefault yields an Undefined element when the name is absent.
                resource = source.RootElement.GetProperty("Resources").EnumerateArray().Where(r => r.GetProperty("Name").GetString() == name).Select(r => r.Clone()).FirstOrDefault();
                if (resource.ValueKind != JsonValueKind.Undefined && resource.GetProperty("StatusCode").GetInt32() == statusCode)
                    return resource;
            }
            catch (Exception e) when (e is HttpRequestException or JsonException) { }

            await Task.Delay(500);
        }

        // On timeout the last element seen is returned, so the caller's assert shows the real
        // state.
        return resource;
    }
}

/// <summary>
/// Starts the agent with the appsettings.json it ships with, its log folders moved into a temporary content root.
/// </summary>
public sealed class ShippedLfpHost
{
    public string Root { get; } = Directory.CreateTempSubdirectory("lfp-shipped").FullName;

    /// <summary>
    /// The line is 90 s old; the shipped-settings test compares its date token.
    /// </summary>
    public string ErrorLine { get; } = $"{LfpHost.At(-90)} ERROR disk full";

    public HttpClient Http { get; }

    public ShippedLfpHost()
    {
        var repo = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(repo.FullName, "Gallerel.sln"))) repo = repo.Parent!;
        var shipped = File.ReadAllText(Path.Combine(repo.FullName, "032_GallerelAgentLogFileParser", "appsettings.json"));
        // Every occurrence of the shipped folder prefix is replaced, so the events and content
        // folders created below are the ones the agent watches.
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), shipped.Replace("/tmp/gallerel-lfp", Root));
        Directory.CreateDirectory(Path.Combine(Root, "events"));
        File.WriteAllLines(Path.Combine(Directory.CreateDirectory(Path.Combine(Root, "content")).FullName, "a.log"), [$"{LfpHost.At(-100)} INFO started", ErrorLine]);
        Http = LfpHost.Start(Root);
    }
}
