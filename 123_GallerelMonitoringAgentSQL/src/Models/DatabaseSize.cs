/*
 * Carries a database's size as a long, plus its state, recovery model, collation, user access and
 * file type descriptions as text.
 */
namespace Gallerel.MonitoringAgent.SQL.Models
{
    public class DatabaseSize
    {
        public string DatabaseName { get; set; }

        public long Size { get; set; }

        public string StateDesc { get; set; }

        public string RecoveryModelDesc { get; set; }

        public string CollationName { get; set; }

        public string UserAccessDesc { get; set; }

        public string FileType { get; set; }
    }
}
