using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;


namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    /// <summary>
    /// Class SQLConfiguration.
    /// Query should have the following layout:
    /// SELECT NEXT_VALUE, Name from dbo.SomeView with (nolock) Implicitly the UI should add the following ORDER BY: ORDER BY NEXT_VALUE
    /// NEXT_VALUE is a numeric value. It's used to identify the last record processed. The ID's should be sequential ints.
    /// </summary>
    public class SQLConfiguration : BaseConfiguration
    {
        public string ConnectionString { get; set; }

        /// <summary>
        /// The maximum number of rows that should be included in an entity. Max and default value is 10000. Query Limit setting is based on this value in max is present. 
        /// </summary>
        public int MaxRowsLimit { get; set; }

        /// <summary>
        /// Unlike the PostgreSQL variant this is only the bare number, e.g. "250", with no keyword
        /// or leading space, and it is kept out of the JSON file.
        /// </summary>
        [JsonIgnore]
        internal string SqlLimit => $"{ActualMaxNumberOfRows()}";

        /// <summary>
        /// Returns 10000 unless MaxRowsLimit lies between 1 and 9999. For example, 250 gives 250,
        /// while 0 or 15000 give 10000.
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
