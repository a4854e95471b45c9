/*
 * Reads and writes configuration tags and their links to configuration items, sending every
 * operation to a named stored procedure with Dapper parameters stamped with the current user and a
 * correlation id. Searches build their parameters in one shared helper, and the usage-aware
 * overload also reads a second result set that groups usages by tag id. Insert and Update run
 * their procedure inside a transaction scope and then read the tag back by id. Bulk lookups pass
 * id lists as a table-valued parameter and split each row into a key and an object, collecting the
 * objects per key.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config
{
    public class Tags : DataAccess
    {
        public Tags(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Builds the parameters shared by both Search overloads. Filter is left out when null or
        /// empty, and orderBy is left out when null, empty or whitespace, so in those cases the
        /// procedure uses its own default; a whitespace-only filter is still sent.
        /// </summary>
        private DynamicParameters MakeSearchParams(int numberOfItems, int page, string filter, string orderBy, bool includeDeleted, bool includeUses)
        {
            var p = new DynamicParameters();
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            if (!string.IsNullOrEmpty(filter)) p.Add("@filter", filter);
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@includeUses", includeUses);
            return p;
        }

        public List<Tag> Search(int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
        {
            // Uses the same procedure as the usage-aware overload, but with includeUses false and
            // no extra read step, so only tags are returned.
            var p = MakeSearchParams(numberOfItems, page, filter, orderBy, includeDeleted, includeUses: false);
            return QueryMultiSelect<Tag>(p, "cnfg_Tags_Search", null, null);
        }

        public List<Tag> Search(out Dictionary<int, List<TagUsage>> includeUses, int numberOfItems, int page, string filter = "",
            string orderBy = "", bool includeDeleted = false)
        {
            var p = MakeSearchParams(numberOfItems, page, filter, orderBy, includeDeleted, includeUses: true);

            // An out parameter cannot be captured inside a lambda, so usages are gathered in this
            // local dictionary and assigned to the out parameter after the query.
            var includeUsesTemp = new Dictionary<int, List<TagUsage>>();
            var tags = QueryMultiSelect<Tag>(p, "cnfg_Tags_Search", MakeReadMethods<Tag, TagUsage>(
                new ReadMethod<Tag>((tpl, itemDictionary, grid) =>
                    {
                        // Each row of the extra result set is split at the first Id column: the
                        // columns before it map to the tag id and the rest map to a TagUsage. For
                        // example, rows (7, use A) and (7, use B) become includeUsesTemp[7] = [A,
                        // B]. Tags with no usage rows get no key.
                        grid.Read<int, TagUsage, int>((tagId, use) =>
                        {
                            if (includeUsesTemp.ContainsKey(tagId))
                            {
                                includeUsesTemp[tagId].Add(use);
                            }
                            else
                            {
                                includeUsesTemp[tagId] = new List<TagUsage>() { use };
                            }
                            // The returned value is discarded; ToList only forces every row to be
                            // read so that the dictionary is complete.
                            return 1;
                        }, splitOn: "Id").ToList();
                        return;
                    })
                ), a => a.TagId!.Value);

            // Assign result set.
            includeUses = includeUsesTemp;
            return tags;
        }

        /// <summary>
        /// Takes the same filter rules as Search but no paging or ordering values, so it counts
        /// every matching row rather than one page.
        /// </summary>
        public int CountSearch(string filter, bool includeDeleted = false, bool includeUses = false)
        {
            var p = new DynamicParameters();
            if (!string.IsNullOrEmpty(filter)) p.Add("@filter", filter);
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@includeUses", includeUses);
            return Count(p, "cnfg_Tags_CountSearch");
        }

        public virtual Tag Insert(Tag tag, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@name", tag.Name);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            int? newTagId;
            // With Required, the scope joins an ambient transaction if one exists and creates one
            // otherwise. First throws if the procedure returns no row, so the scope is then
            // disposed without Complete and the work is rolled back.
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                var baseTag = Query("cnfg_Tags_Insert", p).First();
                scope.Complete();
                newTagId = baseTag.TagId;
            }

            // The tag is read back after the scope is disposed, so the caller gets the row as
            // stored rather than the object that was passed in.
            return SelectById(newTagId.Value)!;
        }

        public virtual Tag Update(Tag tag, Guid correlationId)
        {
            var p = new DynamicParameters();
            // TagId!.Value throws InvalidOperationException when the tag has no id, before any
            // database call.
            p.Add("@tagId", tag.TagId!.Value);
            p.Add("@name", tag.Name);
            p.Add("@isActive", tag.IsActive);
            p.Add("@isDeleted", tag.IsDeleted);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                // The returned row is ignored. SingleOrDefault throws if the procedure returns
                // more than one row, and then the scope is not completed.
                var _ = Query("cnfg_Tags_Update", p).SingleOrDefault();
                scope.Complete();
            }

            return SelectById(tag.TagId!.Value)!;
        }

        public Tag? SelectById(int tagId)
        {
            var p = new DynamicParameters();
            p.Add("@tagId", tagId);
            return Query("cnfg_Tags_SelectById", p).FirstOrDefault();
        }

        public virtual Tag? SelectByName(string name)
        {
            var p = new DynamicParameters();
            p.Add("@name", name);
            return Query("cnfg_Tags_SelectByName", p).FirstOrDefault();
        }

        public virtual void Delete(Tag tag, Guid correlationId)
        {
            var p = new DynamicParameters();
            // Unlike HardDelete, this passes the tag's nullable TagId as it is, so a tag without
            // an id is not rejected here.
            p.Add("@tagId", tag.TagId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_Tags_Delete");
        }

        public virtual void HardDelete(int tagId, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@tagId", tagId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_Tags_HardDelete");
        }

        public void Clear(int tagId, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@tagId", tagId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_Tags_Clear");
        }

        // Mapping (TagsInItems aggregate)

        public List<Tag> SelectByItem(int itemId, ConfigItemTypes itemType, bool includeDeleted = false)
        {
            var p = new DynamicParameters();
            p.Add("@itemId", itemId);
            p.Add("@itemType", (int)itemType);
            p.Add("@includeDeleted", includeDeleted);
            return Query("cnfg_Tags_SelectByItemId", p);
        }

        public Dictionary<int, List<Tag>> SelectByItems(IEnumerable<int> itemIds, ConfigItemTypes itemType, bool includeDeleted = false)
        {
            var result = new Dictionary<int, List<Tag>>();
            var p = new DynamicParameters();
            // itemIds is enumerated once into a list and sent as the itemIds table parameter;
            // itemType goes in as its integer value.
            IdArrayTableType.AddIdTable(p, itemIds.ToList(), "itemIds");
            p.Add("@itemType", (int)itemType);
            p.Add("@includeDeleted", includeDeleted);

            // The unbraced using covers only the Query call. The mapping callback runs for every
            // row while that call executes, so result is filled before the connection is disposed.
            using (var conn = CreateConnection())
                conn.Query<int, Tag, int>("cnfg_Tags_SelectByItemIds",
                    (itemId, tag) =>
                    {
                        // Rows are split at TagId, so the leading column is the item id. Rows (10,
                        // tag 3) and (10, tag 5) give result[10] = [3, 5]. Items without tags do
                        // not appear as keys.
                        if (!result.ContainsKey(itemId)) result[itemId] = new List<Tag>();
                        result[itemId].Add(tag);
                        return itemId;
                    }, p, splitOn: "TagId", commandType: System.Data.CommandType.StoredProcedure);

            return result;
        }

        public void SetTagsForItem(int itemId, ConfigItemTypes itemType, IEnumerable<Tag> tags, Guid correlationId)
        {
            // A null sequence becomes an empty id list. Null entries and tags without an id are
            // skipped and duplicates are removed, so tags with ids 3, none, 3 and 5 send [3, 5] as
            // the complete set for the merge.
            var tagIds = tags == null
                ? new List<int>()
                : tags.Where(t => t != null && t.TagId.HasValue).Select(t => t.TagId!.Value).Distinct().ToList();

            var p = new DynamicParameters();
            p.Add("@itemId", itemId);
            p.Add("@itemType", (int)itemType);
            IdArrayTableType.AddIdTable(p, tagIds, "tagIds");
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_TagsInItems_Merge");
        }

        public void AddTagToItem(int tagId, int itemId, ConfigItemTypes itemType, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@tagId", tagId);
            p.Add("@itemId", itemId);
            p.Add("@itemType", (int)itemType);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_TagsInItems_Insert");
        }

        public void RemoveTagFromItem(int tagId, int itemId, ConfigItemTypes itemType, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@tagId", tagId);
            p.Add("@itemId", itemId);
            p.Add("@itemType", (int)itemType);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_TagsInItems_Delete");
        }

        public void ClearTagsForItem(int itemId, ConfigItemTypes itemType, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@itemId", itemId);
            p.Add("@itemType", (int)itemType);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            Execute(p, "cnfg_TagsInItems_DeleteByItem");
        }

        /// <summary>
        /// Holds one place where a tag is used; it is filled from the columns from Id onward in the
        /// usage result sets.
        /// </summary>
        public class TagUsage
        {
            public int Id { get; set; }
            public ConfigItemTypes ItemType { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public ArticleDocumentType? DocumentType { get; set; }
        }

        public Dictionary<int, List<TagUsage>> SelectUsage(IEnumerable<int> tagIds)
        {
            var result = new Dictionary<int, List<TagUsage>>();
            var p = new DynamicParameters();
            // As in SelectByItems, rows are split at Id, so the leading column is the tag id, and
            // tags with no usages are left out of the dictionary.
            IdArrayTableType.AddIdTable(p, tagIds.ToList(), "tagIds");

            using (var conn = CreateConnection())
                conn.Query<int, TagUsage, int>("cnfg_Tags_SelectUsage",
                    (tagId, use) =>
                    {
                        if (!result.ContainsKey(tagId)) result[tagId] = new List<TagUsage>();
                        result[tagId].Add(use);
                        return tagId;
                    }, p, splitOn: "Id", commandType: System.Data.CommandType.StoredProcedure);

            return result;
        }

        /// <summary>
        /// Shared by the single-tag operations. ToList reads all rows before the using declaration
        /// disposes the connection at the end of the method, so callers never get a lazy sequence
        /// over a closed connection.
        /// </summary>
        private List<Tag> Query(string procedureName, DynamicParameters p)
        {
            using var cn = CreateConnection();
            return cn.Query<Tag>(procedureName, p, commandType: System.Data.CommandType.StoredProcedure).ToList();
        }
    }
}
