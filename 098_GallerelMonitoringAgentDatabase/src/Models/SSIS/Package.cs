/*
 * One package with id, name, description and an EntryPoint flag.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SSIS
{
    public class Package
    {
        public long PackageId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool EntryPoint { get; set; }
    }
}
