/*
 * Builds resources for locations skipped by their schedule and passes file age checks on to
 * ILocationsService. The description is made from the location's own text, its folder and filter,
 * and its two thresholds, written as readable spans.
 */
using System.Text;

using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Extensions;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.FileFolder.Services;

public sealed class ResourceFactory(ILocationsService locationsService) : IResourceFactory
{
    /// <summary>
    /// An OK resource saying it was not evaluated, described by folder, filter and thresholds.
    /// </summary>
    public Resource CreateScheduledNotActiveResource(BaseLocationConfiguration location, int categoryId, string applicationName, string applicationDescription)
    {
        // The layout is an optional description with a dashed divider, then Folder, an optional
        // Filter, and the Warning and Error lines, each ending in a line break.
        var description = new StringBuilder();
        if (!string.IsNullOrWhiteSpace(location.Description))
        {
            description.AppendLine(location.Description);
            description.AppendLine("--------------");
        }

        description.AppendLine("Folder: " + location.Folder);
        if (!string.IsNullOrWhiteSpace(location.Filter))
        {
            description.AppendLine("Filter: " + location.Filter);
        }

        description.AppendLine("Warning time span: " + Readable(location.WarningTimeSpan));
        description.AppendLine("Error time span: " + Readable(location.ErrorTimeSpan));

        return new Resource
        {
            Name = location.Name,
            Description = description.ToString(),
            CategoryId = categoryId,
            ApplicationId = location.ApplicationId,
            Application = applicationName,
            ApplicationDescription = applicationDescription,
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = "Not evaluated due to scheduling"
        };
    }

    /// <summary>
    /// Same rule as ILocationsService: a file dated at or before allowedDate counts as old.
    /// </summary>
    public bool IsFileOld(DateTime fileDate, DateTime allowedDate) => locationsService.IsFileOld(fileDate, allowedDate);

    /// <summary>
    /// Text that TimeSpan.TryParse accepts is shown through ToReadableString. Any other text is
    /// kept and marked, so "abc" gives "abc - NOTE INVALID".
    /// </summary>
    private static string Readable(string timeSpan) =>
        TimeSpan.TryParse(timeSpan, out var span) ? span.ToReadableString() : timeSpan + " - NOTE INVALID";
}
