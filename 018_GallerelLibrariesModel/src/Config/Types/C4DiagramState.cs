namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines the lifecycle state of a C4 diagram.
    /// </summary>
    public enum C4DiagramState
    {
        /// <summary>Diagram is published and visible to users.</summary>
        Active = 1,

        /// <summary>Diagram is a work-in-progress, visible only to owner and admins.</summary>
        Draft = 2,

        /// <summary>Diagram is soft-deleted, visible only to admins.</summary>
        Deleted = 3,
        Approved = Active,
        Published = Active,
        Pending = Draft,
        Archived = 4,
        Locked = 5,
        Zoomed = 6,
        Stable = Active,
        ReadyForReview = 7,
        Design = Draft
    }
}
