/*
 * Holds the settings for one Application Insights connection (a protected API key, an
 * instrumentation key and Kusto queries) and works out whether an API key is set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Data
{
    /// <summary>
    /// Azure Application Insight Configuration
    /// Contains Secrets
    /// </summary>
    public class ApplicationInsightConfiguration
    {
        /// <summary>
        /// Queries starts as an empty list, so items can be added right after construction.
        /// </summary>
        public ApplicationInsightConfiguration() => this.Queries = new List<KustoQuery>();

        public bool Enabled { get; set; }

        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString XApiKey { get; set; }
        public string InstrumentationKey { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Newtonsoft.Json skips this property; it is true whenever XApiKey, cast to string, is
        /// non-empty.
        /// </summary>
        [JsonIgnore]
        public bool HasKey
        {
            get
            {
                if (!string.IsNullOrEmpty((string)this.XApiKey) || (string)this.XApiKey == "HIDDENSECRET")
                    return true;

                return false;
            }
        }

        public List<KustoQuery> Queries { get; set; }
    }
}
