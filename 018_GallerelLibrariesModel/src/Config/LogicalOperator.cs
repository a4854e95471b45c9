/*
 * Describes a logical operator used in view and report filters: an id, a display name, the
 * operator keyword, a description and a display order. It identifies itself to the config base
 * class through LogicalOperatorId and the LogicalOperator type tag.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Logical operator used in filtering views and reports.
    /// </summary>
    [Serializable]
    public class LogicalOperator : ConfigCreatedChangedItem
    {
        /// <summary>
        /// Gets or set the id of the Logical Operator.
        /// </summary>
        public int LogicalOperatorId { get; set; }

        /// <summary>
        /// Gets or set the display Name of the Logical Operator.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or set the name of the Logical Operator.
        /// 
        /// Like: 'Like', 'NotLike'
        /// (Like: like '%VALUE%', 'NotLike': NOT like '%VALUE%'
        /// 
        /// Contains: 'Contains', 'NotContains'
        /// (Contains: CHARINDEX ('VALUE', VALUE) > 0), 'NotContains': CHARINDEX ('VALUE', VALUE) = 0)
        /// 
        /// Equality: 'Equals', 'NotEquals'
        /// (Equals: = 'VALUE', 'NotEquals': != 'VALUE'
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Gets or set the description of the Logical Operator.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or set the display order of the Logical Operator.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets type of ConfigItem.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // The same tag for every instance.
            return ConfigItemTypes.LogicalOperator;
        }

        /// <summary>
        /// Gets item Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // LogicalOperatorId is a non-nullable int, so this never returns null; an unset id
            // comes back as 0, unlike the nullable ids of the other config items here.
            return this.LogicalOperatorId;
        }
    }
}
