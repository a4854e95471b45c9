using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ApplicationInsights.Query.Response
{
    /// <summary>
    /// Represents a column in a query response table.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// Gets or sets the column name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the column data type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// Represents a table in a query response.
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Gets or sets the table name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the columns in the table.
        /// </summary>
        [JsonProperty("columns")]
        public List<Column> Columns { get; set; }

        /// <summary>
        /// Gets or sets the rows in the table.
        /// </summary>
        [JsonProperty("rows")]
        public List<List<string>> Rows { get; set; }
    }

    /// <summary>
    /// Represents the primary result table in a query response.
    /// </summary>
    public class PrimaryResult
    {
        /// <summary>
        /// Gets or sets the list of tables in the query result.
        /// </summary>
        [JsonProperty("tables")]
        public List<Table> Tables { get; set; }
    }
}
