/*
 * Carries one log record as an IBMMQLoggingUnionType payload plus a long event number, on top of
 * the union base keyed by SourceType.
 */
#nullable disable
namespace Gallerel.Agent.IBM.DataPipelines;

using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Models;
using Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// The Log union type.
/// </summary>
public class LogUnionType : UnionTypeBase<SourceType>
{
    public IBMMQLoggingUnionType IBMMQLoggingType { get; set; }
    public long EventNumber { get; set; }
}
