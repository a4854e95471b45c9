/*
 * Records a status code at a point in time under a long id; MonitorViewId and its MonitorView
 * navigation point to a MessageView.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MonitorViewStatusHistory
{
    public long MonitorViewStatusHistoryId { get; set; }

    public int MonitorViewId { get; set; }

    public int StatusCode { get; set; }

    public DateTime DateTime { get; set; }

    public virtual MessageView MonitorView { get; set; } = null!;
}
