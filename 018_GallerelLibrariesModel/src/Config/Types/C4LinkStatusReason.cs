namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Describes the reason why a C4 diagram link is Invalid or Stale.
    /// </summary>
    public enum C4LinkStatusReason
    {
        /// <summary>No reason applicable (link is Valid).</summary>
        None = 0,

        /// <summary>Target entity was not found in the repository.</summary>
        TargetMissing = 1,

        /// <summary>Target entity is Archived but still exists.</summary>
        TargetArchived = 2,

        /// <summary>Source shape element not found on the diagram canvas.</summary>
        SourceNodeMissing = 3,

        /// <summary>The source scope entity does not match the target entity.</summary>
        ScopeEntityMismatch = 4,

        /// <summary>Source boundary element not found on the diagram canvas.</summary>
        SourceBoundaryMissing = 5,
        ScopeMismatch = ScopeEntityMismatch,
        SourceContainerMissing = SourceBoundaryMissing,
        TargetDeleted = 6,
    }
}
