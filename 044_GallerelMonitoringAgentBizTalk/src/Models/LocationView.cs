/*
 * Holds a name, an icon and a locations entry, all kept as plain strings.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public class LocationView
    {
        public string Name { get; set; }

        public string Icon { get; set; }

        public string Locations { get; set; }
    }
}
