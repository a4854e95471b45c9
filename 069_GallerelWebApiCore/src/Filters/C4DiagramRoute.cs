/*
 * The "id" value wins when it parses; otherwise "diagramId" is tried, and diagramId is 0 whenever
 * false is returned.
 */
using Microsoft.AspNetCore.Routing;

namespace Gallerel.WebAPICore.Filters;

/// <summary>
/// Reads the C4 diagram id from the route, either as "id" or as "diagramId".
/// </summary>
internal static class C4DiagramRoute
{
  public static bool TryGetDiagramId(RouteData routeData, out int diagramId)
  {
    diagramId = 0;

    // Convert.ToString lets route values stored as strings or as numbers parse alike.
    if (routeData.Values.TryGetValue("id", out object? id) && int.TryParse(Convert.ToString(id), out diagramId))
    {
      return true;
    }

    return routeData.Values.TryGetValue("diagramId", out object? value) && int.TryParse(Convert.ToString(value), out diagramId);
  }
}
