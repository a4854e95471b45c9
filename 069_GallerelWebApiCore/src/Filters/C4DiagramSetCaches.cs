/*
 * Holds the three key prefixes for diagram set lists, single sets and the set security service.
 * Invalidate hands each prefix in turn to the cache's Invalidate extension, so one call covers all
 * three.
 */
using LazyCache;

using Gallerel.Libraries.Core.Extensions;

namespace Gallerel.WebAPICore.Filters;

/// <summary>
/// Single source of truth for the C4 diagram set cache key prefixes.
/// </summary>
public static class C4DiagramSetCaches
{
  public const string ListKeyStart = "C4DiagramSets_List_";
  public const string GetKeyStart = "C4DiagramSets_Get_";
  public const string SecurityKeyStart = "C4DiagramSetSecurityService_";

  public static void Invalidate(IAppCache cache)
  {
    cache.Invalidate(ListKeyStart);
    cache.Invalidate(GetKeyStart);
    cache.Invalidate(SecurityKeyStart);
  }
}
