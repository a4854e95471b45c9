/*
 * Merges diagram connectors that join the same two nodes, in either direction, into one displayed
 * relation, and splits such merged relations back into one relationship per member. Fold joins
 * member labels and technology texts with the shared separator and, when directions differ,
 * prefixes each technology with a direction marker. Expand reads those separators and markers
 * back, so both methods must keep using these constants for a folded relation to survive a save.
 */
#nullable enable

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Pure between-pair fold of C4 flow connectors for the S7 box view. Group key = ordered node pair
/// <c>[min(A,B), max(A,B)]</c>; one pair → one relation, one pair → many relations (folded). Direction markers
/// in <see cref="C4FoldedRelation.Technology"/> render as <c>→ FTP; ← FileSPA; ↔ Service Bus</c>; a single
/// non-bidirectional member keeps its own direction, mixed directions inside the group force bidirectional.
/// </summary>
public static class C4FlowFold
{
    /// <summary>Separator between folded members (label and technology).</summary>
    public const string Separator = "; ";

    /// <summary>Technology marker: forward.</summary>
    public const string Forward = "→ ";

    /// <summary>Technology marker: backward.</summary>
    public const string Back = "← ";

    /// <summary>Technology marker: both.</summary>
    public const string Both = "↔ ";

    /// <summary>Technology placeholder when a member has no message type and no protocol.</summary>
    public const string NoTechnology = "-";

    /// <summary>
    /// Folds the supplied connectors into one entry per unordered node pair.
    /// </summary>
    /// <param name="connectors">Connectors in persisted (RelOrder) order.</param>
    /// <param name="labelOf">Per-connector display label.</param>
    /// <returns>Folded relations ordered by the lowest member RelOrder.</returns>
    public static IReadOnlyList<C4FoldedRelation> Fold(
        IEnumerable<C4DiagramConnectorModel> connectors,
        Func<C4DiagramConnectorModel, string> labelOf)
    {
        List<C4FoldedRelation> folded = [];

        // The input position is kept as an ordering key because the grouping key ignores
        // direction: A→B and B→A both land in group (A, B), smaller id first. Groups come out in
        // the order of their earliest member.
        var groups = connectors
            .Select((connector, index) => (Connector: connector, Index: index))
            .GroupBy(item => (
                Min: Math.Min(item.Connector.SourceC4DiagramNodeId, item.Connector.TargetC4DiagramNodeId),
                Max: Math.Max(item.Connector.SourceC4DiagramNodeId, item.Connector.TargetC4DiagramNodeId)))
            .OrderBy(group => group.Min(item => item.Index))
            .ToList();

        foreach (var group in groups)
        {
            // Members keep input order, so the first connector defines the forward direction of
            // the whole group.
            var members = group.OrderBy(item => item.Index).Select(item => item.Connector).ToList();
            var first = members[0];

            // A lone connector is not folded. It keeps its own bidirectional flag, and its
            // technology gets no marker and no placeholder when empty.
            if (members.Count == 1)
            {
                folded.Add(new C4FoldedRelation(first, members, false, first.IsBidirectional, labelOf(first),
                    C4FlowTechnologyText.Compose(first.Protocol, first.MessageTypeName)));
                continue;
            }

            // The group is one-way only when no member is bidirectional and every member starts at
            // the first member's source. Any reverse or bidirectional member makes the folded
            // relation bidirectional.
            var forwardOnly = members.Any(member => member.IsBidirectional || member.SourceC4DiagramNodeId != first.SourceC4DiagramNodeId) == false;
            var bidirectional = !forwardOnly;
            var technologyParts = members.Select(member =>
            {
                var technology = C4FlowTechnologyText.Compose(member.Protocol, member.MessageTypeName);
                // Empty technology becomes the placeholder so each member still fills one slot,
                // keeping labels and technologies aligned by position for Expand.
                technology = string.IsNullOrWhiteSpace(technology) ? NoTechnology : technology;

                if (!bidirectional)
                {
                    return technology;
                }

                if (member.IsBidirectional)
                {
                    return Both + technology;
                }

                // Example: A→B with protocol SFTP and type FTP, then B→A with protocol HTTP and no
                // type, gives "→ SFTP / FTP; ← HTTP" on a bidirectional relation.
                return member.SourceC4DiagramNodeId == first.SourceC4DiagramNodeId
                    ? Forward + technology
                    : Back + technology;
            });

            folded.Add(new C4FoldedRelation(first, members, true, bidirectional,
                string.Join(Separator, members.Select(labelOf)),
                string.Join(Separator, technologyParts)));
        }

        return [.. folded];
    }

