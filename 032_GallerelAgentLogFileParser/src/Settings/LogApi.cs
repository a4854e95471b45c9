/*
 * Settings for a log API: an on/off flag and an optional URL.
 */
using Gallerel.Libraries.Common;
using System.Text.Json.Serialization;
using static Gallerel.Libraries.Common.Helpers;

namespace Gallerel.Agent.LogFileParser.Settings
{
    public class LogApi
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Nullable, so it may be unset even when Enabled is true.
        /// </summary>
        public string? LogApiUrl { get; set; }
    }
}
