namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines the lifecycle state of a diagram or artifact.
    /// Different applications may extend or customize their own lifecycle models.
    /// </summary>
    public enum LifecycleState
    {
        /// <summary>Draft state, not yet published or complete.</summary>
        Draft = 1,

        /// <summary>Active and published state.</summary>
        Active = 2,

        /// <summary>Deleted/archived state (soft delete).</summary>
        Deleted = 3
    }
}
