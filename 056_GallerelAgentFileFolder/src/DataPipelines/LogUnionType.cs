using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.FileFolder.DataPipelines;

/// <summary>Marker union type for log-harvester data pipelines.</summary>
public class LogUnionType : UnionTypeBase<SourceType>;
