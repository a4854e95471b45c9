namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines how a C4 diagram hyperlink's source element is resolved.
    /// </summary>
    public enum C4LinkSourceType
    {
        /// <summary>Source bound to a specific C4 diagram shape element via SourceShapeId.</summary>
        ShapeBound = 1,

        /// <summary>Source resolved via repository scope data (e.g. other Systems from SystemIds).</summary>
        RepositoryBound = 2,
        Shape = ShapeBound,
        Repository = RepositoryBound,
        Source = 3
    }
}
