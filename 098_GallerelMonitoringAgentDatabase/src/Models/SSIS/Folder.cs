/*
 * One folder with id, name and description, owning a project list that starts empty.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.SSIS
{
    public class Folder
    {
        public long FolderId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public List<Project> Projects { get; set; } = new List<Project>();
    }
}
