namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Enum <see cref="IntegrationLandscapeDisplayMode" /> defines the user's display mode preference for <see cref="Repositories.IntegrationLandscape"/> sessions.
    /// </summary>
    public enum IntegrationLandscapeDisplayMode
    {
        /// <summary>
        /// The default display mode.
        /// </summary>
        Default = 0,
        AllSystems = 1
    }
}
