using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms;

/// <summary>
/// Light version of the monitor view
/// </summary>
[Serializable]
[XmlRoot(ElementName = "MonitorView")]
public class LightMonitorView : AlarmBaseClass
{
    /// <summary>
    /// Id of the selected monitor view
    /// </summary>
    public int MonitorViewId { get; set; }

    /// <summary>
    /// Name of the monitor view
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Description of the monitor view
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Website
    /// </summary>
    public string WebSite { get; set; }

    /// <summary>
    /// Status code, is one of the values: OK, WARNING, ERROR, INACTIVATED or RETIRED
    /// </summary>
    public LightMonitorStatusCode StatusCode { get; set; }

    /// <summary>
    /// Number of monitored resources
    /// </summary>
    public int NumberOfMonitoredResources { get; set; }

    /// <summary>
    /// List of monitored integrations
    /// </summary>
    [XmlArrayItem("Integration")]
    public List<LightIntegration> Integrations { get; set; }

    /// <summary>
    /// List of changed resources connected to the monitor view
    /// </summary>
    [XmlArrayItem("Resource")]
    public List<LightResource> ChangedResources { get; set; }

    /// <summary>
    /// List of users
    /// </summary>
    [XmlIgnore]
    public List<LightUser> Users { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public LightMonitorView()
    {
        // ChangedResources starts empty so callers can add to it without a null check.
        // Integrations and Users are not initialised here and stay null until set, so guard them
        // before use. Users is also marked XmlIgnore, so it never appears in the XML form and
        // comes back null after an XML round trip.
        this.ChangedResources = [];
    }
}
