/*
 * Holds the language-model provider settings. Provider, model and system prompt have defaults.
 * Endpoint, ApiKey and DeploymentName stay null unless they are set.
 */
namespace Gallerel.WebClientCore.Models.Mcp
{
    public sealed class LlmProviderOptions
    {
        /// <summary>
        /// The colon-separated key nests these settings under the same Mcp section that
        /// McpChatSettings names.
        /// </summary>
        public const string SectionName = "Mcp:Llm";

        public string Provider { get; set; } = "Ollama";

        public string Endpoint { get; set; }

        public string ApiKey { get; set; }

        public string Model { get; set; } = "llama3.2";

        public string DeploymentName { get; set; }

        public string SystemPrompt { get; set; } =
            "You are a specialized AI assistant for the Gallerel integration monitoring platform.\r\n" +
            "You help users understand their integrations, monitor views, sources, and system health.\r\n" +
            "Use the available tools to query Gallerel data when answering questions.\r\n" +
            "If a question is not related to Gallerel or the available tools, politely explain that\r\n" +
            "you can only help with Gallerel-related tasks.\r\n" +
            "Always provide concise, helpful responses.";
    }
}
