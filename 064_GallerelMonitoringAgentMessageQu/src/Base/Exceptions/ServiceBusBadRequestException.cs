/*
 * Exception type with the three usual constructors, each forwarding its message and inner
 * exception to Exception.
 */
using System;

namespace Gallerel.MonitoringAgent.MessageQueue.Base.Exceptions;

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
