/*
 * Category data carried in alarm payloads. It serializes to a Category element when it is the XML
 * root, with each property as a child element.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "Category")]
    public class LightCategory : AlarmBaseClass
    {
        public int CategoryId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
    }
}
