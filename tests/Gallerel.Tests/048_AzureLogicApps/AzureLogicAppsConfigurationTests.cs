using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Gallerel.Tests.AzureLogicApps;

public partial class AzureLogicAppsAgentTests
{
    [Fact]
    public async Task Configuration_is_read_and_saved_with_the_api_key_and_the_file_keeps_one_protection_layer()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync("configuration", null)).StatusCode);
        var settings = await ReadConfigurationAsync();
        Assert.StartsWith("Server=127.0.0.1,", settings["MonitorAgentConnectionString"]!.GetValue<string>());
        Assert.False(settings["Debug"]!.GetValue<bool>());

        // The client sends the settings as a JSON string; here with the connection string still in the
        // protected form the settings protection service wrote to Settings.json at start.
        var file = Path.Combine(Path.GetDirectoryName(host.LogFile)!, "Settings.json");
        string protectedConnection = "";
        for (var attempt = 0; attempt < 120 && !protectedConnection.StartsWith("PROTECTED_"); attempt++)
        {
            await Task.Delay(500);
            protectedConnection = JsonNode.Parse(await File.ReadAllTextAsync(file))!["AgentSettings"]!["MonitorAgentConnectionString"]!.GetValue<string>();
        }
        var plainConnection = settings["MonitorAgentConnectionString"]!.GetValue<string>();
        settings["MonitorAgentConnectionString"] = protectedConnection;
        settings["Debug"] = true;
        HttpRequestMessage Save(string? apiKey)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, "saveconfiguration")
            {
                Content = new StringContent(JsonSerializer.Serialize(settings.ToJsonString()), Encoding.UTF8, "application/json")
            };
            if (apiKey != null) request.Headers.Add("X-ApiKey", apiKey);
            return request;
        }
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Http.SendAsync(Save(null))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.Http.SendAsync(Save("YOUR_API_KEY"))).StatusCode);

        var saved = JsonNode.Parse(await File.ReadAllTextAsync(file))!;
        Assert.True(saved["AgentSettings"]!["Debug"]!.GetValue<bool>());
        Assert.Equal("Debug", saved["Logging"]!["LogLevel"]!["Gallerel"]!.GetValue<string>());
        Assert.StartsWith("PROTECTED_", saved["AgentSettings"]!["MonitorAgentConnectionString"]!.GetValue<string>());

        // Read back through the reloaded options: one unprotect gives the plain connection string again.
        for (var attempt = 0; attempt < 60 && !(settings = await ReadConfigurationAsync())["Debug"]!.GetValue<bool>(); attempt++) await Task.Delay(500);
        Assert.True(settings["Debug"]!.GetValue<bool>());
        Assert.Equal(plainConnection, settings["MonitorAgentConnectionString"]!.GetValue<string>());
    }

    private async Task<JsonNode> ReadConfigurationAsync()
    {
        var response = await host.GetAsync("configuration", "YOUR_API_KEY");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var data = JsonNode.Parse(await response.Content.ReadAsStringAsync())!["collection"]!["items"]![0]!["data"]!;
        Assert.Contains("AgentSettings.Environment", data["schema"]!.GetValue<string>());
        return JsonNode.Parse(data["settings"]!.GetValue<string>())!;
    }
}
