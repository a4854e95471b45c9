// The Web API's settings-protection services over its own settings tree (SettingsRoot): the
// connection strings and Authentication:ClientSecret are written encrypted (PROTECTED_...) to
// appsettings.json, or through the Web API when an agent-style endpoint is configured.
using System.Net;
using System.Text;
using System.Text.Json;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Providers;
using Gallerel.WebAPICore.SettingModels;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Serialize encrypts the secret values in place and returns indented JSON, and PersistAsync writes
/// that JSON to appsettings.json; each single-section SaveAsync reads the persisted tree, swaps in
/// one section and saves the whole tree again.
/// </summary>
public class SaveProtectedSettingsToFileService(SecretManager secretManager, IWebHostEnvironment webHostEnvironment) : ISaveProtectedSettingsService
{
    /// <summary>
    /// ProtectSettingsBackgroundService serializes with these same options when it compares, so
    /// both texts share one formatting and only encryption can make them differ.
    /// </summary>
    internal static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    /// <summary>
    /// The lock is static, so writes through every instance in the process are serialized; the
    /// API-backed override of PersistAsync does not take it.
    /// </summary>
    private static readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly string _filePath = Path.Combine(webHostEnvironment.ContentRootPath, "appsettings.json");

    /// <summary>
    /// The passed tree is changed in place, so after this call the caller's settingsRoot holds the
    /// encrypted values.
    /// </summary>
    public string Serialize(SettingsRoot settingsRoot)
    {
        if (settingsRoot.ConnectionStrings != null)
        {
            // The keys are copied with ToList because assigning to the dictionary while
            // enumerating its own key collection would make the enumerator throw.
            foreach (var key in settingsRoot.ConnectionStrings.Keys.ToList())
            {
                settingsRoot.ConnectionStrings[key] = Protect(settingsRoot.ConnectionStrings[key]);
            }
        }

        if (settingsRoot.Authentication != null)
        {
            settingsRoot.Authentication.ClientSecret = Protect(settingsRoot.Authentication.ClientSecret);
        }

        // Sections other than connection strings and the client secret are serialized as they are.
        return JsonSerializer.Serialize(settingsRoot, JsonOptions);
    }

    // Values already carrying the PROTECTED_ prefix are written unchanged.
    private string Protect(string value) =>
        string.IsNullOrEmpty(value) || value.StartsWith("PROTECTED_", StringComparison.Ordinal) ? value : secretManager.EncryptAsync(value).GetAwaiter().GetResult();

    public Task SaveAsync(SettingsRoot settingsRoot) => PersistAsync(Serialize(settingsRoot));

    /// <summary>
    /// The text is written to a .tmp file and then moved over appsettings.json, so the target file
    /// is replaced in one step instead of being rewritten while it is read.
    /// </summary>
    protected virtual async Task PersistAsync(string protectedSettings)
    {
        await _writeLock.WaitAsync();
        var tmpPath = _filePath + ".tmp";
        try
        {
            // UTF-8 is written without a byte order mark.
            await File.WriteAllTextAsync(tmpPath, protectedSettings, new UTF8Encoding(false));
            File.Move(tmpPath, _filePath, overwrite: true);
        }
        finally
        {
            // After a successful move the .tmp file no longer exists, and File.Delete on a missing
            // file does not throw; after a failed write this removes the partial file, and the
            // lock is released either way.
            File.Delete(tmpPath);
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Returns null when there is no file yet.
    /// </summary>
    public virtual async Task<string> ReadPersistedAsync() => File.Exists(_filePath) ? await File.ReadAllTextAsync(_filePath) : null;

    // One section replaces its part of the persisted tree; the other sections stay as stored.
    private async Task SaveSectionAsync(Action<SettingsRoot> setSection)
    {
        var json = await ReadPersistedAsync();
        // Missing or empty persisted settings start from a new SettingsRoot.
        var settingsRoot = (json == null ? null : JsonSerializer.Deserialize<SettingsRoot>(json)) ?? new SettingsRoot();
        setSection(settingsRoot);
        // Values read back already carry PROTECTED_ and pass through Protect unchanged, so only
        // the new section's clear values get encrypted.
        await SaveAsync(settingsRoot);
    }

    public Task SaveAsync(SecretManagementModel secretManagementModel) => SaveSectionAsync(r => r.SecretManagement = secretManagementModel);

    public Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel) => SaveSectionAsync(r => r.Authentication = authenticationSettingsModel);

    public Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel) => SaveSectionAsync(r => r.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings);

    public Task SaveAsync(MsmqTransactionalSettingsModel msmqTransactionalSettingsModel) => SaveSectionAsync(r => r.MsmqTransactional = msmqTransactionalSettingsModel.MsmqTransactional);

    public Task SaveAsync(ServicesSettingsModel servicesSettingsModel) => SaveSectionAsync(r => r.Services = servicesSettingsModel.Services);

    public Task SaveAsync(LoggingSettingsModel loggingSettingsModel) => SaveSectionAsync(r => r.Logging = loggingSettingsModel);

