/*
 * Wraps the tag data context with the rules the configuration store needs around tags: choosing
 * insert or update, soft and hard deletion, restoring, linking tags to log message instances or
 * transport configurations, and resolving tags by name on import. Every method that writes a tag
 * row (Save, Delete, Clear, HardDelete, and Restore through Save) then calls InvalidateCache, so
 * the active-tag cache entry and the repository lists are dropped. The link methods call the data
 * context directly and leave the cache alone. Imported tags go through DetachImportedTagIds first
 * and then EnsureTagsExist, which swaps each one for an existing or newly saved tag of that name.
 */
namespace Gallerel.Libraries.Core;

using System.Transactions;

using Microsoft.Data.SqlClient;

using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Manager for handling CRUD operations (inherits <see cref="BaseManager"/>) for a <see cref="Tag"/>.
/// </summary>
/// <remarks>When instantiating this manager, you need to have a connection string.</remarks>
public class TagManager : BaseManager
{
    /// <summary>
    /// The single data context for tag rows and tag links, built in the constructor from the same
    /// connection string and user as the base manager; every read and write in this class goes
    /// through it.
    /// </summary>
    private readonly Gallerel.Libraries.DAL.Config.Tags tagContext;

    /// <summary>
    /// The key under which the list of all active tags is stored in the cache.
    /// The entry is invalidated on <see cref="Save"/>, <see cref="Restore"/>, <see cref="Delete"/>, etc.
    /// </summary>
    private const string cacheKey_AllActive = "Tags_GetAllActive";

    /// <summary>SQL Server error code for <c>Cannot insert duplicate key row in object</c> (non-unique index).</summary>
    private const int SqlErrorDuplicateKeyRow = 2601;

    /// <summary>SQL Server error code for a violation of a UNIQUE KEY constraint.</summary>
    private const int SqlErrorDuplicateKeyConstraint = 2627;

