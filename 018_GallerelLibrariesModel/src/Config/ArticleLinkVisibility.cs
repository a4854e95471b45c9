/*
 * Decides whether a restricted caller sees a linked entity: Hides is true only when the caller is
 * restricted, the entity's kind is among HiddenKinds, and the (kind, id) pair is not readable. For
 * example, with kind 2 hidden and pair (2, 10) readable, entity 10 of kind 2 is shown, entity 11
 * of kind 2 is hidden, and any entity of kind 3 is shown. Unrestricted hides nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Security trimming predicate for the Documents module. A restricted caller has a set of hidden
/// linked-entity kinds and a set of readable entities; a linked entity of a hidden kind that is not
/// readable is hidden.
/// </summary>
public sealed class ArticleLinkVisibility
{
    private readonly HashSet<KeyValuePair<int, int>> _readableEntities;

    public ArticleLinkVisibility(bool restricted, IEnumerable<int> hiddenKinds, IEnumerable<KeyValuePair<int, int>> readableEntities)
    {
        Restricted = restricted;
        // Null becomes empty; duplicates are removed and the kinds are sorted into a private list,
        // so later changes to the caller's sequence have no effect.
        HiddenKinds = (hiddenKinds ?? Enumerable.Empty<int>()).Distinct().OrderBy(kind => kind).ToList();
        // Pairs match by both key and value; a null input gives an empty set.
        _readableEntities = new HashSet<KeyValuePair<int, int>>(readableEntities ?? Enumerable.Empty<KeyValuePair<int, int>>());
    }

    /// <summary>The caller is trimmed on at least one kind of linked entity.</summary>
    public bool Restricted { get; }

    /// <summary>
    /// Linked-entity kinds (ArticleLinkEntityType values) the caller is trimmed on.
    /// </summary>
    public IReadOnlyList<int> HiddenKinds { get; }

    /// <summary>The (entity type, entity id) pairs of the caller's readable entities.</summary>
    public IReadOnlyCollection<KeyValuePair<int, int>> ReadableEntities => _readableEntities;

    /// <summary>
    /// True when the caller is trimmed on the kind of the given linked entity and that entity is outside their readable set.
    /// </summary>
    public bool Hides(ArticleLinkEntityType entityType, int entityId) =>
        Restricted && HiddenKinds.Contains((byte)entityType) && !_readableEntities.Contains(new KeyValuePair<int, int>((byte)entityType, entityId));

    /// <summary>
    /// Pass-through for callers that are not trimmed: nothing is hidden.
    /// </summary>
    public static readonly ArticleLinkVisibility Unrestricted = new ArticleLinkVisibility(false, new List<int>(), new List<KeyValuePair<int, int>>());
}
