using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Base for items that record who created and last changed them.
/// </summary>
[Serializable]
public abstract class ConfigCreatedChangedItem : IConfigCreatedChangedItem
{
    /// <summary>
    /// Each subclass maps itself to its own id property; null means the item has no id yet.
    /// </summary>
    public abstract int? GetItemId();
    public abstract ConfigItemTypes GetConfigItemType();

    /// <summary>
    /// Created By
    /// </summary>
    public string CreatedBy { get; set; }

    /// <summary>
    /// Created Date
    /// </summary>
    public DateTime Created { get; set; }

    /// <summary>
    /// Changed By
    /// </summary>
    public string ChangedBy { get; set; }

    /// <summary>
    /// Changed Date
    /// </summary>
    public DateTime Changed { get; set; }

    /// <summary>
    /// RowVersion for Optimistic Concurrency Control
    /// </summary>
    public byte[] Timestamp { get; set; }
}
