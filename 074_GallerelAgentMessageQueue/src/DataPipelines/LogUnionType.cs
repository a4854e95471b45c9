/*
 * Adds no members to UnionTypeBase<SourceType> and uses the base shape unchanged.
 */
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.MessageQueue.DataPipelines;

public class LogUnionType : UnionTypeBase<SourceType>
{
}
