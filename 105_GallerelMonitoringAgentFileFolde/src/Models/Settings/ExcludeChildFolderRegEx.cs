/*
 * A regular expression for excluding child folders, with a switch for case-insensitive matching.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    public class ExcludeChildFolderRegEx
    {
        public string Expression { get; set; }

        public bool IgnoreCase { get; set; }
    }
}
