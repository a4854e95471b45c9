using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// A message type from the repository, handed to custom field plugins.
    /// </summary>
    public class MessageType : IRepositoryItem
    {
        public int MessageTypeId { get; set; }
        public string Name { get; set; }
        public string WebSite { get; set; }
        public string ArtifactRenaming { get; set; }
        public string Description { get; set; }
    }
}
