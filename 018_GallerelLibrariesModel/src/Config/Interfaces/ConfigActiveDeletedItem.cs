/*
 * An abstract base adding an IsActive flag to the soft-deletion and audit fields it inherits.
 */
using Gallerel.Libraries.Model.Config.Types;
using System.ComponentModel;

namespace Gallerel.Libraries.Model.Config.Interfaces
{
    public abstract class ConfigActiveDeletedItem : ConfigDeletedItem, IConfigActiveDeletedItem
    {
        /// <summary>
        /// DefaultValue is only metadata, so a new instance still starts with IsActive false.
        /// </summary>
        [DefaultValue(true)]
        public bool IsActive { get; set; }
    }
}
