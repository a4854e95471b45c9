using System.Collections.Generic;

namespace Gallerel.Libraries.Core;

/// <summary>
/// An aggregated flow between an inside integration service and a neighbour.
/// <see cref="InsideSends"/> is true when the inside service sends to the neighbour,
/// false when it receives from it. Each <c>(MtId, ServiceId)</c> row in
/// <see cref="Relations"/> pairs a message type with a neighbour service.
/// </summary>
public sealed record C4ILNeighbourFlow(
    int InsideServiceId,
    bool InsideSends,
    IReadOnlyList<(int From, int To)> Relations);
