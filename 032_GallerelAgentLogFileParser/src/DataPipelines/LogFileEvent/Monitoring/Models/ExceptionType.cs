/*
 * Names categories of failure; members take implicit values from 0 in declaration order.
 */
namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;

public enum ExceptionType
{
    FileNotFound,
    AccessDenied,
    InvalidRegex,
    ParsingError,
    TimeoutError,
    UnknownError
}
