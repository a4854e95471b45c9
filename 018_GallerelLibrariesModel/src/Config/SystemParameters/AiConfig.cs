using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Well-known AI provider identifiers.
    /// </summary>
    public static class AiProviders
    {
        /// <summary>Ollama — local or community cloud (ollama.com, OpenAI wire protocol).</summary>
        public const string Ollama = "Ollama";

        /// <summary>OpenAI — api.openai.com with API key.</summary>
        public const string OpenAI = "OpenAI";

        /// <summary>Azure OpenAI — Azure-hosted OpenAI.</summary>
        public const string AzureOpenAI = "AzureOpenAI";

        /// <summary>OpenAI-compatible — any server that speaks the OpenAI wire protocol.</summary>
        public const string OpenAICompatible = "OpenAICompatible";

        /// <summary>All accepted provider identifiers.</summary>
        public static readonly IReadOnlyList<string> All = new[]
        {
            Ollama,
            OpenAI,
            AzureOpenAI,
            OpenAICompatible
        };
    }

    /// <summary>
    /// Allowed values for <see cref="AiConfig.ReasoningEffort"/>.
    /// </summary>
    public static class AiReasoningEfforts
    {
        /// <summary>No reasoning effort — the model does not reason.</summary>
        public const string None = "None";

        /// <summary>Low reasoning effort.</summary>
        public const string Low = "Low";

        /// <summary>Medium reasoning effort.</summary>
        public const string Medium = "Medium";

        /// <summary>High reasoning effort.</summary>
        public const string High = "High";

        /// <summary>Extra high reasoning effort.</summary>
        public const string ExtraHigh = "ExtraHigh";

        /// <summary>All accepted values.</summary>
        public static readonly IReadOnlyList<string> All = new[]
        {
            None,
            Low,
            Medium,
            High,
            ExtraHigh
        };
    }

    /// <summary>
    /// Model for the AI system parameters.
    /// </summary>
    public sealed class AiConfig
    {
        /// <summary>Recommended default system prompt for Gallerel AI agents.</summary>
        public const string DefaultSystemPrompt =
            "You are a specialized AI assistant for the Gallerel integration monitoring platform." + "\n" +
            "You help users understand their integrations, monitor views, sources, and system health." + "\n" +
            "Use the available tools to query Gallerel data when answering questions." + "\n" +
            "If a question is not related to Gallerel or the available tools, politely explain that" + "\n" +
            "you can only help with Gallerel-related tasks." + "\n" +
            "Always provide concise, helpful responses.";

        /// <summary>
        /// AI provider used by Gallerel. One of the <see cref="AiProviders"/> values; defaults to Ollama.
        /// </summary>
        public string Provider { get; set; } = AiProviders.Ollama;

        /// <summary>Model name, for example <c>llama3.2</c>, <c>gpt-4o</c>, <c>gpt-oss:20b</c>.</summary>
        public string Model { get; set; } = "llama3.2";

        /// <summary>
        /// Base endpoint URL for the provider. Defaults to local Ollama.
        /// </summary>
        public string Endpoint { get; set; } = "http://localhost:11434";

        /// <summary>Optional deployment name.</summary>
        public string DeploymentName { get; set; }

        /// <summary>Optional API key. Null for local Ollama.</summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Reasoning effort for reasoning-capable models: None, Low, Medium, High, or ExtraHigh.
        /// Null means "not set".
        /// </summary>
        public string ReasoningEffort { get; set; }

        /// <summary>
        /// Shared MCP Server <c>ScopeId</c> the agent should use.
        /// </summary>
        public string McpServerScope { get; set; }

        /// <summary>Flags (feature toggles) read from the system parameter document.</summary>
        public AiFlags Flags { get; set; } = new AiFlags();

        /// <summary>
        /// System prompt prepended to every AI chat exchange. Customize this to tailor AI behavior for your organization.
        /// </summary>
        public string SystemPrompt { get; set; } = DefaultSystemPrompt;

        /// <summary>
        /// Unknown fields from the JSON document. Preserved on round-trip.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Extra { get; set; }
    }

    /// <summary>
    /// Feature flags surfaced under the AI system parameter.
    /// </summary>
    public sealed class AiFlags
    {
        /// <summary>Enables the MCP Chat experience backed by MCP Servers and MCP Server Scopes.</summary>
        public bool EnableMcpChat { get; set; }

        /// <summary>Enables AI assistance on Header Diagrams.</summary>
        public bool EnableDiagramAiAssistance { get; set; }

        /// <summary>Enables AI for BizTalk.</summary>
        public bool EnableAiForBizTalk { get; set; }
    }
}
