/*
 * XML-serializable custom field for alarm payloads, written as a CustomField element with its
 * values nested as CustomValue items.
 */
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
        /// Not initialized here, so it is null until assigned.
        /// </summary>
        [XmlArrayItem("CustomValue")]
        public List<LightCustomValue> CustomValues { get; set; }
    }
}
