using System.ComponentModel;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// A base class for items that can be active or inactive and deleted.
/// </summary>
public abstract class ConfigActiveDeletedItem : ConfigDeletedItem, IConfigActiveDeletedItem
{
    /// <summary>
    /// Whether the item is active or not.
    /// </summary>
    [DefaultValue(true)]
    public bool IsActive { get; set; }
}
