using System.Collections.Generic;

namespace Gallerel.Libraries.Core;

/// <summary>
/// A single neighbour system and the aggregated per-message flows for its
/// boundary traffic.
/// </summary>
public sealed record C4ILNeighbourSystem(
    int SystemId,
    string SystemName,
    IReadOnlyList<C4ILNeighbourFlow> Flows);
