/*
 * Evaluation modes for settings. None is zero, so it is the default value.
 */
namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Settings;

public enum EvaluationType
{
    None,
    Fixed,
    Percent,
    ComesFirst
}
