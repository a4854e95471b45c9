/*
 * Stores the protected settings as a JSON document with the Gallerel Web API and reads them back.
 * A PUT writes the document and a GET reads it, both to one URL built from the configured endpoint
 * and the agent's UniqueId.
 */
using System.Net;
using System.Text;
using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Keeps the protected settings as the agent's configuration document on the Gallerel Web API.
/// </summary>
public class SaveProtectedSettingsToApiService : SaveProtectedSettingsToFileServiceBase
{
    /// <summary>
    /// One static client with a 30-second timeout serves every instance.
    /// </summary>
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    private readonly Uri _requestUri;

    public SaveProtectedSettingsToApiService(
        SecretManager secretManager,
        ILogger<SaveProtectedSettingsToApiService> logger,
        IConfiguration configuration,
        IServiceScopeFactory serviceScopeFactory) : base(secretManager, logger, serviceScopeFactory)
    {
        var webApiUrl = GetWebApiUrl(configuration)
            ?? throw new InvalidOperationException("No Gallerel Web API endpoint is configured.");
        _requestUri = new Uri($"{webApiUrl.TrimEnd('/')}/api/AgentConfigurations/{Guid.Parse(configuration["UniqueId"]!):D}");
    }

    /// <summary>
    /// True when a Gallerel Web API address is configured.
    /// </summary>
    public static bool IsConfigured(IConfiguration configuration) => GetWebApiUrl(configuration) != null;

    private static string? GetWebApiUrl(IConfiguration configuration)
    {
        // The https address is preferred, and the http address is used only when the https setting
        // is missing or blank.
        var url = configuration["services:gallerel-webapicore:https:0"];
        if (string.IsNullOrWhiteSpace(url))
            url = configuration["services:gallerel-webapicore:http:0"];

        return string.IsNullOrWhiteSpace(url) ? null : url;
    }

    protected override async Task PersistAsync(string protectedSettings)
    {
        using var content = new StringContent(protectedSettings, Encoding.UTF8, "application/json");
        using var response = await _httpClient.PutAsync(_requestUri, content);
        // A failed PUT throws, so the caller sees the save as failed.
        response.EnsureSuccessStatusCode();
    }

    public override async Task<string?> ReadPersistedAsync()
    {
        using var response = await _httpClient.GetAsync(_requestUri);
        // 404 means nothing has been stored yet and yields null; any other non-success status
        // throws.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }
}
