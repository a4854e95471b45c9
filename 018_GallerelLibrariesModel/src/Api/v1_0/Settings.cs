/*
 * Carries the current user, customer name, environment and environment color as plain settable
 * properties with no logic.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v1_0
{
    /// <summary>
    /// Holds custom Gallerel Settings
    /// </summary>
    public class Settings
    {
        public Gallerel.Libraries.Model.Config.User CurrentUser { get; set; }
        public string CustomerName { get; set; }
        public string Environment { get; set; }

        public string EnvironmentColor { get; set; }
    }
}