    /// <summary>
    /// Expands folded (and directional) relationships back into one primitive connector per member — used when
    /// writing the diagram so each flow keeps its own Label/Protocol/MessageType (S1.E.6, REM-27).
    /// </summary>
    public static List<C4ImportRelationship> Expand(IEnumerable<C4ImportRelationship> relationships)
    {
        List<C4ImportRelationship> expanded = [];

        foreach (var relationship in relationships)
        {
            // A missing technology becomes one empty member, so it is passed through unchanged
            // below.
            var techMembers = (relationship.Technology ?? string.Empty)
                .Split(Separator)
                .Select(item => item.Trim())
                .ToArray();
            var hasMarker = techMembers.Any(HasMarker);

            // A single unmarked member is not a folded relation, so the original instance is kept
            // as is.
            if (techMembers.Length < 2 && !hasMarker)
            {
                expanded.Add(relationship);
                continue;
            }

            var labelMembers = (relationship.Label ?? string.Empty)
                .Split(Separator)
                .Select(label => label.Trim())
                .ToArray();

            for (var index = 0; index < techMembers.Length; index++)
            {
                var (technology, reversed, bidirectional) = Unmark(techMembers[index]);
                // With no marker anywhere, the relation's bidirectional flag applies to every
                // member. With markers, only ↔ members are bidirectional.
                bidirectional = bidirectional || (relationship.IsBidirectional && !hasMarker);

                // Example: source A, target B, label "Upload; Ack" and technology "→ SFTP / FTP; ←
                // HTTP" give A→B "SFTP / FTP" labelled Upload and B→A "HTTP" labelled Ack. A ←
                // member swaps the aliases and gets Forward direction. Labels are split per member
                // only when their count matches the technology members; otherwise each member gets
                // the whole label.
                expanded.Add(new C4ImportRelationship
                {
                    SourceAlias = reversed ? relationship.TargetAlias : relationship.SourceAlias,
                    TargetAlias = reversed ? relationship.SourceAlias : relationship.TargetAlias,
                    Label = labelMembers.Length == techMembers.Length ? labelMembers[index] : relationship.Label ?? string.Empty,
                    Technology = technology == NoTechnology ? string.Empty : technology,
                    IsBidirectional = bidirectional,
                    Direction = reversed || relationship.IsBidirectional ? C4RelationshipDirection.Forward : relationship.Direction,
                    RelOrder = relationship.RelOrder,
                    IsDashed = relationship.IsDashed
                });
            }
        }

        return expanded;
    }

    private static bool HasMarker(string item) =>
        item.StartsWith(Forward.Trim(), StringComparison.Ordinal)
        || item.StartsWith(Back.Trim(), StringComparison.Ordinal)
        || item.StartsWith(Both.Trim(), StringComparison.Ordinal);

    /// <summary>
    /// Checks ← before ↔ and →, comparing ordinally against the trimmed marker, and strips the
    /// marker and surrounding spaces. Text without a marker is returned as is and counts as
    /// forward.
    /// </summary>
    private static (string Technology, bool Reversed, bool Bidirectional) Unmark(string item)
    {
        if (item.StartsWith(Back.Trim(), StringComparison.Ordinal))
        {
            return (item[Back.Trim().Length..].Trim(), true, false);
        }

        if (item.StartsWith(Both.Trim(), StringComparison.Ordinal))
        {
            return (item[Both.Trim().Length..].Trim(), false, true);
        }

        return item.StartsWith(Forward.Trim(), StringComparison.Ordinal)
            ? (item[Forward.Trim().Length..].Trim(), false, false)
            : (item, false, false);
    }
}

/// <summary>
/// Folded relation: the first edge of a node pair plus all member edges, the resulting arrow header,
/// merged label and merged technology text.
/// </summary>
public sealed record C4FoldedRelation(
    C4DiagramConnectorModel First,
    IReadOnlyList<C4DiagramConnectorModel> Members,
    bool IsFolded,
    bool IsBidirectional,
    string Label,
    string Technology);
