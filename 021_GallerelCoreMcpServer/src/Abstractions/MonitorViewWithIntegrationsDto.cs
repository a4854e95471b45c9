#nullable enable
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Abstractions
{
    /// <summary>
    /// A monitoring view with all its linked integrations.
    /// </summary>
    /// <param name="Id">Gets the surrogate key for the monitoring view.</param>
    /// <param name="Name">Gets the name of the monitoring view.</param>
    /// <param name="Type">Gets the normalized view type: <c>0</c> for custom, <c>1</c> for tag-filtered, <c>2</c> for unlinked service groups, <c>3</c> for default "All integrations".</param>
    /// <param name="CreatedUtc">Gets the timestamp when the view was created. The value is <c>null</c> when the underlying entity predates auditing.</param>
    /// <param name="Integrations">Gets the integrations linked to the view.</param>
    public record MonitorViewWithIntegrationsDto(
        int Id,
        string Name,
        int Type,
        DateTime? CreatedUtc,
        IReadOnlyList<IntegrationInViewDto> Integrations);
}
