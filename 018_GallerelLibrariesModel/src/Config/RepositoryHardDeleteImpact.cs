/*
 * Defines the preview shown before a source system is permanently deleted: a root impact object
 * holding five lists, plus the row types that fill them. Items names each row that is removed,
 * Entities each article link that is purged or detached, Effects the counted collateral rows,
 * Views the message views that lose filter values, and Bpms the business processes whose
 * milestones are hollowed. Every list starts empty rather than null, so a new impact can be
 * appended to at once. The types only carry data and compute nothing; the portal reads this shape
 * to render its gate-and-preview dialog.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// REC-002 hard-delete preview: the consequences of hard-deleting a Repository (source system)
/// <em>and everything attached to it</em>. AL-392 made it a full purge: alongside the source system
/// and its consuming applications the CASCADE deletes the source system's resources, their monitor
/// agents and every derived row (custom metadata, auto-healing, monitor views, exclusions, health
/// status, monitor checks, snapshots, analytics). Any article that links to a source system or to any
/// of its resources symbolically detaches in the same transaction. Mirrors
/// <see cref="HardDeleteImpact"/> (Categories) so the portal can render the same gate-and-preview
/// dialog.
/// </summary>
[Serializable]
public class RepositoryHardDeleteImpact
{
    /// <summary>
    /// Rows being permanently removed - the full attached portfolio (AL-392): the source system
    /// itself plus its consuming applications (junction rows) and every resource attached beneath it
    /// (the resource rows and their monitor agents; resource-side custom metadata, auto-healing rows,
    /// monitor views, exclusions, health-status and monitor rows are summarised in
    /// <see cref="Effects"/>).
    /// </summary>
    public List<RepositoryHardDeleteItem> Items { get; set; } = [];

    /// <summary>
    /// Articles whose links would be severed by the delete - each detaches from the restored source
    /// system and from that of each of its resources (AL-392: symbolic detach).
    /// </summary>
    public List<RepositoryHardDeleteEntity> Entities { get; set; } = [];

    /// <summary>
    /// Rows that will be silently removed with the permanently deleted entities.
    /// </summary>
    public List<RepositoryHardDeleteEffect> Effects { get; set; } = [];

    /// <summary>
    /// MessageViews that would become empty or holed by the resource-light updates the portal applies
    /// during the delete.
    /// </summary>
    public List<RepositoryHardDeleteView> Views { get; set; } = [];

    /// <summary>
    /// Business Processes whose milestones would be hollowed out (handed to Gallerel) by the
    /// resource-light updates the portal applies during the delete.
    /// </summary>
    public List<RepositoryHardDeleteBpm> Bpms { get; set; } = [];
}

/// <summary>
/// One source system in the hard delete (AL-392: the deleted source system itself and each consuming
/// application).
/// </summary>
[Serializable]
public class RepositoryHardDeleteItem
{
    /// <summary>
    /// Id of the removed row; whether it is a source system, a consuming application or a resource
    /// follows from Reason.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Display name of the removed row, shown next to its Reason.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Why this row is being deleted: "source system" for the requested system, "consuming
    /// application" for each application bound to it, "resource of &lt;source system&gt;" for the
    /// resources beneath it.
    /// </summary>
    public string Reason { get; set; }
}

/// <summary>
/// One article affected by the hard delete - an article linking to the deleted source system or to
/// any of its resources (AL-392).
/// </summary>
[Serializable]
public class RepositoryHardDeleteEntity
{
    /// <summary>
    /// What actually happens to the link row when the delete commits.
    /// </summary>
    public const byte PurgedWithIt = 2;

    /// <summary>
    /// The other value Effect is documented to take; compare Effect against these constants rather
    /// than against literal bytes.
    /// </summary>
    public const byte Detached = 3;

    /// <summary>
    /// Entity type and id carried with this article link row, using the same ArticleLinkEntityType
    /// values as article link rows.
    /// </summary>
    public ArticleLinkEntityType EntityType { get; set; }

    public int EntityId { get; set; }

    /// <summary>
    /// Article title.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// <see cref="PurgedWithIt"/> or <see cref="Detached"/> (AL-392).
    /// </summary>
    public byte Effect { get; set; }
}

/// <summary>
/// One kind of collateral effect counted for the hard delete (table and count).
/// </summary>
[Serializable]
public class RepositoryHardDeleteEffect
{
    /// <summary>
    /// Effect and What are free-form labels describing one kind of collateral removal; they are not
    /// tied to an enum.
    /// </summary>
    public string Effect { get; set; }

    public string What { get; set; }

    /// <summary>
    /// Number of rows of this kind removed together with the deleted entities.
    /// </summary>
    public int Count { get; set; }
}

/// <summary>
/// One MessageView affected by the hard delete - hollowed (a resource-matching filter removed) or
/// emptied outright.
/// </summary>
[Serializable]
public class RepositoryHardDeleteView
{
    /// <summary>
    /// Id of the affected message view. For example, a view filtering on three applications, two of
    /// which belong to the deleted system, reports Loses 2 and Keeps 1.
    /// </summary>
    public int MessageViewId { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// The view's MessageViewType, reported alongside its name; Dimension is Main or Inbound only
    /// when the whole view empties.
    /// </summary>
    public MessageViewType MessageViewType { get; set; }

    /// <summary>
    /// View already in the trash. Hollows are applied to it too (unbounded, running before the
    /// destroy - REC-222) so the delete can never leave it referencing a missing row.
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Main or Inbound when the view loses its only resource-matching filter and empties outright;
    /// otherwise the dimension/section that was hollowed (a derived view - the name can overlap):
    /// Category, Application, Transport, or an apps CVDV of Section&lt;n&gt; / Ports&lt;n&gt;.
    /// </summary>
    public string Dimension { get; set; }

    /// <summary>
    /// Filter values removed from the view.
    /// </summary>
    public int Loses { get; set; }

    /// <summary>
    /// Values left untouched because they belong to a system that is not being deleted.
    /// </summary>
    public int Keeps { get; set; }

    /// <summary>
    /// The hollow empties the last shared value of a port, widening the section to every resource.
    /// </summary>
    public bool Widens { get; set; }
}

/// <summary>
/// One Business Process affected by the hard delete - its milestones would be hollowed out (handed
/// to Gallerel) when the cascade nulls the resource references they use.
/// </summary>
[Serializable]
public class RepositoryHardDeleteBpm
{
    /// <summary>
    /// Id of the affected business process; IsDeleted, Blocks and the Entity fields describe how
    /// the cascade touches it.
    /// </summary>
    public int BPMId { get; set; }

    /// <summary>
    /// Process name for the dialog; EntityName separately names the milestone that is hollowed out.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// BPM already in the trash. The cascade hollows it too (whatever the driving milestone allows),
    /// keeping the trash consistent (REC-223).
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// EntityType of the (first) milestone that would be hollowed out; default (0) when no milestone
    /// but the trigger names a resource. Undefined when the BPM is itself emptied.
    /// </summary>
    public ArticleLinkEntityType EntityType { get; set; }

    /// <summary>
    /// EntityId of the (first) milestone that would be hollowed out; 0 when no milestone but the
    /// trigger names a resource. Undefined when the BPM is itself emptied.
    /// </summary>
    public int EntityId { get; set; }

    /// <summary>
    /// Name of the (first) milestone that would be hollowed out; empty when the BPM is itself
    /// emptied.
    /// </summary>
    public string EntityName { get; set; }

    /// <summary>
    /// True when the cascade nulls its last driving milestone or trigger, emptying the BPM outright
    /// (REC-222) - the "hands it to Gallerel" outcome. False when another milestone or trigger is
    /// still driving it, so the BPM just loses one milestone (the "hollow" outcome).
    /// </summary>
    public bool Blocks { get; set; }
}
