/*
 * Describes one SQL command: display text, a visibility flag, and the command text with its
 * System.Data command type.
 */
namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    using System.Data;

    public class SqlScript
    {
        public bool Visible { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string ExecuteCommand { get; set; }

        public CommandType CommandType { get; set; }
    }
}
