using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using Gallerel.WebClientCore.SettingsModel;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Single-use MCP session to the Gallerel MCP server. Create the instance, connect once, use it, then
/// dispose it — never shared.
/// </summary>
public sealed class McpSession : IAsyncDisposable
{
    private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
    private readonly IMcpTokenProvider _tokenProvider;
    private readonly Microsoft.Extensions.Options.IOptions<McpSettingsModel> _settings;
    private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
    private readonly Microsoft.Extensions.Logging.ILoggerFactory _loggerFactory;
    private readonly Microsoft.Extensions.Logging.ILogger<McpSession> _logger;

    // A fresh McpSession is created per request; disposal must stay safe while calls may still be pending.
    private McpClient? _client;
    private volatile bool _disposed;

    public McpSession(
        System.Net.Http.IHttpClientFactory httpClientFactory,
        IMcpTokenProvider tokenProvider,
        Microsoft.Extensions.Options.IOptions<McpSettingsModel> settings,
        Microsoft.Extensions.Configuration.IConfiguration configuration,
        Microsoft.Extensions.Logging.ILoggerFactory loggerFactory,
        Microsoft.Extensions.Logging.ILogger<McpSession> logger)
    {
        _httpClientFactory = httpClientFactory;
        _tokenProvider = tokenProvider;
        _settings = settings;
        _configuration = configuration;
        _loggerFactory = loggerFactory;
        _logger = logger;
    }

    /// <summary>
    /// _disposed is volatile, so a disposal on another thread is seen by the next read.
    /// </summary>
    public bool IsConnected => _client is not null && !_disposed;

    /// <summary>
    /// True when the server advertised the prompts capability, so a client can discover what the server
    /// supports and disable what it doesn't.
    /// </summary>
    public bool SupportsPrompts => IsConnected && _client?.ServerCapabilities.Prompts is not null;

    /// <summary>
    /// Connects to the MCP server, authenticating with a token acquired for the configured MCP server scope (validated
    /// by the server as a JWT Bearer token). Falls back to the user's own access token when no scope is configured.
    /// </summary>
    public async Task ConnectAsync(string scope, CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // A second call does nothing. The token attached on the first connect is kept, and no new
        // token is fetched.
        if (_client is not null)
        {
            return;
        }

        var httpClient = _httpClientFactory.CreateClient("McpServerClient");

        // Set default authentication header with the acquired access token
        var token = await _tokenProvider.GetAccessTokenAsync(scope, ct);
        // A null or empty token connects with no Authorization header. The server's 401 then
        // classifies as Unauthorized.
        if (!string.IsNullOrEmpty(token))
        {
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        // Get MCP server URL from configuration
        var serverUrl = _configuration["Services:gallerel-mcpserver:http:0"];
        if (string.IsNullOrEmpty(serverUrl))
        {
            throw new InvalidOperationException("MCP server URL not configured. Set 'Services:gallerel-mcpserver:http:0' in appsettings.json.");
        }

        // The endpoint path comes from configuration and is appended to the server URL.
        var mcpEndpoint = serverUrl.TrimEnd('/') + _settings.Value.McpEndpointPath;
        _logger.LogDebug("Connecting to MCP server at {Endpoint}", mcpEndpoint);

        var transport = new HttpClientTransport(
            new HttpClientTransportOptions
            {
                Endpoint = new Uri(mcpEndpoint),
                Name = "Gallerel MCP Client"
            },
            httpClient,
            _loggerFactory);

        // If creation throws, _client stays null, IsConnected stays false, and ConnectAsync can be
        // called again.
        _client = await McpClient.CreateAsync(transport, loggerFactory: _loggerFactory, cancellationToken: ct);

        _logger.LogInformation("Connected to MCP server successfully");
    }

    /// <summary>Lists the MCP tools.</summary>
    public async Task<IList<McpClientTool>> ListToolsAsync(CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (_client is null)
        {
            throw new InvalidOperationException("Not connected to MCP server. Call ConnectAsync first.");
        }

        return await _client.ListToolsAsync(cancellationToken: ct);
    }

    /// <summary>
    /// Lists the MCP prompts under its own deadline so a <paramref name="timeout"/> expiry surfaces as a
    /// TimeoutException rather than a cancellation of the caller's request.
    /// </summary>
    public async Task<IList<McpClientPrompt>> ListPromptsAsync(TimeSpan timeout, CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (_client is null)
        {
            throw new InvalidOperationException("Not connected to MCP server. Call ConnectAsync first.");
        }

        // The linked source still lets the caller's cancellation through. The using disposes the
        // source once the call finishes, whether it succeeds or fails.
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(timeout);

        try
        {
            return await _client.ListPromptsAsync(cancellationToken: deadline.Token);
        }
        catch (OperationCanceledException ex) when (!ct.IsCancellationRequested && deadline.IsCancellationRequested)
        {
            throw new TimeoutException($"The MCP server did not list its prompts within {timeout.TotalSeconds:0} seconds.", ex);
        }
    }

    /// <summary>
    /// Renders a prompt on the server and returns its messages.
    /// </summary>
    public async Task<GetPromptResult> GetPromptAsync(string name, IReadOnlyDictionary<string, object?> arguments, CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (_client is null)
        {
            throw new InvalidOperationException("Not connected to MCP server. Call ConnectAsync first.");
        }

        return await _client.GetPromptAsync(name, arguments, cancellationToken: ct);
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return;                      // disposal is idempotent — the host can call this twice
        }

        // The flag is set first so that the ThrowIf guards reject new calls at once.
        // Interlocked.Exchange ensures that only one concurrent disposer receives the client to
        // dispose.
        _disposed = true;                // refuses new calls while this one is still awaiting
        var client = Interlocked.Exchange(ref _client, null);

        if (client is not null)
        {
            // Disposal errors are only logged, so DisposeAsync never throws to the host.
            try { await client.DisposeAsync(); }
            catch (Exception ex) { _logger.LogDebug(ex, "Error disposing MCP client"); }
        }
    }
}
