using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Interface for configuration item that has "Created", "CreatedBy", "Changed" and "ChangedBy" properties. 
/// </summary>
/// <remarks>Used by <see cref="IntegrationItem">IntegrationItem</see> and <see cref="Contract">Contract</see> objects.</remarks>
public interface IConfigCreatedChangedItem : IConfigItem
{
    /// <summary>
    /// Is assigned by the system when maintained.
    /// </summary>
    string CreatedBy { get; set; }

    /// <summary>
    /// Is assigned by the system when maintained.
    /// </summary>
    DateTime Created { get; set; }

    /// <summary>
    /// Is assigned by the system when maintained.
    /// </summary>
    string? ChangedBy { get; set; }

    /// <summary>
    /// Is assigned by the system when maintained.
    /// </summary>
    DateTime Changed { get; set; }

    /// <summary>
    /// Is assigned by the system when maintained.
    /// </summary>
    byte[]? Timestamp { get; set; }
}
