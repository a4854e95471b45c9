using Newtonsoft.Json;

using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;


namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    /// <summary>
    /// Class PostgreSQL Configuration.
    /// Query should have the following layout:
    /// 
    /// SELECT NEXT_VALUE, Name from Logging.Logs
    /// ORDER BY NEXT_VALUE
    /// 
    /// NEXT_VALUE is a numeric value. It's used to identify the last record processed. The ID's should be sequential ints.
    /// 
    /// 
    /// </summary>
    public class PostgreSQLConfiguration : BaseConfiguration
    {
        /// <summary>
        /// The connection string to the postgresql server.
        /// Needs to be URL encoded if username or password contains special characters. More info can be found here:  <a href="https://github.com/neondatabase/postgresql-connector-for-visual-studio/issues/69#issuecomment-914164888"></a>
        /// </summary>
        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString ConnectionString { get; set; }

        /// <summary>
        /// The maximum number of rows that should be included in an entity. Max and default value is 10000. Query Limit setting is based on this value in max is present. 
        /// </summary>
        public int MaxRowsLimit { get; set; }

        /// <summary>
        /// Computed from MaxRowsLimit and kept out of the JSON file. It holds the text appended to
        /// the query, e.g. " LIMIT 500", so the leading space is needed.
        /// </summary>
        [JsonIgnore]
        internal string SqlLimit => $" LIMIT {ActualMaxNumberOfRows()}";

        /// <summary>
        /// Returns 10000 unless MaxRowsLimit lies between 1 and 9999. For example, 500 gives 500,
        /// while 0, a negative value or 20000 all give 10000.
        /// </summary>
        internal int ActualMaxNumberOfRows()
        {
            var limit = 10000;

            // UI Settings override 
            if (MaxRowsLimit > 0 && MaxRowsLimit < limit)
            {
                limit = MaxRowsLimit;
            }

            return limit;
        }
    }
}
