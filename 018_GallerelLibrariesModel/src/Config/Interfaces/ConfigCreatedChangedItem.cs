/*
 * An abstract base holding who created and last changed an item, when, and a Timestamp byte array;
 * subclasses must supply the nullable item id and the config item type.
 */
using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config.Interfaces
{
    [Serializable]
    public abstract class ConfigCreatedChangedItem : IConfigCreatedChangedItem
    {
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }
        public DateTime Changed { get; set; }

        public byte[] Timestamp { get; set; }

        public abstract int? GetItemId();
        public abstract ConfigItemTypes GetConfigItemType();

    }
}
