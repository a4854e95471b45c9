/*
 * Holds one log file row for display, with its full path also offered URL-encoded and escaped for
 * quoted script or HTML text.
 */
using System.Web;

namespace Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser
{
    /// <summary>
    /// ViewModel for a single log file row.
    /// </summary>
    public class ShowLogFilesRowViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public string FullPathEncoded { get => HttpUtility.UrlEncode(FullPath); }

        public string FullPathJsonFriendly { get => JsonSafe(FullPath); }

        public string Size { get; set; }

        private static string JsonSafe(string text)
        {
            // Backslashes are doubled first so the later \' escapes aren't doubled again; line
            // breaks become spaces and quotes and angle brackets become HTML entities, e.g.
            // C:\logs\a.log becomes C:\\logs\\a.log.
            return text
                .Replace(@"\", @"\\")
                .Replace("\r\n", " ")
                .Replace("\r", " ")
                .Replace("\n", " ")
                .Replace("'", @"\'")
                .Replace("\"", "&quot;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }
    }
}
