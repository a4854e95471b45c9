namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines the type of hypertext link between C4 diagrams.
    /// </summary>
    public enum C4DiagramLinkType
    {
        /// <summary>Link to a more detailed diagram (deeper in C4 hierarchy).</summary>
        ZoomIn = 1,

        /// <summary>Link to a higher-level overview diagram.</summary>
        ZoomOut = 2,

        /// <summary>Link to a related diagram at the same level.</summary>
        RelatedView = 3,

        /// <summary>Alternative representation of the current view (same level).</summary>
        AlternateView = 4,
        Parent = ZoomOut,
        Children = ZoomIn,
        DrillDown = ZoomIn,
        Sibling = 5,
        Peer = Sibling,
        Alternate = AlternateView,
        Related = RelatedView,
        Composition = 6,
        Area2Area = 7,
        Reference = 8,
        Navigation = 9,
        OpenDownwards = ZoomIn,
        OpenUpwards = ZoomOut
    }
}
