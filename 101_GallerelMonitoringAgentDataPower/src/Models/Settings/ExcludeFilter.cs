/*
 * Wraps a single filter string.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class ExcludeFilter
    {
        public string Filter { get; set; }
    }
}
