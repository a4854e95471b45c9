using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Models;

/// <summary>
/// Minimalistic representation of a <cref see="CustomField"/>.
/// </summary>
[Serializable]
[XmlRoot(ElementName = "CustomField")] //Throughout Gallerel the CustomMetaData is a CustomField, we are only changing the name in the API (not the data format).
public class LightCustomMetaData : AlarmBaseClass
{
    /// <summary>
    /// Custom field identification
    /// </summary>
    public int CustomMetaDataId { get; set; }

    /// <summary>
    /// Custom field name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Custom field description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Website
    /// </summary>
    public string WebSite { get; set; }

    /// <summary>
    /// The Data Type for this Custom Field
    /// </summary>
    public LightCustomMetaDataType DataType { get; set; }

    /// <summary>
    /// The value for this Custom Field
    /// </summary>
    [XmlArrayItem("CustomValue")]
    public List<LightCustomValue> CustomValues { get; set; }
}
