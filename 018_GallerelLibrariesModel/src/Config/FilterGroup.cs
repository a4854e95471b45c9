using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a group of filter conditions
    /// </summary>
    public class FilterGroup : ConfigCreatedChangedItem
    {
        #region Constructor(s)
        /// <summary>
        /// Filters and FilterGroups start as null, not as empty lists, so callers must check for
        /// null before iterating.
        /// </summary>
        public FilterGroup()
        {
        }
        #endregion

        #region Properties	

        /// <summary>
        /// Gets or sets the filter group id.
        /// </summary>
        /// <value>The filter group id.</value>
        public int? FilterGroupId { get; set; }

        /// <summary>
        /// Gets or sets the logical operator (AND, XOR, OR)
        /// </summary>
        /// <value>The logical operator.</value>
        public int LogicalOperatorId { get; set; }

        /// <summary>
        /// Gets or sets the View Id. (ONLY one can be set: MessageView, MapView,...)
        /// </summary>
        /// <value>The message view id.</value>
        [Newtonsoft.Json.JsonIgnore]
        public int? MessageViewId { get; set; }

        /// <summary>
        /// Gets or sets the map id. (ONLY one can be set: MessageView, MapView,...)
        /// </summary>
        /// <value>The map id (Map ID from Gallerel.Storage.Map table).</value>
        [Newtonsoft.Json.JsonIgnore]
        public int? MapId { get; set; }

        /// <summary>
        /// Indicates that this group is a post filter group
        /// </summary>
        public bool IsPostGroup { get; set; }

        /// <summary>
        /// Only used when this filter group is a sub-filter-group
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int? ParentFilterGroupId { get; set; }

        /// <summary>
        /// Gets or sets the filter group DisplayOrder
        /// </summary>
        /// <value>The FilterGroup DisplayOrder.</value>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets the Restriction Type for this filter group
        /// </summary>
        /// <value>The Restriction Type.</value>
        public RestrictionType RestrictionType { get; set; }

        /// <summary>
        /// Gets or sets the filters.
        /// </summary>
        /// <value>The filters.</value>
        public List<Filter> Filters { get; set; }

        /// <summary>
        /// Gets or sets the sub filter groups.
        /// </summary>
        /// <value>The sub filter groups.</value>
        public List<FilterGroup> FilterGroups { get; set; }

        #endregion

        /// <summary>
        /// Null until the group has been saved.
        /// </summary>
        public override int? GetItemId()
        {
            return this.FilterGroupId;
        }

        /// <summary>
        /// Tells generic config handling that this item is a FilterGroup.
        /// </summary>
        public override ConfigItemTypes GetConfigItemType() { return ConfigItemTypes.FilterGroup; }

    }

    /// <summary>
    /// Equality uses only FilterGroupId. Unsaved groups, including nested sub-groups, are equal to
    /// each other when the ids are null.
    /// </summary>
    public class FilterGroupComparer : global::System.Collections.Generic.IEqualityComparer<FilterGroup>
    {
        /// <summary>
        /// Implements the IEqualityComparer Equals method. We simply check if the items are equal </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(FilterGroup x, FilterGroup y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x == null || y == null)
                return false;

            //Check whether Ids are equal 
            return x.FilterGroupId == y.FilterGroupId;
        }


        /// <summary>
        /// Implements the IEqualityComparer GetHashCode method. We need to use the id since we want to solve same item references saved in different collections
        /// </summary>
        /// <param name="obj">The object to hash</param>
        /// <returns></returns>
        public int GetHashCode(FilterGroup obj)
        {
            // A null id hashes to 0, the same as a stored id of 0.
            return obj.FilterGroupId.GetHashCode();
        }
    }
}
