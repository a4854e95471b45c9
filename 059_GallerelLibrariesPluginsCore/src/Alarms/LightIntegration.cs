/*
 * An integration in alarm payloads, with its custom fields and custom metadata. As the XML root it
 * is an Integration element.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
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
        public int IntegrationId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }

        [XmlArrayItem("CustomField")]
        public List<LightCustomField> CustomFields { get; set; }

        /// <summary>
        /// Items are named CustomMetaData here, in place of the CustomField root name that
        /// LightCustomMetaData declares.
        /// </summary>
        [XmlArrayItem("CustomMetaData")]
        public List<LightCustomMetaData> CustomMetaDatas { get; set; }
    }
}
