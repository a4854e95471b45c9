/*
 * JSON request body for saving certificate thresholds. The description arrives under the
 * 'certificateDescription' key rather than 'description'.
 */
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels
{
    public class SaveCertificateThresholdRequest
    {
        [JsonProperty("warningDays")]
        public int WarningDays { get; set; }

        [JsonProperty("errorDays")]
        public int ErrorDays { get; set; }

        [JsonProperty("certificateDescription")]
        public string Description { get; set; }

        [JsonProperty("isNew")]
        public bool IsNew { get; set; }
    }
}
