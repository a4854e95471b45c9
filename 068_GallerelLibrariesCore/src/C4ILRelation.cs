namespace Gallerel.Libraries.Core;

/// <summary>
/// A concrete relation between two integration services, with <c>BothWays</c> as a flag.
/// Nodes are named by service id.
/// </summary>
public sealed record C4ILRelation(int SourceId, int TargetId, bool BothWays);
