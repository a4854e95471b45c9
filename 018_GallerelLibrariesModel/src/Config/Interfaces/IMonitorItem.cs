namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Interface Monitor Item
/// </summary>
/// <seealso cref="IConfigDeletedItem" />
public interface IMonitorItem : IConfigDeletedItem
{
    /// <summary>
    /// Name of resource, <see cref="Integration"/>.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Description of Resource.
    /// </summary>
    string Description { get; set; }

    /// <summary>
    /// WebSite of Resource.
    /// </summary>
    string WebSite { get; set; }

    /// <summary>
    /// Custom Artifact Naming template for Message Types and Mapbased Message Types (names only).
    /// For example, using the wildcard {NAME} will replace it with the original Message Type name.
    /// </summary>
    string ArtifactRenaming { get; set; }
}
