/*
 * Holds shared literal values: fallbacks for a missing host or time zone, form text for
 * case-insensitive and regex child-folder exclusion, and display labels for FTP data connection
 * modes.
 */
using FluentFTP;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    public class Constants
    {
        public const string Settings_Localhost = "localhost";
        /// <summary>
        /// Used by FtpLocationConfiguration.NullCheck when TimeZone is blank.
        /// </summary>
        public const string Settings_TimeZoneLocal = "local";

        public const string IgnoreCaseCheckBoxDescription = "When checked, use case-insensitive matching";
        public const string RegExExcludeFoldersLabel = "Exclude child folders by RegEx";
        public const string RegExExcludeFoldersLabelDescription = "List of matched child folders to exclude from monitoring if the 'Include child folders' option is checked. Do not include the root path in the filter";

        /// <summary>
        /// Label for each of the seven FluentFTP data connection modes offered; the four passive
        /// modes come first, then the three active ones.
        /// </summary>
        public static Dictionary<FtpDataConnectionType, string> FtpDataConnectionTypeList = new Dictionary<FtpDataConnectionType, string>
        {
            {FtpDataConnectionType.AutoPassive, "Auto Passive"},
            {FtpDataConnectionType.PASV, "PASV"},
            {FtpDataConnectionType.PASVEX, "PASVEX"},
            {FtpDataConnectionType.EPSV, "EPSV"},
            {FtpDataConnectionType.AutoActive, "Auto Active"},
            {FtpDataConnectionType.PORT, "PORT"},
            {FtpDataConnectionType.EPRT, "EPRT"}
        };
    }
}
