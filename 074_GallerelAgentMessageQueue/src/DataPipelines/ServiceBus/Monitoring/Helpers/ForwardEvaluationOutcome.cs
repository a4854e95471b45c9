/*
 * Defines a two-value outcome, Continue or Stop.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public enum ForwardEvaluationOutcome
{
    Continue,
    Stop
}
