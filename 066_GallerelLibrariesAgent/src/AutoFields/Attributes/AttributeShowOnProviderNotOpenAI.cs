/*
 * Carries a required flag that defaults to true, plus a display condition that holds whenever
 * AiDiagnostics.Provider is anything other than OpenAI.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    public class AttributeShowOnProviderNotOpenAI: IAttribute
    {
        public bool required { get; set; } = true;

        public AttributeShowOnProviderNotOpenAI()
        {
            ngShow = "$data.AiDiagnostics.Provider !== 'OpenAI'";
        }

        public string ngShow { get; set; }
    }
}
