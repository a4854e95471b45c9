/*
 * Adds a soft-delete flag, false unless set, to the audited base and re-declares GetItemId
 * abstract so every concrete subclass must implement it.
 */
using System.ComponentModel;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Interfaces;

[Serializable]
public abstract class ConfigDeletedItem : ConfigCreatedChangedItem, IConfigDeletedItem
{
    public abstract override int? GetItemId();

    /// <summary>
    /// Deleted or not
    /// </summary>
    [DefaultValue(false)]
    public bool IsDeleted { get; set; }
}
