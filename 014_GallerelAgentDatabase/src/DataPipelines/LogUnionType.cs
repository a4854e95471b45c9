/*
 * Declares the "Log" message type as a union type over SourceType, adding no members of its own.
 */
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Database.DataPipelines;

[MessageType("Log", Description = "This type is currently not supported but is scaffolded for future implementation.")]
public class LogUnionType : UnionTypeBase<SourceType>
{
}
