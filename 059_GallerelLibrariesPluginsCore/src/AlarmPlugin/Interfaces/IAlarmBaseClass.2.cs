using System.Text.Json;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.AlarmPlugin.Interfaces;

/// <summary>
/// Interface for AlarmBaseClass to standardize serialization methods across different alarm types.
/// Ensures consistent XML and JSON serialization capabilities for alarm data structures.
/// </summary>
public interface IAlarmBaseClass
{
    /// <summary>
    /// Serializes the alarm object instance to XML format.
    /// Used for file-based alarm distribution and integration with legacy systems.
    /// </summary>
    /// <returns>XML string representation of the alarm object</returns>
    string ToXml();
}
