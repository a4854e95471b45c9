/*
 * Alert data for JSON output that adds an optional list of sub-alerts to the heading and
 * paragraph. Divider serializes as true only when its stored flag is set and Particulars has at
 * least one item.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class AlertViewModel : AlertViewModelBase
    {
        private bool _Divider = true;

        public AlertViewModel()
        {
        }

        [JsonProperty("divider")]
        public bool Divider
        {
            // A null list makes Count null, so the comparison is false.
            get => _Divider && Particulars?.Count > 0;
            set => _Divider = value;
        }

        [JsonProperty("hasParticulars")]
        public bool HasParticulars => Particulars?.Count > 0;

        [JsonProperty("particulars")]
        public List<AlertViewModelBase> Particulars { get; set; }
    }
}
