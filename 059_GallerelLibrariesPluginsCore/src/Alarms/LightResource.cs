/*
 * A monitored resource in alarm payloads, together with the objects that describe where it
 * belongs, its current status and its log text. As the XML root it is a Resource element.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "Resource")]
    public class LightResource : AlarmBaseClass
    {
        public int ResourceId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }

        /// <summary>
        /// Tags starts empty while CustomMetaDatas starts null, so a fresh resource writes only the
        /// Tags wrapper.
        /// </summary>
        [XmlArrayItem("Tag")]
        public List<LightTag> Tags { get; set; } = new List<LightTag>();
        public LightSource Source { get; set; }
        public LightCategory Category { get; set; }
        public LightApplication Application { get; set; }
        public LightMonitorStatusCode StatusCode { get; set; }
        public string LogText { get; set; }
        [XmlArrayItem("CustomMetaData")]
        public List<LightCustomMetaData> CustomMetaDatas { get; set; }
        public bool WasRemovedFromMonitorView { get; set; }
    }
}
