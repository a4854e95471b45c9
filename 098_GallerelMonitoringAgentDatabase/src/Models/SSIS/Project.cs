/*
 * One project with id, name, description and ProjectVersionLsn, owning a package list that starts
 * empty rather than null.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.SSIS
{
    public class Project
    {
        public long ProjectId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long ProjectVersionLsn { get; set; }

        public List<Package> Packages { get; set; } = new List<Package>();
    }
}
