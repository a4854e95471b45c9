using System;
using System.Collections.Generic;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult;

/// <summary>
///  Result contract / DTO for LazyGroupBy.
/// </summary>
public partial class FlowSearchResultLazyGroupBy
{
    /// <summary>
    /// Number of this group in the result.
    /// </summary>
    public long GroupNumber { get; set; }

    /// <summary>
    /// One or more group by columns!
    /// </summary>
    public List<string> Values { get; set; }

    /// <summary>
    /// Log times of the first and last events in the group. They bound the group's time span.
    /// </summary>
    public DateTimeOffset FirstLogDateTime { get; set; }

    public DateTimeOffset LastLogDateTime { get; set; }

    /// <summary>
    /// Total Number of events in the group
    /// </summary>
    public long NumberOfEvents { get; set; }

    /// <summary>
    /// Total number of events.
    /// </summary>
    public List<FlowSearchResultGroupByEvent> Events { get; set; }

    /// <summary>
    /// Status of the group as a whole.
    /// </summary>
    public LogStatusCodeType LogStatusCodeType { get; set; }
    public List<GroupSummary> GroupSummaries { get; set; }

}

/// <summary>
/// Represents a group for LazyGroupBy
/// </summary>
public class GroupSummary
{
    public int ColumnNumber { get; set; } = 0;
    /// <summary>
    /// Pairs of a distinct value and an int. UniqueValues may hold fewer entries than
    /// TotalNumberOfUniqueValues when NumberOfSearchFieldValues limits them.
    /// </summary>
    public List<ValueTuple<string,int>> UniqueValues { get; set; }
    public int TotalNumberOfUniqueValues { get; set; } = 0;
}
