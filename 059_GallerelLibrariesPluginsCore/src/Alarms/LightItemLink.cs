/*
 * A reference from a custom value to an item, with its repository type, path and state flags.
 * Unlike the other light models, it does not derive from AlarmBaseClass.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    [Serializable]
    [XmlRoot(ElementName = "ItemLink")]
    public class LightItemLink
    {
        public string RepositoryType { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsDeleted { get; set; }
        public bool Exists { get; set; }
    }
}