    public Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel) => SaveSectionAsync(r => r.AllowedHosts = allowedHostsSettingsModel.AllowedHosts);

    /// <summary>
    /// The tree is built from the given models alone, so every section is replaced and nothing
    /// persisted is read first.
    /// </summary>
    public Task SaveAsync(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, MsmqTransactionalSettingsModel msmqTransactionalSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel) =>
        SaveAsync(new SettingsRoot(secretManagementModel, authenticationSettingsModel, connectionStringsSettingsModel, msmqTransactionalSettingsModel, servicesSettingsModel, loggingSettingsModel, allowedHostsSettingsModel));

    public string Serialize(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, MsmqTransactionalSettingsModel msmqTransactionalSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel) =>
        Serialize(new SettingsRoot(secretManagementModel, authenticationSettingsModel, connectionStringsSettingsModel, msmqTransactionalSettingsModel, servicesSettingsModel, loggingSettingsModel, allowedHostsSettingsModel));
}

/// <summary>Keeps the protected settings in the Gallerel Web API's agent configuration store instead of a file.</summary>
public class SaveProtectedSettingsToApiService : SaveProtectedSettingsToFileService
{
    /// <summary>
    /// A single client is shared by all instances, with a 30-second timeout for each call.
    /// </summary>
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly Uri _requestUri;

    public SaveProtectedSettingsToApiService(SecretManager secretManager, IWebHostEnvironment webHostEnvironment, IConfiguration configuration)
        : base(secretManager, webHostEnvironment)
    {
        _requestUri = new Uri($"{GetWebApiUrl(configuration)!.TrimEnd('/')}/api/AgentConfigurations/{Guid.Parse(configuration["UniqueId"]!):D}");
    }

    public static bool IsConfigured(IConfiguration configuration) => GetWebApiUrl(configuration) != null;

    private static string GetWebApiUrl(IConfiguration configuration)
    {
        // The https endpoint is preferred, and the http endpoint is used only when no https one is
        // set.
        var url = configuration["services:gallerel-webapicore:https:0"];
        if (string.IsNullOrWhiteSpace(url))
        {
            url = configuration["services:gallerel-webapicore:http:0"];
        }

        return string.IsNullOrWhiteSpace(url) ? null : url;
    }

    /// <summary>
    /// The settings are sent with a PUT, without the file lock or a temporary file, and a
    /// non-success status throws HttpRequestException.
    /// </summary>
    protected override async Task PersistAsync(string protectedSettings)
    {
        using var content = new StringContent(protectedSettings, Encoding.UTF8, "application/json");
        using var response = await _httpClient.PutAsync(_requestUri, content);
        response.EnsureSuccessStatusCode();
    }

    public override async Task<string> ReadPersistedAsync()
    {
        using var response = await _httpClient.GetAsync(_requestUri);
        // A 404 counts as no stored settings, like a missing file, so section saves start from a
        // new tree and the background service skips the round.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }
}

/// <summary>
/// Every ten seconds, writes appsettings.json again when its protected form differs from the file,
/// so values entered in clear text are encrypted.
/// </summary>
public class ProtectSettingsBackgroundService(ILogger<ProtectSettingsBackgroundService> logger, IServiceScopeFactory serviceScopeFactory) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The delay comes before the first check, and a cancellation during it throws out of
            // ExecuteAsync, outside the catch.
            await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);
            try
            {
                // Each round resolves the save service in its own scope, so it gets the file or
                // API service registered at that time.
                using var scope = serviceScopeFactory.CreateScope();
                var saveService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
                var json = await saveService.ReadPersistedAsync();
                var settingsRoot = json == null ? null : JsonSerializer.Deserialize<SettingsRoot>(json);
                if (settingsRoot == null)
                {
                    continue;
                }

                // The stored text is compared in its re-serialized form, not as read, so layout
                // differences alone never cause a write.
                var current = JsonSerializer.Serialize(settingsRoot, SaveProtectedSettingsToFileService.JsonOptions);
                if (saveService.Serialize(settingsRoot) != current)
                {
                    // A write happens only when Protect changed at least one value, such as a
                    // connection string typed in clear text.
                    await saveService.SaveAsync(settingsRoot);
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not protect the settings file.");
            }
        }
    }
}

/// <summary>Re-encrypts the protected settings when they were encrypted with another certificate than the current one.</summary>
public class SettingsDataRotationService(ILogger<SettingsDataRotationService> logger, IServiceScopeFactory serviceScopeFactory) : IDataRotationService
{
    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        using var scope = serviceScopeFactory.CreateScope();
        var certificate = await scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>().GetEncryptionCertificateStore().GetEncryptionCertificateAsync();
        var json = await scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>().ReadPersistedAsync();
        var settingsRoot = json == null ? null : JsonSerializer.Deserialize<SettingsRoot>(json);
        if (certificate == null || settingsRoot == null)
        {
            return false;
        }

        // A value counts as needing rotation when it is not blank and does not contain the current
        // certificate's thumbprint, so clear-text values count too; a null client secret is
        // skipped by the blank test.
        var needed = (settingsRoot.ConnectionStrings?.Values ?? Enumerable.Empty<string>()).Append(settingsRoot.Authentication?.ClientSecret)
            .Any(value => !string.IsNullOrWhiteSpace(value) && !value.Contains(certificate.Thumbprint));
        if (needed)
        {
            logger.LogDebug("Data rotation needed for the protected settings");
        }

        return needed;
    }

    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        using var scope = serviceScopeFactory.CreateScope();
        // The SettingsRoot resolved from the scope, not the persisted one, is passed to SaveAsync,
        // so all its sections replace what is stored.
        await scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>().SaveAsync(scope.ServiceProvider.GetRequiredService<SettingsRoot>());
    }
}
