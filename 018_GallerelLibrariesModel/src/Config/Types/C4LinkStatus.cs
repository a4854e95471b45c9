namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Represents the actual computed state of a C4 diagram link, determined by cross-referencing
    /// Source scope, Target repository entity, and Source shape references.
    /// </summary>
    public enum C4LinkStatus
    {
        /// <summary>Link is valid: target resolves AND source context is active.</summary>
        Valid = 0,

        /// <summary>Link is broken: target entity missing/deleted OR source context invalid.</summary>
        Invalid = 1,

        /// <summary>Link is stale: target entity is Archived but not yet Deleted.</summary>
        Stale = 2,
        Active = Valid,
        BrokenTarget = Invalid,
        StaleLink = Stale,
        AmbiguousCandidate = 3,
        NotAllowed = 4
    }
}
