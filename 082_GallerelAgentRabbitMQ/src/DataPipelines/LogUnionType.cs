using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.RabbitMQ.DataPipelines;

/// <summary>
/// This class describes Log Union types
/// Used in data Processing and Sending
/// </summary>
public class LogUnionType : UnionTypeBase<SourceType>
{
}
