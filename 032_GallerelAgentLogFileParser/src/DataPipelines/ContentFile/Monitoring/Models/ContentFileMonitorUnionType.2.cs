/*
 * Message payload for content-file monitoring: collected data with its owning application, a
 * flag-only initial-collection marker, or a delete request.
 */
using Gallerel.Agent.LogFileParser.Settings;

namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;

public class ContentFileMonitorUnionType
{
    public ContentFileCollectedData CollectedData { get; set; }
    public Application Application { get; set; }

    public bool InitialCollectionComplete { get; set; }
    public bool Delete { get; set; }
}
