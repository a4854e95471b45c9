using Newtonsoft.Json;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.Actions
{
    /// <summary>
    /// A configuration description
    /// Must map to the DTO Model Settings QueueManager
    /// </summary>
    public class QueueThresholdsConfigData
    {
        /*
        * The DTO (JSON object) sent from the Monitoring Agent includes the following properties:
        * 
        * description (description)
        * evaluationType (limit evaluationType)
        * warningTimeSpan (limit warningTimeSpan)
        * errorTimeSpan (limit errorTimeSpan)
        * warningLimit (limit warningLimit)
        * errorLimit (limit errorLimit)
        * warningQuota (limit warningQuota)
        * errorQuota (limit errorQuota)
        * 
        */

        /// <summary>
        /// Limit description
        /// JSON Property Name: description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Evaluation type used.Time,EvaluationType  and Quota
        /// JSON Property Name: evaluationType
        /// </summary>
        [JsonProperty("evaluationType")]
        public EvaluationType EvaluationType { get; set; }

        /// <summary>
        /// Limit warningTimeSpan
        /// JSON Property Name: warningTimeSpan
        /// </summary>
        [JsonProperty("warningTimeSpan")]
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// Limit errorTimeSpan
        /// JSON Property Name: errorTimeSpan
        /// </summary>
        [JsonProperty("errorTimeSpan")]
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Limit warningLimit
        /// JSON Property Name: warningLimit
        /// </summary>
        [JsonProperty("warningLimit")]
        public int WarningLimit { get; set; }

        /// <summary>
        /// Limit errorLimit
        /// JSON Property Name: errorLimit
        /// </summary>
        [JsonProperty("errorLimit")]
        public int ErrorLimit { get; set; }

        /// <summary>
        /// Limit warningQuota
        /// JSON Property Name: warningQuota
        /// </summary>
        [JsonProperty("warningQuota")]
        public int WarningQuota { get; set; }

        /// <summary>
        /// Limit errorQuota
        /// JSON Property Name: errorQuota
        /// </summary>
        [JsonProperty("errorQuota")]
        public int ErrorQuota { get; set; }
    }
}
