/*
 * Single custom field value for alarm payloads, serialized as a CustomValue element carrying its
 * id, text, description, web site and value type.
 */
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "CustomValue")]
    public class LightCustomValue : AlarmBaseClass
    {
        public int CustomValueId { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
        public LightCustomFieldType ValueType { get; set; }
    }
}
