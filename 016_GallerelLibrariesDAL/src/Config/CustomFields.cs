/*
 * Reads and writes custom field definitions through SQL Server stored procedures called with
 * Dapper, and keeps the links between custom values and repository items in step. Every read goes
 * through QueryMultiSelect. CustomFieldReader maps the first result set, and the cached read list
 * from GetDataToFetch reads the custom values and, when asked for, the tags. Insert and Update
 * write the field, its values and its tags in one TransactionScope and then read the field back.
 * The internal WithoutTransaction methods open their own connections and rely on the caller's
 * ambient transaction. They compare old and new values by id to decide which links to insert or
 * delete.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config;

public class CustomFields : DataAccess
{
    /// <summary>
    /// Read steps shared by every query on this instance. GetDataToFetch builds this list on first
    /// use, together with _dataToFetch_withTags, and reuses both afterwards.
    /// </summary>
    private List<QueryMultiSelectData<CustomField>> _dataToFetch;
    private List<QueryMultiSelectData<CustomField>> _dataToFetch_withTags;

    public CustomFields(string connectionString, string currentUser) : base(connectionString, currentUser) { }

    #region SELECT

    /// <summary>
    /// Returns every field with its custom values and tags in one unpaged call; only the deleted
    /// flag is sent, so no paging or filter parameters go to the procedure.
    /// </summary>
    public List<CustomField> SelectAll(bool includeDeleted)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);

        return QueryMultiSelect(parameters, "cnfg_CustomFields_SelectAll", GetDataToFetch(true), customField => customField.CustomFieldId.Value, CustomFieldReader);
    }

    public List<CustomField> SelectAll(bool includeDeleted, int numberOfItems, int page, String filter = "", int? customFieldTypeId = null, Boolean basicModel = false, String orderBy = "", List<Int32> tagIds = null)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        if (customFieldTypeId != null)
        {
            parameters.Add("@customFieldTypeId", customFieldTypeId);
        }

        parameters.Add("@basicModel", basicModel);

        if (!String.IsNullOrEmpty(filter))
        {
            parameters.Add("@s", filter);
        }

        if (!String.IsNullOrWhiteSpace(orderBy))
        {
            parameters.Add("@orderBy", orderBy);
        }

        // Tag ids go through the same base helper that CountAll uses, so pages and counts filter
        // tags alike.
        AddTagIdsFilter(parameters, tagIds);

        return QueryMultiSelect(parameters, "cnfg_CustomFields_SelectAll", GetDataToFetch(true), customField => customField.CustomFieldId.Value, CustomFieldReader);
    }

    /// <summary>
    /// The SelectBy methods for linked items share one pattern: one id parameter and the read list
    /// without tags. Fields come back with their custom values, but tags are not loaded. The
    /// methods are virtual, so a subclass can replace the lookup.
    /// </summary>
    public virtual List<CustomField> SelectByIntegrationId(Int32 integrationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@integrationId", integrationId);

        return QueryMultiSelect(parameters, "cnfg_CustomFieldsInIntegrations_SelectByIntegrationId", GetDataToFetch(false), customField => customField.CustomFieldId.Value, CustomFieldReader);
    }

    public virtual List<CustomField> SelectByServiceId(Int32 serviceId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@serviceId", serviceId);

        return QueryMultiSelect(parameters, "cnfg_CustomFieldsInServices_SelectByServiceId", GetDataToFetch(false), customField => customField.CustomFieldId.Value, CustomFieldReader);
    }

    public virtual List<CustomField> SelectByContractId(Int32 contractId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@contractId", contractId);

        return QueryMultiSelect(parameters, "cnfg_CustomFieldsInContracts_SelectByContractId", GetDataToFetch(false), customField => customField.CustomFieldId.Value, CustomFieldReader);
    }

    public virtual List<CustomField> SelectBySystemId(Int32 systemId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@systemId", systemId);

        return QueryMultiSelect(parameters, "cnfg_CustomFieldsInSystems_SelectBySystemId", GetDataToFetch(false), customField => customField.CustomFieldId.Value, CustomFieldReader);
    }

    public virtual List<CustomField> SelectByEndPointId(Int32 endPointId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@endPointId", endPointId);

        return QueryMultiSelect(parameters, "cnfg_CustomFieldsInEndPoints_SelectByEndPointId", GetDataToFetch(false), customField => customField.CustomFieldId.Value, CustomFieldReader);
    }

    public virtual List<CustomField> SelectByMessageTypeId(Int32 messageTypeId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@messageTypeId", messageTypeId);

        return QueryMultiSelect(parameters, "cnfg_CustomFieldsInMessageTypes_SelectByMessageTypeId", GetDataToFetch(false), customField => customField.CustomFieldId.Value, CustomFieldReader);
    }

    #endregion

    #region INSERT, UPDATE

    /// <summary>
    /// Creates the field, its custom values and its tags as one unit.
    /// TransactionScopeOption.Required joins the caller's ambient transaction if there is one and
    /// otherwise starts a new one. If any step throws, the scope is disposed without Complete and
    /// every write rolls back. The caller's customField is changed: its CustomFieldId is set to the
    /// new id.
    /// </summary>
    public virtual CustomField Insert(CustomField customField, Guid correlationId)
    {
        var customValues = new CustomValues(this.connectionString, this.currentUser);

        var parameters = CreateDefaultParameters(customField, correlationId);

        CustomField insertedEntity;

        using (var trans = new TransactionScope(TransactionScopeOption.Required))
        {
            // 1. Insert main entity (CustomField) to get correct ID
            insertedEntity = QueryMultiSelect(parameters, "cnfg_CustomFields_Insert", GetDataToFetch(true), item => item.CustomFieldId.Value, CustomFieldReader).Single();

            // 1b. Need to replace the old entity object with the one containing the new id
            customField.CustomFieldId = insertedEntity.CustomFieldId.Value;

            // Must SHARE transaction with parent insert!
            customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomField(customField, correlationId);

            // Runs after the new id is copied onto customField, so the tag write sees the new id
            // rather than the unset one.
            WithoutTransaction_SetTagsForItem(customField, correlationId);

            trans.Complete();
        }

        // Reads the field back after the commit, so values and tags come back as stored rather
        // than as passed in; includeDeleted is true so the deleted flag does not limit the lookup.
        return SelectById(insertedEntity.CustomFieldId.Value, includeDeleted: true);
    }

    /// <summary>
    /// Updates the field and rewrites its custom values and tags in one transaction. The delete
    /// call runs before the insert call, both inside the scope, so if the insert or the tag write
    /// throws, the deletion rolls back too. customField must already have an id, because
    /// CustomFieldId.Value at the end throws when it is null.
    /// </summary>
    public CustomField Update(CustomField customField, Guid correlationId)
    {
        var customValues = new CustomValues(this.connectionString, currentUser: this.currentUser);

        var parameters = CreateDefaultParameters(customField, correlationId);
        parameters.Add("@customFieldId", customField.CustomFieldId);
        parameters.Add("@isActive", ((ConfigActiveDeletedItem)customField).IsActive);
        parameters.Add("@isDeleted", ((ConfigDeletedItem)customField).IsDeleted);

        using (var trans = new TransactionScope(TransactionScopeOption.Required))
        {
            // The returned row is discarded; Single only checks that exactly one row came back and
            // otherwise throws, which rolls the scope back.
            QueryMultiSelect(parameters, "cnfg_CustomFields_Update", GetDataToFetch(true), item => item.CustomFieldId.Value, CustomFieldReader).Single();

            // Must SHARE transaction with parent update!
            customValues.WithoutTransaction_DeleteCustomValuesForCustomField(customField, correlationId);

            customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomField(customField, correlationId);

            WithoutTransaction_SetTagsForItem(customField, correlationId);

            trans.Complete();
        }

        return SelectById(customField.CustomFieldId.Value, includeDeleted: true);
    }

    private DynamicParameters CreateDefaultParameters(CustomField customField, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@name", ((StandardItem)customField).Name);
        parameters.Add("@description", ((StandardItem)customField).Description);
        parameters.Add("@webSite", ((StandardItem)customField).WebSite);
        parameters.Add("@valueType", customField.ValueType.CustomFieldTypeId);
        parameters.Add("@singleValue", customField.SingleValue);
        parameters.Add("@domainUser", this.currentUser);
        parameters.Add("@correlationId", correlationId);

        return parameters;
    }

    #endregion

    #region COUNT

    /// <summary>
    /// Counts with the same filter rules as the paged SelectAll: an empty filter and a null type
    /// are left out, so a count matches the pages it describes. For example, a count of 45 with 20
    /// items per page gives three pages, and the last holds 5.
    /// </summary>
    public int CountAll(bool includeDeleted, String filter = "", int? customFieldTypeId = null, List<Int32> tagIds = null)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);

        if (!String.IsNullOrEmpty(filter))
        {
            parameters.Add("@s", filter);
        }

        if (customFieldTypeId != null)
        {
            parameters.Add("@customFieldTypeId", customFieldTypeId);
        }

        AddTagIdsFilter(parameters, tagIds);

        return Count(parameters, "cnfg_CustomFields_CountAll");
    }
    #endregion

    #region DELETE

    /// <summary>
    /// Runs a single procedure in its own scope, joining any ambient transaction. Only the id, the
    /// user and the correlation id are sent, so nothing else on customField is read, and custom
    /// values and tags are not changed here.
    /// </summary>
    public void Delete(CustomField customField, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@customFieldId", customField.CustomFieldId);
        parameters.Add("@domainUser", this.currentUser);
        parameters.Add("@correlationId", correlationId);

        using (var trans = new TransactionScope(TransactionScopeOption.Required))
        {
            Execute(parameters, "cnfg_CustomFields_Delete");

            trans.Complete();
        }
    }
    #endregion

    #region RESTORE 

    /// <summary>
    /// Same parameters and transaction handling as Delete, but it calls the restore procedure.
    /// </summary>
    public void Restore(CustomField customField, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@customFieldId", customField.CustomFieldId);
        parameters.Add("@domainUser", this.currentUser);
        parameters.Add("@correlationId", correlationId);

        using (var trans = new TransactionScope(TransactionScopeOption.Required))
        {
            Execute(parameters, "cnfg_CustomFields_Restore");

            trans.Complete();
        }
    }

    #endregion

    #region SELECT BY NAME

    /// <summary>
    /// Returns null when no row matches and throws if more than one does. Tags are loaded. Insert
    /// and Update pass includeDeleted as true, so their read-back is not limited by the deleted
    /// flag.
    /// </summary>
    public CustomField SelectById(Int32 customFieldId, bool basicModel = false, bool includeDeleted = false)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@customFieldId", customFieldId);
        parameters.Add("@basicModel", basicModel);
        parameters.Add("@includeDeleted", includeDeleted);

        return QueryMultiSelect(parameters, "cnfg_CustomFields_SelectByKey", GetDataToFetch(true), customField => customField.CustomFieldId.Value, CustomFieldReader).SingleOrDefault();
    }

    /// <summary>
    /// Uses FirstOrDefault, so when several rows come back only the first is used, and null comes
    /// back when there are none. Tags are not loaded here, unlike in SelectById.
    /// </summary>
    public CustomField SelectByName(String name)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", name);

        return QueryMultiSelect(parameters, "cnfg_CustomFields_SelectByName", GetDataToFetch(false), customField => customField.CustomFieldId.Value, CustomFieldReader).FirstOrDefault();
    }

    #endregion

    #region INTERNAL

    /// <summary>
    /// Adds value links for a repository item and must run inside the caller's transaction. For
    /// each field now on the item, it finds the field with the same id in oldCustomFields and
    /// inserts only the values the old field lacked. Example: new values with ids 1, 2 and 3
    /// against an old field holding 2 insert links for 1 and 3. A field missing from
    /// oldCustomFields has all its values inserted. SingleOrDefault throws if oldCustomFields holds
    /// the same id twice.
    /// </summary>
    internal void WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(IRepositoryItem repositoryItem, List<CustomField> oldCustomFields, Guid correlationId)
    {
        if (repositoryItem.CustomFields == null)
        {
            return;
        }

        // A null old list is treated as empty, so every current value counts as new.
        if (oldCustomFields == null)
        {
            oldCustomFields = new List<CustomField>();
        }

        foreach (var customField in repositoryItem.CustomFields)
        {
            List<CustomValue> oldCustomValues = null;

            var oldCustomField = oldCustomFields.SingleOrDefault(cf => cf.CustomFieldId.Value == customField.CustomFieldId.Value);

            if (oldCustomField != null)
            {
                oldCustomValues = oldCustomField.CustomValues.ToList(); // Need to clone! We need to do it here due to how Linq works with yield
            }


            WithoutTransaction_InsertCustomValuesForIRepositoryItem(repositoryItem, customField.CustomValues.ToList(), oldCustomValues, correlationId);
        }
    }

    /// <summary>
    /// Removes the value links the item no longer has and must run inside the caller's transaction.
    /// It walks the old fields and looks up each one on the item by id. The local oldCustomValues
    /// actually holds the item's current values and is passed as the new list, while the old
    /// field's values are passed as the old list. A field dropped from the item leaves the local
    /// null, which the callee treats as empty, so all of that field's old values are deleted.
    /// </summary>
    internal void WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(IRepositoryItem repositoryItem, List<CustomField> oldCustomFields, Guid correlationId)
    {
        if (oldCustomFields == null)
        {
            return;
        }

        // Replaces a null list on the caller's item with an empty one, which changes the item
        // itself. The lookup below then finds nothing, so every old value is deleted.
        if (repositoryItem.CustomFields == null)
        {
            repositoryItem.CustomFields = new List<CustomField>();
        }

        foreach (var customField in oldCustomFields)
        {
            List<CustomValue> oldCustomValues = null;

            var oldCustomField = repositoryItem.CustomFields.SingleOrDefault(cf => cf.CustomFieldId.Value == customField.CustomFieldId.Value);

            if (oldCustomField != null)
            {
                oldCustomValues = oldCustomField.CustomValues.ToList(); // Need to clone! We need to do it here due to how Linq works with yield
            }

            WithoutTransaction_DeleteCustomValuesForIRepositoryItem(repositoryItem, oldCustomValues, customField.CustomValues.ToList(), correlationId);
        }
    }

    /// <summary>
    /// Inserts one link for each value whose id is new, using the procedure for the item's
    /// repository type. Except with CustomValue_Id_Comparer returns distinct results, so two new
    /// values with the same id produce one insert. The method returns at once when newCustomValues
    /// is null.
    /// </summary>
    internal void WithoutTransaction_InsertCustomValuesForIRepositoryItem(IRepositoryItem repositoryItem, List<CustomValue> newCustomValues, List<CustomValue> oldCustomValues, Guid correlationId)
    {
        if (newCustomValues == null)
        {
            return;
        }

        if (oldCustomValues == null)
        {
            oldCustomValues = new List<CustomValue>();
        }

        // Execute is given no transaction, so these writes commit or roll back with the caller's
        // TransactionScope.
        using (var conn = CreateConnection())
        {
            // Insert items not in oldCustomValues
            foreach (CustomValue customValue in newCustomValues.Except(oldCustomValues, new CustomValue_Id_Comparer()))
            {
                var parameters = new DynamicParameters();
                parameters.Add("@customValueId", customValue.CustomValueId);
                parameters.Add("@isActive", ((ConfigActiveDeletedItem)customValue).IsActive);
                parameters.Add("@domainUser", this.currentUser);
                parameters.Add("@correlationId", correlationId);

                // The item type chooses both the procedure and the name of the id parameter. The
                // type is the same for every value, so an unhandled type throws on the first value
                // before any insert, and never throws when there is nothing to insert.
                switch (repositoryItem.GetItemType())
                {
                    case RepositoryTypes.Integration:
                        parameters.Add("@integrationId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInIntegrations_Insert", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.Service:
                        parameters.Add("@serviceId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInServices_Insert", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.System:
                        parameters.Add("@systemId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInSystems_Insert", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.MessageType:
                        parameters.Add("@messageTypeId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInMessageTypes_Insert", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.EndPoint:
                        parameters.Add("@endPointId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInEndPoints_Insert", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.Contract:
                        parameters.Add("@contractId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInContracts_Insert", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    default:
                        throw new NotImplementedException($"Could not find any implementation for repository type ({repositoryItem.GetType()})!!");
                }
            }
        }
    }

    internal void WithoutTransaction_DeleteCustomValuesForIRepositoryItem(IRepositoryItem repositoryItem, List<CustomValue> newCustomValues, List<CustomValue> oldCustomValues, Guid correlationId)
    {
        if (oldCustomValues == null)
        {
            return;
        }

        if (newCustomValues == null)
        {
            newCustomValues = new List<CustomValue>();
        }

        using (var conn = CreateConnection())
        {
            // Delete items not in newCustomValues
            foreach (CustomValue customValue in oldCustomValues.Except(newCustomValues, new CustomValue_Id_Comparer()))
            {
                var parameters = new DynamicParameters();

                parameters.Add("@customValueId", customValue.CustomValueId);
                parameters.Add("@domainUser", this.currentUser);
                parameters.Add("@correlationId", correlationId);

                switch (repositoryItem.GetItemType())
                {
                    case RepositoryTypes.Integration:
                        parameters.Add("@integrationId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInIntegrations_Delete", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.Service:
                        parameters.Add("@serviceId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInServices_Delete", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.System:
                        parameters.Add("@systemId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInSystems_Delete", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.MessageType:
                        parameters.Add("@messageTypeId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInMessageTypes_Delete", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.EndPoint:
                        parameters.Add("@endPointId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInEndPoints_Delete", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    case RepositoryTypes.Contract:
                        parameters.Add("@contractId", repositoryItem.GetItemId());

                        conn.Execute("cnfg_CustomValuesInContracts_Delete", parameters, commandType: CommandType.StoredProcedure);
                        break;
                    default:
                        throw new NotImplementedException($"Could not find any implementation for repository type ({repositoryItem.GetType()})!!");
                }
            }
        }
    }

    /// <summary>
    /// Builds both read lists together on the first call, whichever flag is passed, and then
    /// returns the cached one. Both lists read custom values first, and the tag list adds the tag
    /// read after them. Every caller in this class passes the flag explicitly rather than relying
    /// on the default of false.
    /// </summary>
    private List<QueryMultiSelectData<CustomField>> GetDataToFetch(bool withTags = false)
    {
        if (_dataToFetch == null)
        {
            _dataToFetch =
                [
                    MakeReadMethod<CustomField, CustomValue>(ReadCustomValues)
                ];

            _dataToFetch_withTags =
                [
                    MakeReadMethod<CustomField, CustomValue>(ReadCustomValues),
                    MakeTagsReadMethod<CustomField>()
                ];
        }

        return withTags ? _dataToFetch_withTags : _dataToFetch;
    }

    /// <summary>
    /// Maps the first result set. Columns before CustomFieldTypeId fill the CustomField, and the
    /// columns from CustomFieldTypeId on fill the CustomFieldType, which becomes the field's
    /// ValueType. The result is buffered into a list.
    /// </summary>
    private List<CustomField> CustomFieldReader(SqlMapper.GridReader grid)
    {
        return grid.Read<CustomField, CustomFieldType, CustomField>((customField, customFieldType) =>
        {
            customField.ValueType = customFieldType;

            return customField;
        }, splitOn: "CustomFieldTypeId").ToList();
    }

    /// <summary>
    /// Attaches custom values to their fields. Each row starts with the owning field's id, followed
    /// by the value columns from data.SplitOn on. The dictionary lookup throws KeyNotFoundException
    /// if a value names a field that was not read in the first result set. Each value takes its
    /// field's ValueType, so all values of one field share one type object. The mapper's return
    /// value of 1 is a placeholder, and ToList only forces every row to be read.
    /// </summary>
    private void ReadCustomValues(QueryMultiSelectData<CustomField> data, Dictionary<int, CustomField> itemDictionary, SqlMapper.GridReader grid)
    {
        grid.Read<int, CustomValue, int>((customFieldId, customValue) =>
        {
            CustomField customField = itemDictionary[customFieldId];
            customValue.ValueType = customField.ValueType;
            customField.CustomValues.Add(customValue);

            return 1;
        }, data.SplitOn).ToList();
    }

    #endregion


    /// <summary>
    /// Returns CustomField
    /// </summary>
    /// <param name="customFieldId"></param>
    /// <param name="basicModel"></param>
    /// <returns></returns>
    [System.Obsolete("Use SelectById", true)]
    public Gallerel.Libraries.Model.Config.CustomField SelectByKey(int customFieldId, bool basicModel = false)
    {
        // Kept only for callers already compiled against it. The obsolete error flag stops new
        // code from calling it.
        return SelectById(customFieldId, basicModel, false);
    }
}
