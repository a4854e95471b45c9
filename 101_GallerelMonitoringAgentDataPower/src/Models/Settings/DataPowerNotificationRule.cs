/*
 * A notification rule inherits warning and error limits and time spans from TimeLimit. It adds
 * filters on severity, event code, domain, text and type. Event code and domain each pair a string
 * with a nullable Operators value.
 */
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class DataPowerNotificationRule : TimeLimit
    {
        public string DisplayName { get; set; }
        public string WarningLogText { get; set; }
        public string ErrorLogText { get; set; }
        public DpNotificationSeverity? Severity { get; set; }
        public Operators? EventCodeOperator { get; set; }
        public string EventCode { get; set; }
        public Operators? DomainOperator { get; set; }
        public string Domain { get; set; }
        public string Text { get; set; }
        public int? Type { get; set; }
    }
}
