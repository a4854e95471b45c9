/*
 * Uses one condition, diagnostics enabled with a provider other than Ollama, both to show a field
 * and to require it.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    public class AttributeShowRequiredOnAiEnabledAndNotOllama: IAttribute
    {
        public AttributeShowRequiredOnAiEnabledAndNotOllama()
        {
            ngShow = "$data.AiDiagnostics.Enabled && $data.AiDiagnostics.Provider !== 'Ollama'";
            // Sharing the string keeps the field required exactly when it is shown.
            ngRequired = ngShow;
        }

        public string ngShow { get; set; }
        public string ngRequired { get; set; }
    }
}
