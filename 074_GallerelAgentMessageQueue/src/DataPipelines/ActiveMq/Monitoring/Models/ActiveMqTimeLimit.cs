/*
 * Extends the count limits with warning and error age thresholds as TimeSpans.
 */
using System;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

public class ActiveMqTimeLimit : ActiveMqLimit
{
    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }
}
