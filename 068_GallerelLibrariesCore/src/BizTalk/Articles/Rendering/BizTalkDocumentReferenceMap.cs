/*
 * Keeps three lookup tables that tie building-block artifacts, receive ports and routes to page
 * slugs, so generated pages can link to each other. The Add methods fill the tables and the lookup
 * methods read them back. The lookups return null, or one shared empty list for routes, when
 * nothing was registered, so a renderer can fall back to plain text. Building-block and
 * entry-point slugs overwrite on re-registration, while integration articles pile up per route.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System;
using System.Collections.Generic;

/// <summary>
/// The in-memory <see cref="IBizTalkDocumentReferences"/>: a slug registry for Building Block,
/// Entry Point and Integration Articles.
/// </summary>
public sealed class BizTalkDocumentReferenceMap : IBizTalkDocumentReferences
{
    /// <summary>
    /// The key joins the kind's type code, a colon and the artifact name, compared
    /// case-insensitively, so "Orders" and "orders" of the same kind share one slug.
    /// </summary>
    private readonly Dictionary<string, string> blockSlugs = new(StringComparer.OrdinalIgnoreCase); // "code:name" -> slug
    private readonly Dictionary<string, string> entryPointSlugs = new(StringComparer.OrdinalIgnoreCase); // receive port -> slug
    /// <summary>
    /// Unlike the other two maps, route ids compare case-sensitively; each pair holds the slug as
    /// Key and the title as Value.
    /// </summary>
    private readonly Dictionary<string, List<KeyValuePair<string, string>>> integrationsByRoute = new(StringComparer.Ordinal); // route id -> [slug | title]
    /// <summary>
    /// One instance is returned for every unknown route, so a miss allocates nothing.
    /// </summary>
    private static readonly IReadOnlyList<KeyValuePair<string, string>> Empty = new List<KeyValuePair<string, string>>();

    /// <summary>Registers a BizTalk Building Block Article. A null/empty name or slug is ignored.</summary>
    public void AddBuildingBlock(BizTalkBuildingBlockKind kind, string artifactName, string slug)
    {
        if (string.IsNullOrEmpty(artifactName) || string.IsNullOrEmpty(slug))
        {
            return;
        }
        // A second registration for the same kind and name replaces the earlier slug.
        this.blockSlugs[BizTalkGenerationKeys.TypeCode(kind) + ":" + artifactName] = slug;
    }

    /// <summary>
    /// Registers a BizTalk Entry Point Article, keyed by receive port name. A null/empty name or slug
    /// is ignored.
    /// </summary>
    public void AddEntryPoint(string receivePortName, string slug)
    {
        if (string.IsNullOrEmpty(receivePortName) || string.IsNullOrEmpty(slug))
        {
            return;
        }
        this.entryPointSlugs[receivePortName] = slug;
    }

    /// <summary>
    /// Registers an Integration Article against every route it implements. <paramref name="routeIds"/>
    /// are <see cref="BizTalkRouteModel.Id"/> values; null/empty ids and duplicates are ignored.
    /// </summary>
    public void AddIntegrationArticle(string slug, string title, IEnumerable<string> routeIds)
    {
        if (string.IsNullOrEmpty(slug) || routeIds == null)
        {
            return;
        }
        foreach (string routeId in routeIds)
        {
            if (string.IsNullOrEmpty(routeId))
            {
                continue;
            }
            // A route's list is created when its first article arrives.
            if (!this.integrationsByRoute.TryGetValue(routeId, out List<KeyValuePair<string, string>> list))
            {
                list = new List<KeyValuePair<string, string>>();
                this.integrationsByRoute[routeId] = list;
            }
            // Slugs are compared case-insensitively per route, so listing a route twice or
            // registering an article again adds no entry, and the first title stays.
            if (list.Exists(a => string.Equals(a.Key, slug, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            // A null title falls back to the slug, but an empty title is stored as given.
            list.Add(new KeyValuePair<string, string>(slug, title ?? slug));
        }
    }

    /// <summary>Slug of the Building Block Article for <paramref name="kind"/>/<paramref name="artifactName"/>, or null.</summary>
    public string BuildingBlockSlug(BizTalkBuildingBlockKind kind, string artifactName)
    {
        return !string.IsNullOrEmpty(artifactName) && this.blockSlugs.TryGetValue(BizTalkGenerationKeys.TypeCode(kind) + ":" + artifactName, out string slug) ? slug : null;
    }

    /// <summary>Slug of the Entry Point Article for this receive port, or null.</summary>
    public string EntryPointArticleSlug(string receivePortName)
    {
        return !string.IsNullOrEmpty(receivePortName) && this.entryPointSlugs.TryGetValue(receivePortName, out string slug) ? slug : null;
    }

    /// <summary>The Article(s) documenting a route, in registration order; empty when nothing implements it.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> IntegrationArticlesForRoute(string routeId)
    {
        // The live list is returned, not a copy, so an article registered later also appears in a
        // list already handed out.
        return routeId != null && this.integrationsByRoute.TryGetValue(routeId, out List<KeyValuePair<string, string>> list) ? list : Empty;
    }
}
