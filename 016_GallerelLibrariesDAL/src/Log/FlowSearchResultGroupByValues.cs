using System;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Log
{
    /// <summary>
    /// This class is used when selecting information, using a "GROUP BY" statement for columns enabled for Group By selection, from Log_FlowSearch View.
    /// </summary>
    /// <seealso cref="System.Object" />
    internal class FlowSearchResultGroupByValues
    {
        /// <summary>
        /// Rows sharing a GroupNumber belong to one group, and RowNumber orders the rows within it.
        /// </summary>
        public long GroupNumber { get; set; }
        public int RowNumber { get; set; }

        /// <summary>
        /// Value0 to Value3 hold the values of up to four columns enabled for grouping.
        /// </summary>
        public string Value0 { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }

        public long? NumberOfEvents { get; set; }

        public DateTimeOffset? FirstLogDateTime { get; set; }
        public DateTimeOffset? LastLogDateTime { get; set; }

        public LogStatusCodeType? LogStatusCodeType { get; set; }

        /// <summary>
        /// The column fields are nullable because not every result row carries a column entry.
        /// </summary>
        public int? ColumnNumber { get; set; }

        public string ColumnValue { get; set; }

        public int? ColumnAmount { get; set; }
    }
}
