/*
 * A tag with an id and a name. As the XML root it is a Tag element.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "Tag")]
    public class LightTag : AlarmBaseClass
    {
        public int TagId { get; set; }

        public string Name { get; set; }
    }
}
