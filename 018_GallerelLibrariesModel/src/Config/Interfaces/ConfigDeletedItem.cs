/*
 * Adds an IsDeleted flag for soft deletion and re-declares GetItemId as abstract, so concrete
 * subclasses must still implement it.
 */
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.ComponentModel;

namespace Gallerel.Libraries.Model.Config.Interfaces
{
    [Serializable]
    public abstract class ConfigDeletedItem : ConfigCreatedChangedItem, IConfigCreatedChangedItem, IConfigDeletedItem
    {
        [DefaultValue(false)]
        public bool IsDeleted { get; set; }
        public abstract override int? GetItemId();
    }
}
