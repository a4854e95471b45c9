/*
 * One custom-field value in alarm payloads, optionally linked to an item. It serializes as a
 * CustomValue element when it is the root, and a null ItemLink is omitted.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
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
        public LightItemLink ItemLink { get; set; }
    }
}
