/*
 * Plain pair of status code and name, shaped like LightMonitorStatusCode but with no base class.
 */
namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    public class MonitorStatusCode
    {
        public MonitorStatusCode()
        {
        }

        public int StatusCode
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
    }
}
