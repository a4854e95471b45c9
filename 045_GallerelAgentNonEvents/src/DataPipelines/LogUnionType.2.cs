/*
 * Declares a log union type over SourceType with no members of its own.
 */
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.NonEvents.DataPipelines;

public class LogUnionType : UnionTypeBase<SourceType>;
