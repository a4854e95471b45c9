/*
 * Edit form state for failed-execution settings. It inherits warning and error time spans from
 * TimeSpanThreshold and adds trend evaluation and retry counts. The clear date-time is held both
 * as a value and as formatted text.
 */
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Base;
using System;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels
{
    public class FailedExecutionsEditViewModel : TimeSpanThreshold
    {
        public string Name { get; set; }

        public bool IsNew { get; set; }

        public bool IsSpecific { get; set; }

        public bool EnabledTrendErrorEvaluation { get; set; }

        #region PurgelFailedDateTime

        public bool EnableClearDateTime { get; set; }

        public string ClearDateTimeFormatted { get; set; }

        public DateTimeOffset ClearDateTime { get; set; }

        #endregion PurgelFailedDateTime

        public int NumberOfRetries { get; set; }

        public int TotalTimeForRetrying { get; set; }
    }
}
