/*
 * Extends the SourceType union base with two TimeSpan timing values and three nullable payload
 * slots: AI diagnostics, log file event and content file monitor data. Nothing here requires any
 * particular slot to be set.
 */
namespace Gallerel.Agent.LogFileParser.DataPipelines;

using System;

using Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;

public class MonitorUnionType : UnionTypeBase<SourceType>
{
    public TimeSpan ResourceUpdateInterval { get; set; }
    public TimeSpan TimeItTookToCreate { get; set; }

    public AIDiagnosticsUnionType? AIDiagnosticsType { get; set; }

    public LogFileEventMonitorUnionType? LogFileEventType { get; set; }
    public ContentFileMonitorUnionType? ContentFileType { get; set; }
}
