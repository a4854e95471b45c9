/*
 * Hands out bearer tokens for Azure management and resource APIs, one confidential client
 * application per configured subscription, built from its tenant, client id and secret. The
 * applications sit in a concurrent dictionary keyed by those three values joined with underscores.
 * All of them are refreshed at once when the settings change or when a requested key is missing.
 * Callers must pass the key in exactly that joined form.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.Services;

public class TokenService : ITokenService
{
    private readonly ConcurrentDictionary<string, IConfidentialClientApplication> _tokens = new();

    private readonly ILogger<TokenService> _logger;

    private SettingsModel _settings;

    public TokenService(ILogger<TokenService> logger, IOptionsMonitor<SettingsModel> optionsMonitor)
    {
        _logger = logger;
        // No application is built here; the first GetToken call finds the dictionary empty and
        // triggers the build.
        _settings = optionsMonitor.CurrentValue;

        optionsMonitor.OnChange(options =>
        {
            _settings = options;
            GenerateAllTokensAsync();
        });
    }

    private async Task<string> GetToken(string key, string resourceId)
    {
        if (!_tokens.ContainsKey(key))
        {
            GenerateAllTokensAsync();
        }

        // After a rebuild the key is present only if some configured subscription produces exactly
        // that string; otherwise the exception below is thrown.
        if (_tokens.TryGetValue(key, out var app))
        {
            // The scope is the resource followed by "/.default", which asks for the permissions
            // already granted to the application on that resource.
            var result =
                await app.AcquireTokenForClient([$"{resourceId}/.default"])
                    .ExecuteAsync()
                    .ConfigureAwait(false);

            return result.AccessToken;
        }

        throw new ArgumentException("No token found for the given key.");
    }

    public Task<string> GetTokenForAzureApi(string key)
        => GetToken(key, "https://management.azure.com");

    public Task<string> GetTokenForAzureResourceApi(string key)
        => GetToken(key, "https://eventhubs.azure.net");

    private void GenerateAllTokensAsync()
    {
        _logger.LogInformation("Generating all tokens");

        // Applications of subscriptions that were removed from the settings are dropped after
        // the current ones are in place.
        var currentKeys = new HashSet<string>();

        foreach (var subscription in _settings.Subscriptions)
        {
            var authority = $"{_settings.AuthorityHost.TrimEnd('/')}/{subscription.TenantId}";

            var app = ConfidentialClientApplicationBuilder.Create(subscription.ClientId)
                .WithClientSecret(subscription.ClientSecret)
                .WithAuthority(authority, true)
                .Build();

            var key = $"{subscription.TenantId}_{subscription.ClientId}_{subscription.ClientSecret}";

            // Two subscriptions with the same tenant, client id and secret collapse into one
            // entry, and an existing application for that key is kept unless the authority
            // changed.
            currentKeys.Add(key);
            _tokens.AddOrUpdate(key, app, (key, oldApp) => oldApp.Authority == app.Authority ? oldApp : app);
        }

        foreach (var existingKey in _tokens.Keys)
        {
            if (!currentKeys.Contains(existingKey))
            {
                _tokens.TryRemove(existingKey, out _);
            }
        }
    }
}
