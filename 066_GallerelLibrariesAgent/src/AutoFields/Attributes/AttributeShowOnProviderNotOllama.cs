using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>Shows a field only when the selected AI provider is NOT Ollama.</summary>
    public class AttributeShowOnProviderNotOllama : IAttribute
    {
        /// <summary>
        /// Gets or sets if required.
        /// </summary>
        public bool required { get; set; } = true;

        public AttributeShowOnProviderNotOllama()
        {
            // This uses strict !== against a quoted literal, so the match is case-sensitive.
            this.ngShow = "$data.AiDiagnostics.Provider !== 'Ollama'";
        }

        public string ngShow { get; set; }
    }
}
