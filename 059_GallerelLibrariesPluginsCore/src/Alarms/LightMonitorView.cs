/*
 * A monitor view in alarm payloads, with its status, tags, integrations and the resources whose
 * state changed. As the XML root it is a MonitorView element.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "MonitorView")]
    public class LightMonitorView : AlarmBaseClass
    {
        public int MonitorViewId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }

        public LightMonitorStatusCode StatusCode { get; set; }

        [XmlArrayItem("Tag")]
        public List<LightTag> Tags { get; set; } = new List<LightTag>();
        public int NumberOfMonitoredResources { get; set; }

        [XmlArrayItem("Integration")]
        public List<LightIntegration> Integrations { get; set; }

        [XmlArrayItem("Resource")]
        public List<LightResource> ChangedResources { get; set; }
        /// <summary>
        /// XmlIgnore keeps users out of the XML that the XSLT path reads. It does not affect other
        /// serializers.
        /// </summary>
        [XmlIgnore]
        public List<LightUser> Users { get; set; }

        public LightMonitorView()
        {
            // Starts empty, like Tags, so a fresh view writes empty wrappers rather than none.
            // Integrations and Users start null.
            this.ChangedResources = new List<LightResource>();
        }
    }
}
