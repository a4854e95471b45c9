using Microsoft.Extensions.Options;

using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;


namespace Gallerel.Agent.NonEvents.Services
{
    /// <summary>
    /// Record equality compares Events by list reference, so equal contents alone don't make groups
    /// equal.
    /// </summary>
        /// <remarks>
    /// GroupValues are the group's separate values (Values joins them); EventCount and the two log
    /// times are the ones the Log API reported for the group, when it did.
    /// </remarks>
    internal sealed record AckNakReportGroup(
        string Values,
        List<FlowSearchResultEvent> Events,
        IReadOnlyList<string>? GroupValues = null,
        int? EventCount = null,
        DateTimeOffset? FirstLogDateTime = null,
        DateTimeOffset? LastLogDateTime = null);
}
