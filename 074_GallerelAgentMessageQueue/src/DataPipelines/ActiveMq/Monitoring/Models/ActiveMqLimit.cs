/*
 * Integer warning and error thresholds; base for the time-limit model.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

public class ActiveMqLimit
{
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }
}
