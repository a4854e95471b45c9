using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Interface for "root" object that comes from the repositories, e.g. Integration, Service, Contract, MessageType, EndPoint and System.
/// </summary>
public interface IRepositoryItem : ICustomMetaDataItem
{
    /// <summary>
    /// Artifact Renaming filter for transport or messagetypes (names only).
    /// </summary>
    string? ArtifactRenaming { get; set; }

    /// <summary>
    /// Collection of <see cref="CustomField"/> objects that can be used.
    /// </summary>
    List<CustomField>? CustomFields { get; set; }

    /// <summary>
    /// Returns the type of the config item item.
    /// </summary>
    RepositoryTypes GetItemType();
}
