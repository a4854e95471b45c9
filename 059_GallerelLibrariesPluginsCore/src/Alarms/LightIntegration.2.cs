/*
 * Integration entry in alarm payloads, serialized as an Integration element with nested
 * CustomField and CustomMetaData lists.
 */
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "Integration")]
    public class LightIntegration : AlarmBaseClass
    {
        public LightIntegration()
        {
        }

        public int IntegrationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
        /// <summary>
        /// The constructor creates neither list, so both stay null until assigned.
        /// </summary>
        [XmlArrayItem("CustomField")]
        public List<LightCustomField> CustomFields { get; set; }
        [XmlArrayItem("CustomMetaData")]
        public List<LightCustomMetaData> CustomMetaDatas { get; set; }

    }
}
