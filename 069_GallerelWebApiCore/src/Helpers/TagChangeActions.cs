using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebAPICore.Helpers
{
    /// <summary>
    /// What a bulk tag change does per id: add a tag, remove a tag, and optionally refuse an id
    /// before anything is changed.
    /// </summary>
    public sealed record TagChangeActions(
        Func<int, int, Guid, Task<bool>> Add,
        Func<int, int, Guid, Task<bool>> Remove,
        Func<int, Task<string?>>? Refuse = null)
    {
        /// <summary>
        /// Tag changes for an item type handled by the tag manager.
        /// </summary>
        public static TagChangeActions ForItemType(TagManager tagManager, ConfigItemTypes itemType, Func<int, Task<string?>>? refuse = null)
            => new(
                (id, tagId, correlationId) => Task.FromResult(tagManager.AddToItem(id, itemType, tagId, correlationId)),
                (id, tagId, correlationId) => Task.FromResult(tagManager.RemoveFromItem(id, itemType, tagId, correlationId)),
                refuse);
    }
}
