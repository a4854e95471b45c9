/*
 * Alarm payload that is handed to plugins and serialized for stylesheet transformation.
 */
using Gallerel.Libraries.Plugins.Core.Alarms;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    public class AlarmObject : AlarmBaseClass
    {
        public AlarmObject()
        {
            // Starts with an empty list, so callers can add views without a null check.
            MonitorViews = new List<LightMonitorView>();
        }

        /// <summary>
        /// Each entry serializes as a MonitorView element.
        /// </summary>
        [XmlArrayItem("MonitorView")] 
        public List<LightMonitorView> MonitorViews { get; set; }
        
        public string Version { get; set; }
        public string Environment { get; set; }
        public string Customer { get; set; }
        public DateTime Created { get; set; }
        public string WebClientUrl { get; set; }
        public bool IsRecurring { get; set; }
        
        /// <summary>
        /// Left out of XML output only; Json.NET serialization does not honour this attribute.
        /// </summary>
        [XmlIgnore]
        public ProductStatus ProductStatus { get; set; }

    }
}
