using Gallerel.Libraries.Models.Update.Gallerel.Config;

namespace Gallerel.UpdateClient.Helpers
{
    /// <summary>
    /// The configuration database's system parameters the client asks the update service for.
    /// </summary>
    public static class SystemParametersHelper
    {
        /// <summary>
        /// The paths of the product's artifacts (a new instance each time: the caller sets its Database).
        /// </summary>
        public static SystemParameter ProductArtifactsPath => new SystemParameter { Key = "ProductArtifactsPath" };
    }
}
