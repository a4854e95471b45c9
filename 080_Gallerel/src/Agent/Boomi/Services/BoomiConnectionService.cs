using System;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Boomi.Services.Authentication;
using Gallerel.Agent.Boomi.Settings.Models;

namespace Gallerel.Agent.Boomi.Services;

/// <summary>
/// Service for creating authenticated HttpClient instances for Boomi REST API calls.
/// ADR-002: SRP Pattern - Single responsibility for creating and configuring HttpClient instances.
/// Handles authentication configuration and account-specific settings.
/// </summary>
public class BoomiConnectionService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<BoomiConnectionService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="BoomiConnectionService"/> class.
    /// </summary>
    /// <param name="httpClientFactory">The HTTP client factory for creating HttpClient instances.</param>
    /// <param name="logger">The logger instance.</param>
    public BoomiConnectionService(IHttpClientFactory httpClientFactory, ILogger<BoomiConnectionService> logger)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Creates an authenticated HttpClient instance for a specific Boomi account.
    /// ADR-002: Returns HttpClient instance directly (no OutcomeResponse wrapper).
    /// </summary>
    /// <param name="account">The Boomi account configuration.</param>
    /// <returns>A configured HttpClient instance ready for Boomi API calls.</returns>
    /// <exception cref="ArgumentNullException">Thrown when account is null.</exception>
    /// <exception cref="InvalidOperationException">Thrown when account has invalid authentication settings.</exception>
    public HttpClient CreateAuthenticatedClient(BoomiAccount account)
    {
        if (account == null)
        {
            throw new ArgumentNullException(nameof(account), "Boomi account cannot be null");
        }

        // All checks run before logging and CreateClient, so an incomplete account throws without
        // ever creating a client.
        if (string.IsNullOrWhiteSpace(account.AccountId))
        {
            throw new InvalidOperationException("Account ID cannot be null or empty");
        }

        if (string.IsNullOrWhiteSpace(account.Username))
        {
            throw new InvalidOperationException("Username cannot be null or empty");
        }

        if (string.IsNullOrWhiteSpace(account.PasswordToken))
        {
            throw new InvalidOperationException("Password or token cannot be null or empty");
        }

        _logger.LogDebug(
            "Creating authenticated HttpClient for account: {AccountName} ({AccountId})",
            account.Name,
            account.AccountId);

        // Create base HttpClient from factory
        var client = _httpClientFactory.CreateClient("BoomiApi");

        // Configure standard headers
        client.DefaultRequestHeaders.Accept.Clear();
        // CreateClient returns a new HttpClient on each call, so these default headers affect only
        // this account's client. Clear drops any Accept values the named "BoomiApi" configuration
        // set, leaving JSON as the only one.
        client.DefaultRequestHeaders.Accept.Add(
            new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

        // Create authentication strategy based on account configuration
        var authentication = CreateAuthentication(account);
        // The value is passed as the parameter after the "Basic" scheme, so
        // CreateAuthorizationHeader must return only the encoded credentials, without the "Basic "
        // prefix.
        var authHeaderValue = authentication.CreateAuthorizationHeader();

        // Set Authorization header
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
            "Basic",
            authHeaderValue);

        // Only the auth type and account ID are logged, never the password or token.
        _logger.LogDebug(
            "HttpClient configured with {AuthType} authentication for account: {AccountId}",
            account.UseTokenAuthentication ? "Token" : "User/Password",
            account.AccountId);

        return client;
    }

    /// <summary>
    /// Creates the appropriate authentication strategy based on account configuration.
    /// </summary>
    /// <param name="account">The Boomi account.</param>
    /// <returns>Authentication strategy instance.</returns>
    private IBoomiAuthentication CreateAuthentication(BoomiAccount account)
    {
        // Both modes take the same Username and PasswordToken; the flag only chooses which
        // strategy encodes them.
        if (account.UseTokenAuthentication)
        {
            _logger.LogDebug("Using token authentication for account: {AccountId}", account.AccountId);
            // PasswordToken was checked non-blank in CreateAuthenticatedClient, which is why the
            // null-forgiving operator holds here.
            return new BoomiTokenAuthentication(account.Username, account.PasswordToken!);
        }
        else
        {
            _logger.LogDebug("Using user/password authentication for account: {AccountId}", account.AccountId);
            return new BoomiUserAuthentication(account.Username, account.PasswordToken!);
        }
    }
}
