namespace Gallerel.Agent.AzureLogicApps.DataAccess.TableTypes;

/// <summary>
/// Used for query parameters against stored procedure WorkflowRuns_SelectStatistics.
/// </summary>
public class WorkflowRunsStatisticsQueryParamsTableType
{
    internal Guid SubscriptionId { get; set; }
    internal Guid ResourceGroupId { get; set; }

    /// <summary>
    /// Names are joined with a comma and a space, for example ["a", "b"] gives "a, b"; an empty
    /// list gives an empty string.
    /// </summary>
    internal string WorkflowNames { get => string.Join(", ", this.Names.Select(a => a)); }
    internal List<string> Names
    {
        get; set;
    } = [];

    /// <summary>
    /// Gets or sets the date and time time for the newest item being fetched.
    /// Default is 01-01-0001 00:00:00.
    /// </summary>
    /// <value>The last clear date time UTC.</value>
    internal DateTime? LastClearDateTimeUTC { get; set; } = DateTime.MinValue;

    /// <summary>
    /// Gets the start time which is used when filtering by start time.
    /// If <see cref="LastClearDateTimeUTC"/> is set to <see cref="DateTime.MinValue"/> (01-01-0001 00:00:00) the value is ignored, using <see cref="LookBehindPeriodInMinutes"/> instead.
    /// </summary>
    /// <value>The start filter UTC.</value>
    internal DateTime StartTime
    {
        get
        {
            // Null and DateTime.MinValue both fall back to the look-behind window; for example 60
            // minutes gives the current UTC time minus one hour. The value is recomputed on every
            // read.
            return this.LastClearDateTimeUTC.HasValue && this.LastClearDateTimeUTC != DateTime.MinValue ? this.LastClearDateTimeUTC.Value
                : DateTime.UtcNow.AddMinutes(LookBehindPeriodInMinutes * -1);
        }
    }

    /// <summary>
    /// If <see cref="LastClearDateTimeUTC"/> is not set we need a look behind period of minutes to check for missing/old workflows.
    /// </summary>
    /// <value>The look behind period in minutes, used when <see cref="LastClearDateTimeUTC"/> is not set.</value>
    public int LookBehindPeriodInMinutes { get; set; }
}
