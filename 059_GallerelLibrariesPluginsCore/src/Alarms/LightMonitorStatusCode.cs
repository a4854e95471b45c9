/*
 * A numeric status with a name. It has no XmlRoot, so as a root element it keeps its class name.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public class LightMonitorStatusCode : AlarmBaseClass
    {
        public int StatusCode { get; set; }
        public string Name { get; set; }
    }
}
