using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms;

/// <summary>
/// Light version of the resource
/// </summary>
[Serializable]
[XmlRoot(ElementName = "Resource")]
public class LightResource : AlarmBaseClass
{
    /// <summary>
    /// Id of the selected resource
    /// </summary>
    public int ResourceId { get; set; }

    /// <summary>
    /// Name of the resource
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Description of the resource
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Website
    /// </summary>
    public string WebSite { get; set; }

    /// <summary>
    /// The type of source the resource is monitoring
    /// </summary>
    public LightSource Source { get; set; }

    /// <summary>
    /// The category the resource belongs to
    /// </summary>
    public LightCategory Category { get; set; }

    /// <summary>
    /// The BizTalk application the resource belongs to
    /// </summary>
    public LightApplication Application { get; set; }

    /// <summary>
    /// Status code, is one of the values: OK, WARNING, ERROR, INACTIVATED or RETIRED
    /// </summary>
    public LightMonitorStatusCode StatusCode { get; set; }

    /// <summary>
    /// The current status including log text
    /// </summary>
    public string LogText { get; set; }

    /// <summary>
    /// If there are any customized metadata
    /// </summary>
    [XmlArrayItem("CustomMetaData")]
    public List<LightCustomMetaData>? CustomMetaDatas { get; set; }

    /// <summary>
    /// True if the resource was removed from the current monitor view
    /// </summary>
    public bool WasRemovedFromMonitorView { get; set; }
}
