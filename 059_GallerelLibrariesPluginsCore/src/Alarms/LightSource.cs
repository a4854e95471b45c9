/*
 * The source system of a resource in alarm payloads, with its server, environment and version. As
 * the XML root it is a Source element.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "Source")]
    public class LightSource : AlarmBaseClass
    {
        public int SourceId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Server { get; set; }

        public string Environment { get; set; }

        public string Version { get; set; }
        public string WebSite { get; set; }
    }
}
