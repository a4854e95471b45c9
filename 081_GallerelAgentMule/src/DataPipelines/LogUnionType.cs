using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Mule.DataPipelines;

/// <summary>
/// Represents a log union type.
/// Inherits from <see cref="UnionTypeBase{T}"/> using <see cref="SourceType"/> as the generic type parameter.
/// </summary>
public class LogUnionType : UnionTypeBase<SourceType>
{
}
