/*
 * Maps XML rooted at a Root element through XmlSerializer along the chain Root, Stages, Stage,
 * Components, Component, Properties. The repeated Stage and Component elements fill lists that
 * start empty, so a document with none of them yields an empty list instead of null.
 */
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Actions
{
    [XmlRoot(ElementName = "Root")]
    public class ReceivePipeLineDataConfig
    {
        public Stages Stages { get; set; }
    }

    [XmlRoot(ElementName = "Stages")]
    public class Stages
    {
        [XmlElement(ElementName = "Stage")]
        public List<Stage> stages { get; set; } = new List<Stage>();
    }

    [XmlRoot(ElementName = "Stage")]
    public class Stage
    {
        public Components Components { get; set; }
    }

    [XmlRoot(ElementName = "Components")]
    public class Components
    {
        [XmlElement(ElementName = "Component")]
        public List<Component> components { get; set; } = new List<Component>();
    }

    [XmlRoot(ElementName = "Component")]
    public class Component
    {
        public Properties Properties { get; set; }
    }

    [XmlRoot(ElementName = "Properties")]
    public class Properties
    {
        /// <summary>
        /// Keeps each child of Properties as a raw XElement, whatever its element name.
        /// </summary>
        [XmlAnyElement]
        public List<XElement> properties { get; set; }
    }
}
