/*
 * Wraps one file's collected data with its owning Application and two flags that the processor
 * reads to tell a completion marker or deletion request from a normal result.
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
