/*
 * Service-wide rule holding one flag that says whether the deleted configuration state is
 * included.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class DataPowerServiceRule
    {
        public bool IncludeConfigStateDeleted { get; set; }
    }
}
