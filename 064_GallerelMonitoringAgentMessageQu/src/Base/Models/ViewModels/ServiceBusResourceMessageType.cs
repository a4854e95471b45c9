/*
 * Kinds of message list: active, dead-letter and scheduled.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;

public enum ServiceBusResourceMessageType
{
    Active,
    DeadLetter,
    Scheduled
}
