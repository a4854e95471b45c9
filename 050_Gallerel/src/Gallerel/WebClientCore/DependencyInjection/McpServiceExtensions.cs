/*
 * Registers the chat assistant's services on the host builder in one call, choosing an
 * authentication mode from whether an identity provider discovery endpoint is configured. That
 * single isOboEnabled flag picks the token provider, decides whether the three named HTTP clients
 * send the process's Windows credentials, and is stored in an AssistantAuthMode singleton. Chat
 * options are derived from McpSettingsModel, and the SignalR hub gets a raised receive limit.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Gallerel.ServiceDefaults.Constants;
using Gallerel.WebClientCore.Hubs;
using Gallerel.WebClientCore.Services.Mcp;
using Gallerel.WebClientCore.SettingsModel;

namespace Gallerel.WebClientCore.DependencyInjection;

/// <summary>
/// AI-chat services (MCP server client + AI Gateway + SignalR hub) for the
/// WebClient. When no identity provider discovery endpoint is configured the
/// HTTP clients authenticate with the default (Windows) credentials.
/// </summary>
public static class McpServiceExtensions
{
    /// <summary>
    /// Must run at startup before the app is built; it returns the same builder so calls can chain.
    /// </summary>
    public static IHostApplicationBuilder AddMcpChatServices(this IHostApplicationBuilder builder)
    {
        // A missing, empty or whitespace value makes isOboEnabled false, which switches every
        // client below to default Windows credentials.
        var identityProviderDiscoveryResource = builder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");
        var isOboEnabled = !string.IsNullOrWhiteSpace(identityProviderDiscoveryResource);

        var mcpHttpClientBuilder = builder.Services.AddHttpClient("McpServerClient", McpServerClient.Configure);
        if (!isOboEnabled)
        {
            // With an identity provider configured, the default primary handler is kept and no
            // credentials are attached here.
            mcpHttpClientBuilder.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { UseDefaultCredentials = true });
        }

        if (isOboEnabled)
        {
            // The scoped registration gives one instance per scope, while the no-op variant is one
            // shared instance.
            builder.Services.AddScoped<IMcpTokenProvider, DownstreamMcpTokenProvider>();
        }
        else
        {
            builder.Services.AddSingleton<IMcpTokenProvider, NoOpMcpTokenProvider>();
        }

        builder.Services.AddSingleton<AssistantWebApi>();
        builder.Services.AddSingleton<AssistantTokenRenewer>();
        builder.Services.AddSingleton<IChatClientFactory, AiGatewayChatClientFactory>();

        // Register the AI Gateway probe client.
        builder.Services.AddSingleton<AiGatewayCheckClient>();

        // AI Gateway client. Timeout is infinite because the streaming
        // chat endpoint can run for a long time.
        var aiGatewayHttpClientBuilder = builder.Services
            .AddHttpClient("AiGatewayClient", client =>
            {
                client.BaseAddress = ProjectConstants.WebApiCore.BaseAddressUri;
                client.Timeout = Timeout.InfiniteTimeSpan;
            });

        if (!isOboEnabled)
        {
            // UseProxy false sends requests directly instead of through the system proxy.
            aiGatewayHttpClientBuilder.ConfigurePrimaryHttpMessageHandler(() =>
                new HttpClientHandler { UseDefaultCredentials = true, UseProxy = false });
        }

        // Any retry or timeout handlers added by client defaults are removed, so a failed call
        // surfaces on its first attempt.
        aiGatewayHttpClientBuilder.RemoveAllResilienceHandlers(); // Fail fast.

        // AddMemoryCache only adds services that are not already registered, so a repeat call has
        // no effect.
        builder.Services.AddMemoryCache();

        // Bind ConversationIdleExpiry and MaxToolsPerRequest from McpSettings.
        builder.Services.AddOptions<AiChatOptions>()
            .Configure<IOptions<McpSettingsModel>>((options, mcp) =>
            {
                // This lambda runs when the options are first resolved; for example,
                // ConversationIdleExpiryMinutes of 30 becomes a 30-minute TimeSpan.
                options.ConversationIdleExpiry = TimeSpan.FromMinutes(mcp.Value.ConversationIdleExpiryMinutes);
                options.MaxToolsPerRequest = mcp.Value.MaxToolsPerRequest;
            });

        builder.Services.AddSingleton<IConversationStore, ConversationStore>();
        // The flag is captured once at startup, so a later configuration change does not switch
        // modes.
        builder.Services.AddSingleton(new AssistantAuthMode(isOboEnabled));
        builder.Services.AddScoped<IAiSettingsProvider, AiSettingsProvider>();

        var assistantWebApiClientBuilder = builder.Services
            .AddHttpClient("AssistantWebApiClient", client =>
            {
                client.BaseAddress = ProjectConstants.WebApiCore.BaseAddressUri;
                client.DefaultRequestHeaders.Add(HeaderNames.Accept, "application/json");
            });
        if (!isOboEnabled)
        {
            assistantWebApiClientBuilder.ConfigurePrimaryHttpMessageHandler(() =>
                new HttpClientHandler { UseDefaultCredentials = true, UseProxy = false });
        }

        builder.Services.AddSignalR()
            .AddHubOptions<McpChatHub>(hubOptions =>
            {
                // 8 * 1024 * 1024 is 8,388,608 bytes, well above SignalR's 32 KB default; larger
                // incoming messages are rejected.
                hubOptions.MaximumReceiveMessageSize = 8 * 1024 * 1024;
            });

        return builder;
    }
}
