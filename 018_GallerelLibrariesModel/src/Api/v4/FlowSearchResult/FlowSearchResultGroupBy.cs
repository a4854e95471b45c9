using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult;

/// <summary>
/// When GroupBy property is set on the Search object, the Service will represent Search results in this class type <see cref="Service.Search"/>
/// </summary>
public partial class FlowSearchResultGroupBy
{
    /// <summary>
    /// Number of this group in the result set.
    /// </summary>
    public long GroupNumber { get; set; }
    /// <summary>
    /// Group-by column values that identify this group, one per GroupBy entry, in the same order.
    /// </summary>
    public List<string> Values { get; set; }
    public List<FlowSearchResultGroupByEvent> Events { get; set; }
}
/// <summary>
/// GroupBy
/// </summary>
public partial class FlowSearchResultGroupByEvent : FlowSearchResultEvent
{
    /// <summary>
    /// Row number of the event within its group.
    /// </summary>
    public long GroupRowNumber { get; set; }
}
