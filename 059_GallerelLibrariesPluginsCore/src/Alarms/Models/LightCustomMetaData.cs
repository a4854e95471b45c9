/*
 * Custom metadata in alarm payloads, with its data type and its values. As the XML root it is
 * written as a CustomField element.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Models
{
    [Serializable]
    [XmlRoot(ElementName = "CustomField")]
    public class LightCustomMetaData : AlarmBaseClass
    {
        public int CustomMetaDataId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
        public LightCustomMetaDataType DataType { get; set; }

        [XmlArrayItem("CustomValue")]
        public List<LightCustomValue> CustomValues { get; set; }
    }

    public enum LightCustomMetaDataType
    {
        TextField,
        TextArea,
        Link,
        Select,
        MultiSelect,
        CheckBox,
        Table,
        Attachment,
        DateTime,
        Date,
        Markdown,
        MermaidDiagram,
        Number,
        /// <summary>
        /// Members count up from TextField at 0 to Number at 12. Image is fixed at 14, so
        /// SharedFile is 15 and ItemLink is 16.
        /// </summary>
        Image = 14,
        SharedFile,
        ItemLink
    }
}
