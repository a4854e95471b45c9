using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a filter condition
    /// </summary>
    [Serializable()]
    public class FieldExpression
    {
        #region Properties	

        /// <summary>
        /// Gets or sets the filter id.
        /// </summary>
        /// <value>The filter id.</value>
        public int FilterId { get; set; }

        /// <summary>
        /// Gets or sets the search field.
        /// </summary>
        /// <value>The search field.</value>
        public SearchFieldConfiguration SearchField { get; set; }

        /// <summary>
        /// Gets or sets the logical operator.
        /// </summary>
        /// <value>The logical operator.</value>
        public LogicalOperator LogicOperator { get; set; }

        /// <summary>
        /// Gets or sets the mathematical operator.
        /// </summary>
        /// <value>The mathematical operator.</value>
        public MathematicalOperator MathOperator { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        #endregion
    }

    /// <summary>
    /// Equality uses FilterId only. Expressions with different fields or values but the same id are
    /// treated as duplicates.
    /// </summary>
    public class FieldExpressionComparer : global::System.Collections.Generic.IEqualityComparer<FieldExpression>
    {
        /// <summary>
        /// Implements the IEqualityComparer Equals method. We simply check if the items are equal </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(FieldExpression x, FieldExpression y)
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
        public int GetHashCode(FieldExpression obj)
        {
            // The id is a non-nullable int, so an unset id of 0 makes every unsaved expression
            // collide.
            return obj.FilterId.GetHashCode();
        }

    }
}
