/*
 * Holds a caller's navigation permissions: which diagram sets may be read, which may be modified,
 * which entity types may be viewed, and whether domains may be viewed. Read access comes from a
 * fixed id set, with null meaning every set. Modify and entity-type decisions are delegated to
 * functions supplied by the caller. Modify answers are cached per set and always require read
 * access as well.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Authorization state used while resolving navigation candidates.
/// Readable set ids determine which set diagrams may be loaded for matching; unrestricted access is represented by null.
/// </summary>
public sealed class C4NavigationAccess
{
    /// <summary>
    /// Null means unrestricted, and CanReadSet then returns true for any id.
    /// </summary>
    private readonly HashSet<int>? _readableSetIds;
    private readonly Func<int, bool> _canModifySet;
    private readonly Func<C4NodeEntityType, bool> _canViewEntityType;
    /// <summary>
    /// Filled lazily by CanModifySet and stores denials as well as grants, so no set is asked
    /// twice. The cache belongs to the instance, so the shared Unrestricted instance shares one
    /// cache among all its users.
    /// </summary>
    private readonly Dictionary<int, bool> _modifyBySet = new();

    /// <summary>
    /// Initializes an authorization snapshot. Null readable ids mean all sets are readable.
    /// </summary>
    public C4NavigationAccess(
        IEnumerable<int>? readableSetIds,
        Func<int, bool> canModifySet,
        Func<C4NodeEntityType, bool> canViewEntityType,
        bool canViewDomains)
    {
        // Copied into a new HashSet, so duplicate ids collapse and later changes to the passed
        // sequence do not affect this snapshot.
        _readableSetIds = readableSetIds is null ? null : new HashSet<int>(readableSetIds);
        _canModifySet = canModifySet ?? throw new ArgumentNullException(nameof(canModifySet));
        _canViewEntityType = canViewEntityType ?? throw new ArgumentNullException(nameof(canViewEntityType));
        CanViewDomains = canViewDomains;
    }

    /// <summary>
    /// Unrestricted authorization state for non-web callers and legacy wrappers.
    /// </summary>
    public static C4NavigationAccess Unrestricted { get; } = new(
        readableSetIds: null,
        _ => true,
        _ => true,
        canViewDomains: true);

    /// <summary>
    /// Gets the readable set ids, or null when access is unrestricted.
    /// </summary>
    public IReadOnlyCollection<int>? ReadableSetIds => _readableSetIds;

    /// <summary>
    /// Gets whether hard-coupled product domain source entities may be returned and restored.
    /// </summary>
    public bool CanViewDomains { get; }

    /// <summary>
    /// Returns whether diagrams from the supplied set id may be loaded for matching.
    /// </summary>
    public bool CanReadSet(int c4DiagramSetId) => _readableSetIds is null || _readableSetIds.Contains(c4DiagramSetId);

    /// <summary>
    /// Returns whether links with this owning set id may be restored.
    /// </summary>
    public bool CanModifySet(int c4DiagramSetId)
    {
        // The && short-circuits, so the modify delegate is never called for a set that cannot be
        // read, and false is cached for it.
        lock (_modifyBySet)
        {
            if (!_modifyBySet.TryGetValue(c4DiagramSetId, out var canModify))
            {
                // A caller needs both read and modify access to a set; the result is cached per set.
                canModify = CanReadSet(c4DiagramSetId) && _canModifySet(c4DiagramSetId);
                _modifyBySet[c4DiagramSetId] = canModify;
            }

            return canModify;
        }
    }

    /// <summary>
    /// Returns whether source elements of the supplied logical entity type may be returned or used for matching.
    /// </summary>
    public bool CanViewEntityType(C4NodeEntityType entityType) => entityType != C4NodeEntityType.Unknown && _canViewEntityType(entityType);
}
