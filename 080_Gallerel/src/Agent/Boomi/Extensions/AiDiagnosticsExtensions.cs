using Microsoft.Extensions.AI;

using Gallerel.Agent.Boomi.BackgroundServices;
using Gallerel.Agent.Boomi.DataPipelines;
using Gallerel.Agent.Boomi.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.Boomi.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Extensions;

namespace Gallerel.Agent.Boomi.Extensions;

/// <summary>
/// Lets callers obtain the chat client of the configured provider without building one themselves.
/// </summary>
public interface IChatClientFactory
{
    IChatClient GetChatClient();
}

/// <summary>
/// Builds the chat client of the provider in the current AI diagnostics settings (Azure OpenAI,
/// OpenAI or Ollama) each time it is asked, so a changed provider applies without a restart.
/// </summary>
public class ChatClientFactory(IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor) : IChatClientFactory
{
    public IChatClient GetChatClient() => Create(settingsMonitor.CurrentValue);

    public static IChatClient Create(AiDiagnosticsSettingsModel settings)
    {
        switch (settings.Provider?.ToLowerInvariant() ?? "azure")
        {
            case "azure" or "azureopenai":
                if (string.IsNullOrEmpty(settings.Endpoint) || string.IsNullOrEmpty(settings.ApiKey))
                {
                    throw new InvalidOperationException("Azure OpenAI needs an endpoint and an API key");
                }

                return new Azure.AI.OpenAI.AzureOpenAIClient(new Uri(settings.Endpoint), new Azure.AzureKeyCredential(settings.ApiKey))
                    .GetChatClient(settings.DeploymentOrModel).AsIChatClient();
            case "openai":
                if (string.IsNullOrEmpty(settings.ApiKey))
                {
                    throw new InvalidOperationException("OpenAI needs an API key");
                }

                return new OpenAI.OpenAIClient(settings.ApiKey).GetChatClient(settings.DeploymentOrModel).AsIChatClient();
            case "ollama":
                if (string.IsNullOrEmpty(settings.Endpoint))
                {
                    throw new InvalidOperationException("Ollama needs an endpoint");
                }

                return new OllamaSharp.OllamaApiClient(new Uri(settings.Endpoint), settings.DeploymentOrModel ?? string.Empty);
            default:
                throw new NotSupportedException($"Provider '{settings.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");
        }
    }
}

public static class AiDiagnosticsExtensions
{
    /// <summary>
    /// Registers the AI diagnostics collector, its background service and processor, the shared
    /// result and the chat client factory.
    /// </summary>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        services.AddSingleton<IChatClientFactory, ChatClientFactory>();
        services.AddSingleton<AIDiagnosticsResult>();
        services.AddCollector<AiDiagnosticsMonitoringDataCollector, AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();
        services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

        return services;
    }
}
