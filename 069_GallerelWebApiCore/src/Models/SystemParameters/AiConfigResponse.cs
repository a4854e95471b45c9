using System;
using System.Text.Json.Serialization;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.WebAPICore.Models.SystemParameters
{
    /// <summary>
    /// Response model for AI settings where the API key is never exposed.
    /// </summary>
    public class AiConfigResponse
    {
        /// <summary>
        /// Creates a response model from the stored AI config by stripping the API key.
        /// </summary>
        public static AiConfigResponse From(AiConfig config) =>
            new AiConfigResponse
            {
                Flags = config.Flags,
                Provider = config.Provider,
                Model = config.Model,
                Endpoint = config.Endpoint,
                DeploymentName = config.DeploymentName,
                ApiKeyConfigured = AiSettings.IsProtected(config.ApiKey),
                ReasoningEffort = config.ReasoningEffort,
                SystemPrompt = config.SystemPrompt,
                McpServerScope = config.McpServerScope
            };

        /// <summary>Whether the AI usage is switched on and is allowed to call AI features.</summary>
        public AiFlags Flags { get; set; } = new AiFlags();

        /// <summary>The AI provider to use.</summary>
        public string Provider { get; set; } = string.Empty;

        /// <summary>The model or deployment name to use.</summary>
        public string Model { get; set; } = string.Empty;

        /// <summary>The system prompt applied to all conversations.</summary>
        public string SystemPrompt { get; set; } = string.Empty;

        /// <summary>The built-in default system prompt, used when the user resets their prompt.</summary>
        public string DefaultSystemPrompt { get; set; } = "You are a specialized AI assistant for the Gallerel integration monitoring platform.\nYou help users understand their integrations, monitor views, sources, and system health.\nUse the available tools to query Gallerel data when answering questions.\nIf a question is not related to Gallerel or the available tools, politely explain that\nyou can only help with Gallerel-related tasks.\nAlways provide concise, helpful responses.";

        /// <summary>The Azure OpenAI endpoint URL.</summary>
        public string Endpoint { get; set; } = string.Empty;

        /// <summary>The Azure OpenAI deployment name.</summary>
        public string DeploymentName { get; set; } = string.Empty;

        /// <summary>Whether an API key has been configured.</summary>
        public bool ApiKeyConfigured { get; set; }

        /// <summary>The reasoning effort level.</summary>
        public string ReasoningEffort { get; set; }

        /// <summary>The MCP server scope ("ReadOnly" or "ReadWrite").</summary>
        public string McpServerScope { get; set; }
    }
}
