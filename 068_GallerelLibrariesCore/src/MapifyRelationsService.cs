using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// To find Contracts and Maps connections.
    /// </summary>
    public static class MapifyRelationsService
    {
        /// <summary>
        /// Determines whether a map type requires a BPM (Business Process Management) license.
        /// </summary>
        /// <param name="mapType">The map type to check for BPM license requirement.</param>
        /// <returns>
        /// <c>true</c> if BPM license is required (OrchestrationInstance or OrchestrationService); 
        /// <c>false</c> for any other map type.
        /// </returns>
        public static bool RequiresBpmLicence(MapType mapType)
        {
            // Any MapType value besides the two orchestration kinds yields false, including values
            // added to the enum later, so a new kind needing a licence must be listed here
            // explicitly.
            return mapType is MapType.OrchestrationInstance or MapType.OrchestrationService;
        }
    }
}
