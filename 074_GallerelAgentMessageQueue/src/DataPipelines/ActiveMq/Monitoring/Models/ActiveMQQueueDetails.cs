/*
 * Holds one browsed queue's names, evaluated message depth and minimum message timestamp.
 */
using System;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

public class ActiveMQQueueDetails
{
    public string DestinationName { get; set; }
    public DateTime MinTimestamp { get; set; }
    public string Name { get; set; }
    public int EvaluatedQueueDepth { get; set; }
}
