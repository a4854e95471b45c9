/*
 * Holds one row describing a database: its name, its size as a 64-bit number, state, recovery
 * model, collation, user access mode and file type.
 */
namespace Gallerel.MonitoringAgent.Database.Models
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
