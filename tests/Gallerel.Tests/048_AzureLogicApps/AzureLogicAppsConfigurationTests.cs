/*
 * Drives the Azure Logic Apps agent's configuration routes end to end. One test works against the
 * shared host: it reads the settings with the X-ApiKey header and saves them back through
 * saveconfiguration. It then checks both Settings.json on disk and the values served after the
 * reload. The other test starts the built agent twice as separate dotnet processes over one
 * temporary content root, so the second start reads the Settings.json that the first one's save
 * wrote. AgentProcess owns each child process, collects its console output for assertions and
 * retries requests while the process is still starting. Every wait is a poll with a fixed delay
 * and a bounded attempt count.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Gallerel.Tests.AzureLogicApps;

public partial class AzureLogicAppsAgentTests
{
    [Fact]
    public async Task Configuration_is_read_and_saved_with_the_api_key_and_the_file_keeps_one_protection_layer()
    {
        // Without an API key the configuration route answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync("configuration", null)).StatusCode);
        var settings = await ReadConfigurationAsync();
        // The served connection string is plain text, not the PROTECTED_ form read from the file
        // below.
        Assert.StartsWith("Server=127.0.0.1,", settings["MonitorAgentConnectionString"]!.GetValue<string>());
        Assert.False(settings["Debug"]!.GetValue<bool>());

        // The client sends the settings as a JSON string; here with the connection string still in the
        // protected form the settings protection service wrote to Settings.json at start.
        var file = Path.Combine(Path.GetDirectoryName(host.LogFile)!, "Settings.json");
        string protectedConnection = "";
        // Polls Settings.json up to 120 times, 500 ms apart (about a minute), until its connection
        // string carries the PROTECTED_ prefix; if it never does, the last value read is kept.
        for (var attempt = 0; attempt < 120 && !protectedConnection.StartsWith("PROTECTED_"); attempt++)
        {
            await Task.Delay(500);
            protectedConnection = JsonNode.Parse(await File.ReadAllTextAsync(file))!["AgentSettings"]!["MonitorAgentConnectionString"]!.GetValue<string>();
        }
        // Kept so the read-back at the end can be compared with the plain value.
        var plainConnection = settings["MonitorAgentConnectionString"]!.GetValue<string>();
        settings["MonitorAgentConnectionString"] = protectedConnection;
        settings["Debug"] = true;
        // A local function gives each send a new request message, since HttpClient won't send the
        // same HttpRequestMessage twice; it serializes settings as they stand when called, which
        // is why Debug and the protected string are set first.
        HttpRequestMessage Save(string? apiKey)
        {
            // The body is the settings JSON wrapped once more as a JSON string, e.g.
            // {"Debug":true} goes out as "{\"Debug\":true}".
            var request = new HttpRequestMessage(HttpMethod.Put, "saveconfiguration")
            {
                Content = new StringContent(JsonSerializer.Serialize(settings.ToJsonString()), Encoding.UTF8, "application/json")
            };
            if (apiKey != null) request.Headers.Add("X-ApiKey", apiKey);
            return request;
        }
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Http.SendAsync(Save(null))).StatusCode);
        // Only the request with the key is accepted and leads to the file checked next.
        Assert.Equal(HttpStatusCode.OK, (await host.Http.SendAsync(Save("YOUR_API_KEY"))).StatusCode);

        var saved = JsonNode.Parse(await File.ReadAllTextAsync(file))!;
        Assert.True(saved["AgentSettings"]!["Debug"]!.GetValue<bool>());
        // Debug set in the agent settings also shows up as the Gallerel log level in the Logging
        // section.
        Assert.Equal("Debug", saved["Logging"]!["LogLevel"]!["Gallerel"]!.GetValue<string>());
        // An already protected value comes back still in the prefixed form; the read-back below
        // shows one unprotect yields the plain string, so it was not wrapped a second time.
        Assert.StartsWith("PROTECTED_", saved["AgentSettings"]!["MonitorAgentConnectionString"]!.GetValue<string>());

        // Read back through the reloaded options: one unprotect gives the plain connection string again.
        for (var attempt = 0; attempt < 60 && !(settings = await ReadConfigurationAsync())["Debug"]!.GetValue<bool>(); attempt++) await Task.Delay(500);
        Assert.True(settings["Debug"]!.GetValue<bool>());
        Assert.Equal(plainConnection, settings["MonitorAgentConnectionString"]!.GetValue<string>());
    }

    // A save writes Settings.json with Logging:LogLevel:Gallerel alone; the next start still logs through the
    // Serilog set-up of the shipped appsettings.json. Each start is the agent's own build in a process of its own.
    [Fact]
    public async Task Next_start_after_a_configuration_save_still_logs()
    {
        // Its own temporary content root, so this save never touches the shared host's
        // Settings.json.
        var root = Directory.CreateTempSubdirectory("la048save").FullName;
        // Copies the JSON files from the agent's project folder, the shipped appsettings.json
        // among them.
        foreach (var file in Directory.GetFiles(AgentFolder(), "*.json")) File.Copy(file, Path.Combine(root, Path.GetFileName(file)));
        // The using block kills the first process before the next one starts on the same root.
        using (var first = new AgentProcess(root))
        {
            var settings = (await first.GetAsync("configuration"))["collection"]!["items"]![0]!["data"]!["settings"]!.GetValue<string>();
            // Saves the settings exactly as served, wrapped as a JSON string like the client sends
            // them.
            var save = new HttpRequestMessage(HttpMethod.Put, "saveconfiguration") { Content = new StringContent(JsonSerializer.Serialize(settings), Encoding.UTF8, "application/json") };
            Assert.Equal(HttpStatusCode.OK, (await first.Http.SendAsync(save)).StatusCode);
            // The save must leave no Serilog WriteTo under Logging:LogLevel; a missing key reads
            // as null here.
            Assert.Null(JsonNode.Parse(File.ReadAllText(Path.Combine(root, "Settings.json")))!["Logging"]!["LogLevel"]!["WriteTo"]);
        }

        using var next = new AgentProcess(root);
        // Waits until the second process answers at all.
        await next.GetAsync("configuration");
        // Up to 50 checks, 200 ms apart, for ASP.NET Core's startup line in the captured console
        // output, which needs the logging set-up to still work after the save.
        for (var attempt = 0; attempt < 50 && !next.Output.Contains("Now listening on: " + next.Url); attempt++) await Task.Delay(200);
        Assert.Contains("Now listening on: " + next.Url, next.Output);
    }

    /// <summary>
    /// CallerFilePath fills in this source file's compile-time path; three levels up from its
    /// folder lies the agent project folder, so the path only holds where the sources are present.
    /// </summary>
    private static string AgentFolder([CallerFilePath] string file = "") => Path.Combine(Path.GetDirectoryName(file)!, "../../../048_GallerelAgentAzureLogicApps");

    private sealed class AgentProcess : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new();

        public HttpClient Http { get; }
        public string Url { get; }
        /// <summary>
        /// Read under the same lock the output handlers take, since they run on other threads.
        /// </summary>
        public string Output { get { lock (output) return output.ToString(); } }

        public AgentProcess(string root)
        {
            // Each instance gets its own free loopback port.
            Url = $"http://127.0.0.1:{TestPorts.FreePort()}";
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // Picks the agent build for the same configuration as the running tests, named by the
            // folder above the tests' output folder (e.g. Debug for bin/Debug/net10.0).
            var agent = Path.Combine(AgentFolder(), "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net10.0", "Gallerel.Agent.AzureLogicApps.dll");
            foreach (var arg in new[] { agent, "--contentRoot", root, "--urls", Url }) start.ArgumentList.Add(arg);
            process = Process.Start(start)!;
            // The handlers are attached before reading begins, so no early line is lost; stdout
            // and stderr share one buffer.
            process.OutputDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
            process.ErrorDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Http = new HttpClient { BaseAddress = new Uri(Url + "/") };
            // Every request from this client carries the API key.
            Http.DefaultRequestHeaders.Add("X-ApiKey", "YOUR_API_KEY");
        }

        /// <summary>
        /// Retries only connection failures, up to 300 tries 200 ms apart, while the process
        /// starts; a non-OK answer fails at once, and after the last try the HttpRequestException
        /// propagates.
        /// </summary>
        public async Task<JsonNode> GetAsync(string path)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    var response = await Http.GetAsync(path);
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
                }
                catch (HttpRequestException) when (attempt < 300)
                {
                    await Task.Delay(200);
                }
            }
        }

        public void Dispose()
        {
            // Kills the whole process tree and waits for its exit, so a following start on the
            // same root doesn't run beside it.
            process.Kill(true);
            process.WaitForExit();
            process.Dispose();
            Http.Dispose();
        }
    }

    /// <summary>
    /// Reads with the API key and unwraps collection.items[0].data; the schema must mention
    /// AgentSettings.Environment, and the settings arrive as a JSON string, parsed here into a node
    /// callers can edit.
    /// </summary>
    private async Task<JsonNode> ReadConfigurationAsync()
    {
        var response = await host.GetAsync("configuration", "YOUR_API_KEY");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var data = JsonNode.Parse(await response.Content.ReadAsStringAsync())!["collection"]!["items"]![0]!["data"]!;
        Assert.Contains("AgentSettings.Environment", data["schema"]!.GetValue<string>());
        return JsonNode.Parse(data["settings"]!.GetValue<string>())!;
    }
}
