/*
 * The base exception for Service Bus bad-request cases, with empty, message and message-with-inner
 * constructors that pass straight to Exception.
 */
using System;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Exceptions;

public class ServiceBusBadRequestException : Exception
{
    public ServiceBusBadRequestException()
    {
    }

    public ServiceBusBadRequestException(string message) : base(message)
    {
    }

    public ServiceBusBadRequestException(string message, Exception e) : base(message, e)
    {
    }
}
