using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Execution;
using Gallerel.Libraries.Agent.Mapping;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;


namespace Gallerel.Agent.NonEvents.Services
{
    /// <summary>
    /// Record equality compares Events by list reference, so equal contents alone don't make groups
    /// equal.
    /// </summary>
    internal sealed record AckNakReportGroup(string Values, List<FlowSearchResultEvent> Events);
}
