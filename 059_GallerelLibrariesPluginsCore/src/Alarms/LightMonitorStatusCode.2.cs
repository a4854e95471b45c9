/*
 * Pairs a numeric monitor status code with its name and inherits ToXml from the alarm base.
 */
namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public class LightMonitorStatusCode : AlarmBaseClass
    {
        public LightMonitorStatusCode()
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
