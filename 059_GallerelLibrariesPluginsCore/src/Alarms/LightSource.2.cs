using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms;

/// <summary>
/// Light version of the source object
/// </summary>
[Serializable]
[XmlRoot(ElementName = "Source")]
public class LightSource : AlarmBaseClass
{
    /// <summary>
    /// Id of the selected source
    /// </summary>
    public int SourceId { get; set; }

    /// <summary>
    /// Name of the source
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Description of the source
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// The server that the source runs on
    /// </summary>
    public string Server { get; set; }

    /// <summary>
    /// Source Environment like TEST, PRODUCTION or TRAINING.
    /// </summary>
    public string Environment { get; set; }

    /// <summary>
    /// The source version
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Website
    /// </summary>
    public string WebSite { get; set; }
}
