/*
 * A custom field in alarm payloads, with its value type and its values. As the XML root it is a
 * CustomField element.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "CustomField")]
    public class LightCustomField : AlarmBaseClass
    {
        public int CustomFieldId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
        public LightCustomFieldType ValueType { get; set; }

        /// <summary>
        /// Each value is written as a CustomValue element inside a CustomValues wrapper. A null
        /// list writes no element at all.
        /// </summary>
        [XmlArrayItem("CustomValue")]
        public List<LightCustomValue> CustomValues { get; set; }
    }
}
