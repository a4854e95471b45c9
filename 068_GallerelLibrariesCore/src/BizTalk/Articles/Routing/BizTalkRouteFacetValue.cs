/*
 * Pairs one facet value with the number of routes that carry it, as a plain holder.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles.Routing;

/// <summary>
/// Facet value for the vocabulary read endpoints - a value and the number of routes matching it.
/// </summary>
public sealed class BizTalkRouteFacetValue
{
    public string? Value { get; set; }
    public int Count { get; set; }
}
