using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// A service from the repository, handed to custom field plugins.
    /// </summary>
    public class Service : IRepositoryItem
    {
        public int ServiceId { get; set; }
        public string Name { get; set; }
        public string WebSite { get; set; }
        public string ArtifactRenaming { get; set; }
        public string Description { get; set; }
    }
}
