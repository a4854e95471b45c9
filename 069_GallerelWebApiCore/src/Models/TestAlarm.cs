/*
 * Pairs an Alarm with a MonitorStatusCode, exposed under lowercase property names.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Models
{
    public class TestAlarm
    {
        public Alarm alarm { get; set; }

        public MonitorStatusCode status { get; set; }
    }
}
