/*
 * Holds one MCP client connection for a UI session, and lists tools, lists prompts and fetches a
 * prompt over it. ConnectAsync must run first. It builds an HTTP client that carries either a
 * token fetched once or a handler that fetches one per request, then performs the MCP handshake
 * and stores the client. Every other call checks disposal and that connection, and DisposeAsync
 * tears the client down once.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using HttpClientTransport = ModelContextProtocol.Client.HttpClientTransport;
using Gallerel.WebClientCore.SettingsModel;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Session component for the UI code to drive a Gallerel MCP session.
/// </summary>
public sealed class McpSession : IAsyncDisposable
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IMcpTokenProvider _tokenProvider;
    private readonly IOptions<McpSettingsModel> _settings;
    private readonly IConfiguration _configuration;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger<McpSession> _logger;
    private readonly IHttpMessageHandlerFactory? _handlerFactory;

    /// <summary>
    /// Null until a handshake succeeds, and again after disposal; while it is set, later
    /// ConnectAsync calls return early.
    /// </summary>
    private McpClient? _client;
    private volatile bool _disposed;

    /// <summary>
    /// The handler factory is optional; only a connection with a renewing sign-in needs it.
    /// </summary>
    public McpSession(
        IHttpClientFactory httpClientFactory,
        IMcpTokenProvider tokenProvider,
        IOptions<McpSettingsModel> settings,
        IConfiguration configuration,
        ILoggerFactory loggerFactory,
        ILogger<McpSession> logger,
        IHttpMessageHandlerFactory? handlerFactory = null)
    {
        _httpClientFactory = httpClientFactory;
        _tokenProvider = tokenProvider;
        _settings = settings;
        _configuration = configuration;
        _loggerFactory = loggerFactory;
        _logger = logger;
        _handlerFactory = handlerFactory;
    }

    public bool IsConnected => _client is not null && !_disposed;

    /// <summary>
    /// Prompts is the capability the server advertised in the handshake; null means it does not
    /// serve prompts.
    /// </summary>
    public bool SupportsPrompts => IsConnected && _client?.ServerCapabilities.Prompts is not null;

    /// <summary>
    /// Connects (or re-connects) the underlying transport.
    /// </summary>
    /// <param name="scope">The scope whose token authenticates the MCP link.</param>
    public Task ConnectAsync(string scope, CancellationToken ct = default) =>
        ConnectAsync(scope, null, ct);

    /// <summary>
    /// Connects with a session whose sign-in renews in the background, so each request to the
    /// server fetches a current token.
    /// </summary>
    public async Task ConnectAsync(string scope, AssistantSessionTokens? session, CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Once connected, later calls return at once, keeping the first connection and whatever
        // token or session it was built with, even if the scope differs.
        if (_client is not null)
        {
            return;
        }

        HttpClient httpClient;
        if (session is null)
        {
            // The token is read once here and set as a default header, so this client sends the
            // same token for its whole life.
            httpClient = _httpClientFactory.CreateClient("McpServerClient");
            var token = await _tokenProvider.GetAccessTokenAsync(scope, null, ct);
            if (!string.IsNullOrEmpty(token))
            {
                httpClient.DefaultRequestHeaders.Authorization = new("Bearer", token);
            }
        }
        else
        {
            // A client of its own, whose handler fetches this session's token on each request.
            if (_handlerFactory is null)
            {
                throw new InvalidOperationException("A session with a renewing sign-in needs the HTTP message handler factory.");
            }

            // disposeHandler: false leaves the factory's handler undisposed when this client goes,
            // so its lifetime stays with the handler factory.
            httpClient = new HttpClient(
                new McpBearerHandler(_tokenProvider, scope, session) { InnerHandler = _handlerFactory.CreateHandler("McpServerClient") },
                disposeHandler: false);
            // A client built by hand gets its base address and origin header here, as no
            // factory-made client is used on this path.
            McpServerClient.Configure(httpClient);
        }

        var baseUrl = _configuration["Services:gallerel-mcpserver:http:0"];
        if (string.IsNullOrEmpty(baseUrl))
        {
            var key = "Services:gallerel-mcpserver:http:0";
            throw new InvalidOperationException($"MCP server URL not configured. Set '{key}' in appsettings.json.");
        }

        var endpoint = baseUrl.TrimEnd('/') + _settings.Value.McpEndpointPath;
        _logger.LogDebug("Connecting to MCP server at {Endpoint}", endpoint);

        // ownsHttpClient: false keeps the transport from disposing the HTTP client it was given.
        var transport = new HttpClientTransport(
            new()
            {
                Endpoint = new(endpoint),
                Name = "Gallerel MCP Client",
            },
            httpClient,
            _loggerFactory,
            ownsHttpClient: false);

        // Assigned only after the handshake succeeds, so a failed or cancelled connect leaves the
        // session unconnected and ready to be tried again.
        var client = await McpClient.CreateAsync(transport, cancellationToken: ct, loggerFactory: _loggerFactory);
        if (Interlocked.CompareExchange(ref _client, client, null) is not null
            || (_disposed && ReferenceEquals(Interlocked.CompareExchange(ref _client, null, client), client)))
        {
            await client.DisposeAsync();
        }

        ObjectDisposedException.ThrowIf(_disposed, this);
        _logger.LogInformation("Connected to MCP server successfully");
    }

    /// <summary>
    /// Lists available tools from the connected MCP server.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// If <see cref="ConnectAsync(string, CancellationToken)"/> has not been called.
    /// </exception>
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
    /// Lists prompts, giving up once <paramref name="timeout"/> has passed.
    /// </summary>
    /// <remarks>
    /// The cancellation is a separate token rather than a token plus a timeout because the two
    /// fail differently: a caller that abandoned the request gets a cancellation, while a
    /// ceiling expiring is reported as a timeout.
    /// </remarks>
    /// <exception cref="TimeoutException">
    /// The server still had not answered at <paramref name="timeout"/>, with the cancellation as inner.
    /// </exception>
    public async Task<IList<McpClientPrompt>> ListPromptsAsync(TimeSpan timeout, CancellationToken ct = default)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (_client is null)
        {
            throw new InvalidOperationException("Not connected to MCP server. Call ConnectAsync first.");
        }

        // Linked to the caller's token so either the caller or the ceiling can stop the request;
        // disposed when the method returns.
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(timeout);
        try
        {
            // If the caller cancels, the OperationCanceledException propagates as is; only when
            // the caller's token is untouched and the deadline fired does the filter turn it into
            // a TimeoutException. A 10 s timeout reads "within 10 seconds"; the format rounds, so
            // 1.6 s reads 2 seconds.
            return await _client.ListPromptsAsync(cancellationToken: deadline.Token);
        }
        catch (OperationCanceledException e) when (!ct.IsCancellationRequested && deadline.IsCancellationRequested)
        {
            // Our ceiling, not the caller's.
            throw new TimeoutException(
                $"The MCP server did not list its prompts within {timeout.TotalSeconds:0} seconds.", e);
        }
    }

    /// <summary>
    /// Gets a prompt from the connected MCP server.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// If <see cref="ConnectAsync(string, CancellationToken)"/> has not been called.
    /// </exception>
    public async Task<GetPromptResult> GetPromptAsync(
        string name,
        IReadOnlyDictionary<string, object?>? arguments,
        CancellationToken ct = default)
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
            return;
        }

        _disposed = true;
        // Interlocked.Exchange hands the client to one caller only, so concurrent disposals cannot
        // dispose it twice; _disposed is set first so IsConnected turns false at once.
        var client = Interlocked.Exchange(ref _client, null);
        if (client is not null)
        {
            try
            {
                await client.DisposeAsync();
            }
            catch (Exception ex)
            {
                // A failure while disposing is logged at debug level and swallowed, so
                // DisposeAsync does not throw from here.
                _logger.LogDebug(ex, "Error disposing MCP client");
            }
        }
    }
}
