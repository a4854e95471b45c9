using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms;

/// <summary>
/// Light version of the user class
/// </summary>
[XmlRoot(ElementName = "User")]
public class LightUser : AlarmBaseClass
{
    /// <summary>
    /// Database identification
    /// </summary>
    public int UserId { get; set; }

    /// <summary>
    /// The name of the user 
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Description of the user
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// The mail address associated with the user 
    /// </summary>
    public string MailAddress { get; set; }
}
