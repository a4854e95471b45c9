/*
 * Holds three settable string settings and has no logic of its own.
 */
namespace Gallerel.LogApiCore.Models.Settings
{
    public class LogApiSettings
    {
        public string Authenticationtype { get; set; }

        public string ServiceIdpHttp { get; set; }

        /// <summary>
        /// Starts as an empty string, while the other two start null.
        /// </summary>
        public string GallerelConfigDatabase { get; set; } = string.Empty;
    }
}
