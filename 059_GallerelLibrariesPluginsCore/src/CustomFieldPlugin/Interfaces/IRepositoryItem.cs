/*
 * A minimal read-write view of a repository item, handed to custom field plugins.
 */
using Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    public interface IRepositoryItem
    {
        string Name { get; set; }
        string WebSite { get; set; }
        string ArtifactRenaming { get; set; }
        string Description { get; set; }
    }
}
