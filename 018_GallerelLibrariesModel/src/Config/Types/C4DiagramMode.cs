namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines the editing mode of a C4 diagram.
    /// </summary>
    public enum C4DiagramMode
    {
        /// <summary>Free-form drawing mode where users position cards freely.</summary>
        FreeDraw = 0,

        /// <summary>Layered mode where Person cards are at top, Containers in middle, Components at bottom.</summary>
        Layered = 1,
        Functional = 2,
        Standard = 3,
        Composite = 4,
        BizTalk = 5,
        Sandbox = 6
    }
}
