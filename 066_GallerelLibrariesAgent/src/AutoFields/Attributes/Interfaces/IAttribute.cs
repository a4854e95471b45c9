using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces
{
    /// <summary>
    /// Represents a Attribute
    /// </summary>
    public class IAttribute
    {
    }
}
