/*
 * Application data carried in alarm payloads. It is written as an Application element when
 * serialized as the XML root, and under the property name when nested.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "Application")]
    public class LightApplication : AlarmBaseClass
    {
        public int ApplicationId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }
    }
}
