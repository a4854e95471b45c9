using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a filter condition
    /// </summary>
    public class Filter : ConfigCreatedChangedItem
    {
        #region Constructor(s)
        /// <summary>
        /// Not marked Serializable, unlike FieldExpression, although the base class may still allow
        /// it.
        /// </summary>
        public Filter()
        {
        }
        #endregion

        #region Properties	

        /// <summary>
        /// Gets or sets the filter id.
        /// </summary>
        /// <value>The filter id.</value>
        public int? FilterId { get; set; }

        /// <summary>
        /// Gets or sets the search field ID.
        /// </summary>
        /// <value>The search field.</value>
        public int? SearchFieldId { get; set; }

        /// <summary>
        /// Gets or sets the Event Detail ID.
        /// </summary>
        /// <value>The Event Detail ID</value>
        public int? EventDetailId { get; set; }

        /// <summary>
        /// Gets or sets the Event Comment ID.
        /// </summary>
        /// <value>The Event Comment ID</value>
        public int? EventCommentId { get; set; }

        /// <summary>
        /// Gets or sets the Resource Detail ID.
        /// </summary>
        /// <value>The Resource Detail ID</value>
        public int? ResourceDetailId { get; set; }

        /// <summary>
        /// Gets or sets the Mapify Field ID.
        /// </summary>
        /// <value>The Mapify Field ID</value>
        public int? MapifyFieldId { get; set; }
        public int? CustomMetaDataId { get; set; }

        /// <summary>
        /// Filter type
        /// </summary>
        public FilterType FilterType { get; set; }

        /// <summary>
        /// Gets or sets the logical operator.
        /// </summary>
        /// <value>The logical operator.</value>
        public int LogicalOperatorId { get; set; }

        /// <summary>
        /// Gets or sets the mathematical operator.
        /// </summary>
        /// <value>The mathematical operator.</value>
        public int MathematicalOperatorId { get; set; }

        /// <summary>
        /// The operator that joins this filter's post-group. Zero when it is not set.
        /// </summary>
        public int PostGroupOperatorId { get; set; }

        /// <summary>
        /// Gets or sets the filter group id
        /// </summary>
        /// <value>The filter group id.</value>
        [Newtonsoft.Json.JsonIgnore]
        public int FilterGroupId { get; set; }

        /// <summary>
        /// Gets or sets the filter DisplayOrder
        /// </summary>
        /// <value>The Filter DisplayOrder.</value>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the place holder.
        /// </summary>
        /// <value>The place holder.</value>
        public string Placeholder { get; set; }

        #endregion

        /// <summary>
        /// Null until the filter has been saved.
        /// </summary>
        public override int? GetItemId()
        {
            return this.FilterId;
        }

        /// <summary>
        /// Tells generic config handling that this item is a Filter.
        /// </summary>
        public override ConfigItemTypes GetConfigItemType() { return ConfigItemTypes.Filter; }
    }

    /// <summary>
    /// Equality uses only FilterId. Unsaved filters (null id) are all equal, so set operations
    /// collapse them into one.
    /// </summary>
    public class FilterComparer : global::System.Collections.Generic.IEqualityComparer<Filter>
    {
        /// <summary>
        /// Implements the IEqualityComparer Equals method. We simply check if the items are equal </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(Filter x, Filter y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x == null || y == null)
                return false;

            //Check whether Ids are equal 
            return x.FilterId == y.FilterId;
        }

        /// <summary>
        /// Implements the IEqualityComparer GetHashCode method. We need to use the id since we want to solve same item references saved in different collections
        /// </summary>
        /// <param name="obj">The object to hash</param>
        /// <returns></returns>
        public int GetHashCode(Filter obj)
        {
            // A null id hashes to 0, the same as a stored id of 0.
            return obj.FilterId.GetHashCode();
        }
    }
}
