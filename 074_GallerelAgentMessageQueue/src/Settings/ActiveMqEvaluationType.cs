/*
 * Unlike EvaluationType, ActiveMQ offers only None and Fixed.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public enum ActiveMqEvaluationType
{
    None,
    Fixed
}