    /// <summary>
    /// SECURITY: Create instance of the TagManager class using the supplied connection string.
    /// </summary>
    /// <param name="connectionString">The connection string to the database. This is a mandatory attribute.</param>
    /// <param name="domainUser">User performing the audit - who is logged on?</param>
    /// <exception cref="ArgumentNullException">If you do not supply a connectionstring!</exception>
    public TagManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        // Created once here rather than per call, so all methods of one manager instance share the
        // same context and the same domain user.
        this.tagContext = new Gallerel.Libraries.DAL.Config.Tags(connectionString, domainUser);
    }

    /// <summary>
    /// Saves or updates a tag.
    /// </summary>
    /// <param name="tag">The tag to save.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    /// <returns>The saved <see cref="Tag"/>.</returns>
    /// <exception cref="ArgumentNullException">When tag is null.</exception>
    public virtual Tag Save(Tag tag, Guid correlationId)
    {
        // Checked before the id test below, which would otherwise dereference a null tag.
        if (tag is null)
        {
            throw new ArgumentNullException("tag must be set");
        }

        // A tag that already has an id is updated and one without an id is inserted; in both cases
        // the tag the context returns replaces the argument as the result.
        if (tag.TagId.HasValue)
        {
            tag = this.tagContext.Update(tag, BaseManager.GetGuid(correlationId));
        }
        else
        {
            tag = this.tagContext.Insert(tag, BaseManager.GetGuid(correlationId));
        }

        // Reached only when the write returned without throwing, after either branch, so the next
        // read of the active list reloads from the store.
        this.InvalidateCache();
        return tag;
    }

    /// <summary>
    /// The tag id filter of a list query, from comma-separated tag ids; none gives null (no filter).
    /// </summary>
    public List<int> GetTagIds(string tagIds) => ParseIdList(tagIds);

    /// <summary>
    /// Count search.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="includeDeleted">When true, includes deleted tags in the result.</param>
    /// <param name="includeUses">When true, the search also considers tag usage.</param>
    /// <returns>The count of tags matching the search.</returns>
    public virtual int CountSearch(string filter, bool includeDeleted = false, bool includeUses = false)
    {
        // Passes the filter and both flags straight to the data context; this manager adds no
        // caching of its own for searches or counts.
        return this.tagContext.CountSearch(filter, includeDeleted, includeUses);
    }

    /// <summary>
    /// Search by page.
    /// </summary>
    /// <param name="numberOfItems">Number of items (page size).</param>
    /// <param name="page">Page number.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">Field to order by.</param>
    /// <param name="includeDeleted">When true, includes deleted tags in the result.</param>
    /// <returns>The matching <see cref="Tag"/> list.</returns>
    public virtual List<Tag> Search(int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
    {
        return this.tagContext.Search(numberOfItems, page, filter, orderBy, includeDeleted);
    }

    /// <summary>
    /// Search by page, also returning each tag's usage.
    /// </summary>
    /// <param name="includeUses">Receives tag usage, keyed by tag id.</param>
    /// <param name="numberOfItems">Number of items (page size).</param>
    /// <param name="page">Page number.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">Field to order by.</param>
    /// <param name="includeDeleted">When true, includes deleted tags in the result.</param>
    /// <returns>The matching <see cref="Tag"/> list.</returns>
    public virtual List<Tag> Search(out Dictionary<int, List<Gallerel.Libraries.DAL.Config.Tags.TagUsage>> includeUses, int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
    {
        // Same paging as the other overload, but the context also fills includeUses with usage
        // entries keyed by tag id, so the page and its usage come back from one call instead of a
        // separate GetUsage.
        return this.tagContext.Search(out includeUses, numberOfItems, page, filter, orderBy, includeDeleted);
    }

    /// <summary>SOFT delete. Deletes a tag by marking it deleted.</summary>
    /// <param name="tag">Tag object to be deleted.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    public virtual void Delete(Tag tag, Guid correlationId)
    {
        // Soft delete only: the row stays in the store, which is what lets Restore and HardDelete
        // find it later; the cache is dropped because the tag leaves the active list.
        this.tagContext.Delete(tag, BaseManager.GetGuid(correlationId));
        this.InvalidateCache();
    }

    /// <summary>
    /// HARD delete — permanently removes the tag under <paramref name="tagId"/>
    /// (see <see cref="Gallerel.Libraries.DAL.Config.Tags.HardDelete"/>).
    /// Only a tag that is already SOFT-deleted may be purged.
    /// </summary>
    /// <param name="tagId">The id of the (soft-deleted) tag to delete permanently.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    /// <returns>Null when the tag was hard-deleted; otherwise the refusal explaining why nothing was
    /// removed. The check and the delete run in ONE <see cref="TransactionScope"/>.</returns>
    public virtual HardDeleteRefusal HardDelete(int tagId, Guid correlationId)
    {
        // Declared outside the scope so the outcome is still known after the transaction ends,
        // where it decides whether the cache is invalidated.
        HardDeleteRefusal? refusal;

        // Required joins an ambient transaction when one exists and otherwise starts one, so the
        // lookup and the purge commit or roll back together.
        using (TransactionScope transactionScope = new(TransactionScopeOption.Required))
        {
            // Example: a missing tag 12 gives NotFound and nothing is deleted; tag 12 present but
            // not soft-deleted gives NotDeleted with its name; only a soft-deleted tag yields null
            // and reaches the purge. SelectById must return soft-deleted rows for the purge path
            // to be reachable.
            refusal = HardDeleteRefusalFor(tagId, this.tagContext.SelectById(tagId));

            if (refusal is null)
            {
                this.tagContext.HardDelete(tagId, BaseManager.GetGuid(correlationId));
            }

            // Completed on both paths; after a refusal the scope only performed a read, so
            // completing it changes nothing. If the context throws, Complete is skipped and
            // disposing the scope rolls it back.
            transactionScope.Complete();
        }

        // Invalidated outside the scope and only after an actual purge; a refused request changed
        // no rows, so the cached list is still valid.
        if (refusal is null)
        {
            this.InvalidateCache();
        }

        return refusal;
    }

    /// <summary>
    /// Logic the guarded <see cref="HardDelete(int, Guid)"/> applies:
    /// a missing tag → <c>NotFound</c>, a soft-deleted tag → <c>null</c> (may be purged), one still
    /// active → <c>NotDeleted</c>.
    /// </summary>
    /// <param name="tagId">The id the caller asked to hard-delete.</param>
    /// <param name="tag">The tag found by id, or null when none.</param>
    /// <returns>The refusal, or null when the hard delete may proceed.</returns>
    public static HardDeleteRefusal? HardDeleteRefusalFor(int tagId, Tag tag)
    {
        // Static and free of data access, so the rule can be evaluated from a tag already in hand;
        // the null test comes first because reading IsDeleted on a missing tag would throw.
        return tag is null
            ? new HardDeleteRefusal { Id = tagId, Reason = "NotFound" }
            : ((ConfigDeletedItem)tag).IsDeleted
                ? null
                : new HardDeleteRefusal { Id = tagId, Name = tag.Name, Reason = "NotDeleted" };
    }

    /// <summary>Clears a tag.</summary>
    /// <param name="tagId">The tag id.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    public virtual void Clear(int tagId, Guid correlationId)
    {
        // The correlation id is passed through BaseManager.GetGuid like every other write here,
        // and the cache is dropped afterwards because the tag row may have changed.
        this.tagContext.Clear(tagId, BaseManager.GetGuid(correlationId));
        this.InvalidateCache();
    }

    /// <summary>Restores a deleted tag.</summary>
    /// <param name="key">The tag id.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    /// <returns>The restored <see cref="Tag"/>.</returns>
    public Tag Restore(int key, Guid correlationId)
    {
        // Relies on SelectById returning soft-deleted tags, since the tag to restore is by
        // definition marked deleted.
        Tag tag = this.GetById(key);

        ((ConfigDeletedItem)tag).IsDeleted = false;

        // The stored tag carries its id, so Save takes the update path, persists the cleared flag
        // and invalidates the cache.
        return this.Save(tag, BaseManager.GetGuid(correlationId));
    }

    /// <summary>
    /// Gets a tag by using id.
    /// </summary>
    /// <param name="tagId">The id of the tag.</param>
    /// <returns>The tag found matching the criteria, else null.</returns>
    public Tag? GetById(int tagId)
    {
        return this.tagContext.SelectById(tagId);
    }

    /// <summary>
    /// Gets a tag by using name.
    /// </summary>
    /// <param name="Name">The name of the tag.</param>
    /// <returns>The <see cref="Tag"/> found matching the criteria, else null.</returns>
    public Tag? GetByName(string Name)
    {
        return this.tagContext.SelectByName(Name);
    }

    /// <summary>
    /// Determines whether a name is available.
    /// </summary>
    /// <param name="name">The name of the tag.</param>
    /// <returns>true if the name is available; otherwise false.</returns>
    public bool IsNameAvailable(string name)
    {
        // The name counts as taken whenever SelectByName returns any tag for it; how names are
        // matched is left to the context.
        return this.tagContext.SelectByName(name) is null;
    }

    /// <summary>
    /// Gets tags for an item (log message instance or transport configuration).
    /// </summary>
    /// <param name="itemId">The item id (logMessageInstanceId or transportConfigId).</param>
    /// <param name="itemType">The type of the item.</param>
    /// <param name="includeDeleted">When true, includes soft-deleted tags and soft-deleted link rows in the result.</param>
    /// <returns>A list of <see cref="Tag"/> items.</returns>
    public List<Tag> GetByItem(int itemId, ConfigItemTypes itemType, bool includeDeleted = false)
    {
        // With includeDeleted true the result also contains tags whose link row or tag row was
        // soft-deleted; HasTag depends on that broader set.
        return this.tagContext.SelectByItem(itemId, itemType, includeDeleted);
    }

    /// <summary>
    /// Gets tags for a domain item.
    /// </summary>
    /// <param name="item">The domain item (e.g. a LogMessageInstance).</param>
    /// <param name="includeDeleted">When true, includes soft-deleted tags and soft-deleted link rows in the result.</param>
    /// <returns>A list of <see cref="Tag"/> items.</returns>
    public List<Tag> GetByItem(IConfigItem item, bool includeDeleted = false)
    {
        // Requires an item that already has an id; the item supplies both the id and its config
        // item type.
        return this.GetByItem(item.GetItemId().Value, item.GetConfigItemType(), includeDeleted);
    }

    /// <summary>
    /// Gets tags for many items of the same type in a single database query.
    /// </summary>
    /// <param name="itemIds">The item ids (e.g. logMessageInstanceIds).</param>
    /// <param name="itemType">The type of the items.</param>
    /// <returns>A dictionary keyed by item id with the tags of each item.</returns>
    public Dictionary<int, List<Tag>> GetByItems(IEnumerable<int> itemIds, ConfigItemTypes itemType)
    {
        // Always passes false for includeDeleted, so only active tags and links come back, in one
        // query for all ids.
        return this.tagContext.SelectByItems(itemIds, itemType, false);
    }

    /// <summary>
    /// Loads and assigns tags for a batch of items (e.g. messages) using a single query.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    /// <param name="items">The items to populate.</param>
    public void IncludeTagsForItems<T>(IEnumerable<T> items) where T : IConfigItem, ITaggable
    {
        // A null sequence is a no-op rather than an error.
        if (items is null)
        {
            return;
        }

        // Nulls and items without an id are dropped because they cannot have link rows; ToList
        // also fixes the sequence so it is enumerated only once.
        List<T> itemList = items.Where(i => i is not null && i.GetItemId().HasValue).ToList();

        // Returning here skips the database call entirely when no item has an id.
        if (itemList.Count == 0)
        {
            return;
        }

        // Lazily projected ids of the filtered items; the nulls and id-less items removed above
        // can no longer reach the Value access.
        IEnumerable<int> itemIds = itemList.Select(i => i.GetItemId()!.Value);
        // The first item's type is used for the whole batch, so every item must share one config
        // item type; ids of items of another type would be looked up under the wrong type.
        Dictionary<int, List<Tag>> tagsByItemId = this.GetByItems(itemIds, itemList[0].GetConfigItemType());

        foreach (T item in itemList)
        {
            // Items with no entry in the result get an empty list rather than null; for example,
            // ids 3 and 5 where only 3 has links give item 5 an empty Tags list.
            item.Tags = tagsByItemId.TryGetValue(item.GetItemId()!.Value, out List<Tag>? tags)
                ? tags
                : [];
        }
    }

    /// <summary>
    /// Sets (replaces) all tags for an item in a single operation.
    /// </summary>
    /// <param name="itemId">The item id (e.g. logMessageInstanceId).</param>
    /// <param name="itemType">The type of the item.</param>
    /// <param name="tags">The new set of tags.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    public void SetTagsForItem(int itemId, ConfigItemTypes itemType, IEnumerable<Tag> tags, Guid correlationId)
    {
        // Replaces the whole link set of the item in one context call; no tag row is written, so
        // no cache invalidation follows.
        this.tagContext.SetTagsForItem(itemId, itemType, tags, BaseManager.GetGuid(correlationId));
    }

    /// <summary>
    /// Sets (replaces) all tags for a domain item.
    /// </summary>
    /// <param name="item">The domain item (e.g. LogMessageInstance).</param>
    /// <param name="tags">The new set of tags.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    public void SetTagsForItem(IConfigItem item, IEnumerable<Tag> tags, Guid correlationId)
    {
        // Needs an item with an id; forwards to the id-based overload with the item's own type.
        this.SetTagsForItem(item.GetItemId().Value, item.GetConfigItemType(), tags, correlationId);
    }

    /// <summary>
    /// Adds a tag to an item (message instance or transport configuration).
    /// </summary>
    /// <param name="itemId">The item id (e.g. logMessageInstanceId or transportConfigId).</param>
    /// <param name="itemType">The type of the item.</param>
    /// <param name="tagId">The tag id to add.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>False when the item already has the tag; otherwise true.</returns>
    public virtual bool AddToItem(int itemId, ConfigItemTypes itemType, int tagId, Guid correlationId)
    {
        // Only active links count here, so an item whose link to this tag was soft-deleted gets
        // the link written again.
        if (this.GetByItem(itemId, itemType).Any(tag => tag.TagId == tagId))
        {
            return false;
        }

        // The context takes the tag id first and the item id second, the reverse of this method's
        // parameter order.
        this.tagContext.AddTagToItem(tagId, itemId, itemType, BaseManager.GetGuid(correlationId));
        return true;
    }

    /// <summary>
    /// Removes a tag from an item (message instance or transport configuration).
    /// </summary>
    /// <param name="itemId">The item id (e.g. logMessageInstanceId or transportConfigId).</param>
    /// <param name="itemType">The type of the item.</param>
    /// <param name="tagId">The tag id to remove.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>False when the item does not have the tag; otherwise true.</returns>
    public virtual bool RemoveFromItem(int itemId, ConfigItemTypes itemType, int tagId, Guid correlationId)
    {
        // Uses HasTag, which counts deleted links, so a soft-deleted link still counts as present
        // and the remove call is made for it.
        if (!this.HasTag(itemId, itemType, tagId))
        {
            return false;
        }

        this.tagContext.RemoveTagFromItem(tagId, itemId, itemType, BaseManager.GetGuid(correlationId));
        return true;
    }

    /// <summary>
    /// Determines whether an item (message instance or transport configuration) has the supplied tag,
    /// including deleted tags and links.
    /// </summary>
    /// <param name="itemId">The item id.</param>
    /// <param name="itemType">The type of the item.</param>
    /// <param name="tagId">The tag id.</param>
    /// <returns>True if the item has the tag; otherwise false.</returns>
    private bool HasTag(int itemId, ConfigItemTypes itemType, int tagId)
        => this.tagContext.SelectByItem(itemId, itemType, true).Any(tag => tag.TagId == tagId);

    /// <summary>
    /// Clears all tags for an item (message instance or transport configuration).
    /// </summary>
    /// <param name="itemId">The item id (e.g. logMessageInstanceId or transportConfigId).</param>
    /// <param name="itemType">The type of the item.</param>
    /// <param name="correlationId">The correlation id.</param>
    public void ClearTagsForItem(int itemId, ConfigItemTypes itemType, Guid correlationId)
    {
        // Clears every link of the item in one context call without reading them first; like the
        // other link methods it leaves the cache alone.
        this.tagContext.ClearTagsForItem(itemId, itemType, BaseManager.GetGuid(correlationId));
    }

    /// <summary>
    /// Gets all items (message instances and transport configurations) referencing the tags.
    /// </summary>
    /// <param name="tagIds">The ids of the tags.</param>
    /// <returns>The usage of each tag, keyed by tag id.</returns>
    public virtual Dictionary<int, List<Gallerel.Libraries.DAL.Config.Tags.TagUsage>> GetUsage(IEnumerable<int> tagIds)
    {
        // Returns usage in the same shape, keyed by tag id, that the out parameter of the paged
        // Search fills.
        return this.tagContext.SelectUsage(tagIds);
    }

    /// <summary>
    /// Makes sure all tags in a list exist. Tags without an id (only a name) are
    /// resolved to the existing tag with that name, or created if the name is unknown.
    /// </summary>
    /// <param name="tags">The tags to validate.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <remarks>The auto-create path tolerates concurrency: another request may create the very same
    /// tag name at the same time, in which case the existing tag is used.</remarks>
    /// <exception cref="Exception">Whatever the <see cref="Save"/> call raises on other DB errors.</exception>
    public void EnsureTagsExist(IList<Tag> tags, Guid correlationId)
    {
        // A null list is a no-op.
        if (tags is null)
        {
            return;
        }

        // An indexed loop because elements are replaced in place; a foreach could not assign back
        // into the list.
        for (int tagIndex = 0; tagIndex < tags.Count; tagIndex++)
        {
            Tag tag = tags[tagIndex];

            // Null elements stay null in their slot.
            if (tag is null)
            {
                continue;
            }

            // Tags that already have an id are kept unchanged without any lookup; only id-less
            // tags are resolved.
            if (!tag.TagId.HasValue)
            {
                // Without a name there is nothing to look up or create, so the element stays as it
                // is.
                if (string.IsNullOrWhiteSpace(tag.Name))
                {
                    continue;
                }

                // The name is used exactly as given; import input has already been trimmed by
                // DetachImportedTagIds.
                Tag? existingByName = this.GetByName(tag.Name);

                if (existingByName is not null)
                {
                    // Name found: use the existing tag rather than creating a duplicate.
                    tags[tagIndex] = existingByName;
                    continue;
                }

                // The insert can fail on the unique name index when another request created the
                // same name after the lookup above; only error numbers 2601 and 2627 are caught,
                // the winner is then read back by name, and if even that returns null the original
                // id-less tag is kept. Any other exception propagates to the caller.
                try
                {
                    // A fresh tag carries over only the name and is marked active and not deleted;
                    // having no id, it goes down Save's insert path, which also invalidates the
                    // cache.
                    Tag newTag = new() { Name = tag.Name };
                    ((ConfigActiveDeletedItem)newTag).IsActive = true;
                    ((ConfigDeletedItem)newTag).IsDeleted = false;
                    tags[tagIndex] = this.Save(newTag, correlationId);
                }
                catch (SqlException sqlException) when (sqlException.Number is SqlErrorDuplicateKeyRow or SqlErrorDuplicateKeyConstraint)
                {
                    // Lost the unique-index race to a concurrent request: the winner's tag is the right link.
                    tags[tagIndex] = this.GetByName(tag.Name) ?? tag;
                }
            }
        }
    }

    /// <summary>
    /// Resolves an imported tag list: ids are detached (see <see cref="DetachImportedTagIds"/>),
    /// then the list is resolved by name (see <see cref="EnsureTagsExist"/>).
    /// </summary>
    /// <param name="tags">The imported tag list; nothing happens when null.</param>
    /// <param name="correlationId">The correlation id of the transaction.</param>
    public void ResolveImportedTags(List<Tag> tags, Guid correlationId)
    {
        // Checked here because DetachImportedTagIds throws on null, while an import with no tag
        // list should simply pass through.
        if (tags is null)
        {
            return;
        }

        // Must run first: stripping ids and duplicates makes EnsureTagsExist resolve every
        // imported tag by name, never by an id carried over from the source.
        DetachImportedTagIds(tags);
        this.EnsureTagsExist(tags, correlationId);
    }

    /// <summary>
    /// Detaches the ids of imported tags so that they are paired by name only, never by identity.
    /// Blank-name elements are dropped, the rest are trimmed and made distinct by name
    /// (case-insensitive). <paramref name="tags"/> is mutated in place, preserving the caller's
    /// reference.
    /// </summary>
    /// <param name="tags">The imported tag list.</param>
    /// <exception cref="ArgumentNullException">When <paramref name="tags"/> is null.</exception>
    public static void DetachImportedTagIds(List<Tag> tags)
    {
        ArgumentNullException.ThrowIfNull(tags, nameof(tags));

        // Example: entries " Foo", "foo", "Bar", "" and null become Foo and Bar. The null and
        // blank entries are filtered out, " Foo" and "foo" share the trimmed, case-insensitive
        // key, the first trimmed spelling becomes the group key, and groups keep the order of
        // first appearance.
        List<Tag> canonical = tags
            .Where(tag => !string.IsNullOrWhiteSpace(tag?.Name))
            .GroupBy(tag => tag.Name.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(group =>
            {
                // A new tag per group holds only the name, so imported ids and every other
                // imported field are discarded; it is marked active and not deleted.
                Tag tag = new() { Name = group.Key };
                ((ConfigActiveDeletedItem)tag).IsActive = true;
                ((ConfigDeletedItem)tag).IsDeleted = false;
                return tag;
            })
            .ToList();

        // Clear followed by AddRange, instead of assigning a new list, keeps the caller's list
        // reference, so ResolveImportedTags and its caller see the rebuilt contents.
        tags.Clear();
        tags.AddRange(canonical);
    }

    /// <summary>
    /// Invalidates the active-tags cache. To be called after every mutation that would modify
    /// the list of active tags.
    /// </summary>
    public void InvalidateCache()
    {
        // Removes the active-tags entry by its key and then calls DropRepositoryLists with
        // RepositoryLists.All, so both the cache entry and the repository lists reload after a tag
        // change.
        this._cache.Invalidate(TagManager.cacheKey_AllActive);
        this.DropRepositoryLists(RepositoryLists.All);
    }
}
