/*
 * Adds a clear timestamp. DateTimeOffset.MinValue means none is set, so ClearTime is empty and
 * ClearTimeUTC reads just "UTC: ".
 */
using System;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels
{
    public class ClearModel : BaseViewModel
    {
        public string ClearTime { get { if (this.ClearDateTime == DateTimeOffset.MinValue) { return ""; } else { return this.ClearDateTime.ToString("u"); } } }
        public string ClearTimeUTC { get { return $"UTC: {this.ClearTime}"; } }

        public System.DateTimeOffset ClearDateTime { get; set; }
    }
}
