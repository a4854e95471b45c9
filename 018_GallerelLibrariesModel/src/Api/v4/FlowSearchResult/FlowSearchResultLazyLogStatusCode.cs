namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult;

/// <summary>
/// Result contract / DTO for LazyGroupByLogStatusCode
/// </summary>
public partial class FlowSearchResultLazyLogStatusCode
{
    /// <summary>
    /// Pairs a log agent value id with a status.
    /// </summary>
    public int LogAgentValueId { get; set; }
    public long LogStatus { get; set; }
}
