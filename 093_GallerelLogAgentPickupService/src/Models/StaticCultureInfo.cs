namespace Gallerel.LogAgent.PickupService.Models
{
    /// <summary>
    /// Contains static culture detail constants.
    /// </summary>
    public static class StaticCultureInfo
    {
        /// <summary>
        /// Svenska sv-SE
        /// </summary>
        public readonly static string svSE = "sv-SE";
    }
}
