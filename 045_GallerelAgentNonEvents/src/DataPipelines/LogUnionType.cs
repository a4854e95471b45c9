using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.NonEvents.DataPipelines;

/// <summary>
/// Union type for selecting the log source type.
/// </summary>
public class LogUnionType : UnionTypeBase<SourceType>;
