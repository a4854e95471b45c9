/*
 * Rule for one named service: expected operational, admin and config states, plus event code and
 * domain. The config state, event code and domain are each paired with an Operators value. Only
 * those operators are nullable; the state fields always have a value.
 */
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class DataPowerServiceRuleSpecific
    {
        public string Name { get; set; }
        public DpStatusObjectStatusOpState OpState { get; set; }
        public DpStatusObjectStatusAdminState AdminState { get; set; }
        public Operators? ConfigStateOperator { get; set; }
        public DpObjectStatusConfigState ConfigState { get; set; }
        public Operators? EventCodeOperator { get; set; }
        public string EventCode { get; set; }
        public Operators? DomainOperator { get; set; }
        public string Domain { get; set; }
    }
}
