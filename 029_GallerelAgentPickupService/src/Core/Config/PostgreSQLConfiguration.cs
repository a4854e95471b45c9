#region

#endregion

using Newtonsoft.Json;

namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
///     Configuration for the PostgreSQL source.
/// </summary>
public class PostgreSQLConfiguration : LogSourceConfig
{
    /// <summary>
    ///     PostgreSQL Connectionstring, 
    /// </summary>
    public string ConnectionString { get; set; } = string.Empty;

    /// <summary>
    /// Maximum Number of rows to fetch in one query, 0 = default (10000). This is to prevent fetching too many rows at once and causing memory issues.
    /// If Identity Is provided, we will fetch rows based on the identity, otherwise we will fetch based on the maximum number of rows.
    /// </summary>
    public int MaxRowsLimit { get; set; } = 0;

    /// <summary>
    /// Gets the ActualMaxNumberOfRows.
    /// </summary>
    /// <returns></returns>
    internal int ActualMaxNumberOfRows()
    {
        // Only values from 1 to 9999 are used as given. Zero, negatives and anything of 10000 or
        // more fall back to 10000, so 50000 still gives 10000 rows.
        int defaultValue = 10000; // Default value if not specified

        if (MaxRowsLimit > 0 && MaxRowsLimit < defaultValue)
        {
            defaultValue = MaxRowsLimit; // Use the specified limit if it's greater than 0 and less than the default value
        }

        // The result is always between 1 and 10000.
        return defaultValue;
    }

    /// <summary>
    ///     SQL select string to fetch BLOB.
    /// </summary>
    [JsonIgnore]
    internal string SqlLimit => $" LIMIT {ActualMaxNumberOfRows()}";
}
