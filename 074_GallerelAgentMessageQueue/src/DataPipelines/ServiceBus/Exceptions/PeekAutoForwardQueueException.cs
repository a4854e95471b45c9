/*
 * A subtype of ServiceBusBadRequestException with the usual empty, message and message-with-inner
 * constructors, so any handler catching the base type also catches it.
 */
using System;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Exceptions;

public class PeekAutoForwardQueueException : ServiceBusBadRequestException
{
    public PeekAutoForwardQueueException()
    {
    }

    public PeekAutoForwardQueueException(string message) : base(message)
    {
    }

    public PeekAutoForwardQueueException(string message, Exception e) : base(message, e)
    {
    }
}
