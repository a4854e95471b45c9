/*
 * Empty subclass of UnionTypeBase closed over SourceType; it adds no members.
 */
namespace Gallerel.Agent.LogFileParser.DataPipelines;

using Gallerel.Libraries.Agent.Abstractions;

public class LogUnionType : UnionTypeBase<SourceType>
{
}
