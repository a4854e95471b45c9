/*
 * Registers the web client's assistant chat backend on the host builder: named HTTP clients for
 * the MCP server, the Web API and model health probing, along with a token provider, chat client
 * factory, conversation store, settings provider and SignalR hub. A single flag picks the
 * authentication style for both outgoing clients and is also registered as AssistantAuthMode, so
 * other services can read it. The flag is on when an identity-provider discovery endpoint is
 * configured, which selects bearer forwarding; otherwise the process's default credentials are
 * used. AiChatOptions is filled from McpSettingsModel when the options are first resolved.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

using Gallerel.ServiceDefaults;
using Gallerel.WebClientCore.Hubs;
using Gallerel.WebClientCore.SettingsModel;
using Gallerel.WebClientCore.Services.Mcp;

namespace Gallerel.WebClientCore.DependencyInjection;

public static class McpServiceExtensions
{
    /// <summary>
    /// Adds chat backend services (backend-owned MCP client,
    /// IChatClient factory, conversation store, SignalR hub).
    /// </summary>
    public static IHostApplicationBuilder AddMcpChatServices(this IHostApplicationBuilder builder)
    {
        // For example, any non-blank value under this key turns forwarding on, while a missing,
        // empty or whitespace-only value leaves it off.
        var useBearerForwarding = !string.IsNullOrWhiteSpace(
            builder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0"));

        var mcpServerClientBuilder = builder.Services.AddHttpClient("McpServerClient", client =>
        {
            client.BaseAddress = Constants.ProjectConstants.McpServer.BaseAddressUri;
            client.DefaultRequestHeaders.Add("X-Gallerel-Mcp-Client", "webclient");
        });

        if (!useBearerForwarding)
        {
            // Without forwarding, calls to the MCP server authenticate with the process's default
            // credentials instead of a bearer token.
            mcpServerClientBuilder.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                UseDefaultCredentials = true
            });
        }

        if (useBearerForwarding)
        {
            // Scoped, so each request scope gets its own instance; the no-op alternative below is
            // a singleton.
            builder.Services.AddScoped<IMcpTokenProvider, DownstreamMcpTokenProvider>();
        }
        else
        {
            // No bearer token to forward.
            builder.Services.AddSingleton<IMcpTokenProvider, NoOpMcpTokenProvider>();
        }

        builder.Services.AddSingleton<IChatClientFactory, ChatClientFactory>();
        builder.Services.AddHttpClient("ModelHealthProbeClient", client =>
        {
            // The infinite HttpClient timeout and the removed resilience handlers mean this client
            // adds no timeout or retry of its own, so any limit must come from the caller's
            // cancellation.
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        })
        .ConfigurePrimaryHttpMessageHandler(() => new System.Net.Http.SocketsHttpHandler
        {
            // SSRF safeguard: we never chase redirects.
            AllowAutoRedirect = false,
            UseCookies = false
        })
        .RemoveAllResilienceHandlers();
        builder.Services.AddSingleton<ModelHealthProbe>();
        builder.Services.AddMemoryCache();

        builder.Services.AddOptions<AiChatOptions>()
            .Configure<IOptions<McpSettingsModel>>((options, mcp) =>
            {
                // The minutes value is cast to long before conversion, so a setting of 30 gives a
                // 30-minute idle expiry.
                options.ConversationIdleExpiry = TimeSpan.FromMinutes((long)mcp.Value.ConversationIdleExpiryMinutes);
                options.MaxToolsPerRequest = mcp.Value.MaxToolsPerRequest;
            });

        builder.Services.AddSingleton<IConversationStore, ConversationStore>();
        builder.Services.AddSingleton<AssistantAuthMode>(new AssistantAuthMode(useBearerForwarding));

        builder.Services.AddScoped<IAiSettingsProvider, AiSettingsProvider>();

        var assistantWebApiClientBuilder = builder.Services.AddHttpClient("AssistantWebApiClient", client =>
        {
            client.BaseAddress = Constants.ProjectConstants.WebApiCore.BaseAddressUri;
            client.DefaultRequestHeaders.Add(HeaderNames.Accept, "application/json");
        });

        // The Web API client follows the same credential rule as the MCP client, and it also skips
        // any proxy.
        if (!useBearerForwarding)
        {
            assistantWebApiClientBuilder.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                UseDefaultCredentials = true,
                UseProxy = false
            });
        }

        // The receive limit works out to 8 * 1024 * 1024 = 8,388,608 bytes and applies only to
        // McpChatHub.
        builder.Services.AddSignalR().AddHubOptions<McpChatHub>(options =>
        {
            // 8 MB
            options.MaximumReceiveMessageSize = 8 * 1024 * 1024;
        });

        return builder;
    }
}
