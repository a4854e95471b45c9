using Gallerel.Libraries.Agent.Dtos.Mustache;

namespace Gallerel.Libraries.Agent.Dtos.Mustache.Interfaces;

/// <summary>
/// Represents a IField
/// </summary>
public interface IField
{
    /// <summary>
    /// Gets or sets the field name.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the field description.
    /// </summary>
    string Description { get; set; }

    /// <summary>
    /// Gets or sets the field type, e.g., string, number.
    /// </summary>
    string Type { get; set; }

}
