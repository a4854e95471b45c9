using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// A system from the repository, handed to custom field plugins.
    /// </summary>
    public class System : IRepositoryItem
    {
        public int SystemId { get; set; }
        public string Name { get; set; }
        public string WebSite { get; set; }
        public string ArtifactRenaming { get; set; }
        public string Description { get; set; }
    }
}
