/*
 * Reads and writes custom field definitions and links their values to configuration items, all
 * through stored procedures called with Dapper. Every read goes through the private Query helper.
 * Query multi-maps each row into a field, its value type and an optional value, and folds
 * consecutive rows of one field into a single object. Insert and Update run the field write and
 * the value rewrite in one TransactionScope, using a separate CustomValues instance for the
 * values, and then reread the saved field. The internal WithoutTransaction methods compare an
 * item's current and previous custom fields and insert or delete only the values that differ,
 * choosing the procedure by the item's type; they open no scope of their own.
 */
using System.Linq;
using Dapper;

namespace Gallerel.Libraries.DAL.Config;
/// <summary>
/// E.g. to extend any existing entity (e.g. an integration, a service or a system) with additional information.
/// </summary>
public class CustomFields : Gallerel.Libraries.DAL.Base.DataAccess
{
    public CustomFields(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// All CustomFields
    /// </summary>
    /// <returns>List of CustomFields</returns>
    public System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> SelectAll(bool includeDeleted)
    {
        // Uses the same procedure as the paged overload but sends only @includeDeleted, so the
        // paging, filter, type and ordering parameters are left out entirely.
        var Parameters = new Dapper.DynamicParameters();

        Parameters.Add("@includeDeleted", includeDeleted);

        return Query(Parameters, "cnfg_CustomFields_SelectAll");
    }

    /// <summary>
    /// All CustomFields with support for filters and paging
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <param name="numberOfItems"></param>
    /// <param name="page"></param>
    /// <param name="filter"></param>
    /// <param name="customFieldTypeId"></param>
    /// <param name="basicModel"></param>
    /// <param name="orderBy"></param>
    /// <returns></returns>
    public System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", int? customFieldTypeId = default, bool basicModel = false, string orderBy = "")
    {
        var Parameters = new Dapper.DynamicParameters();

        Parameters.Add("@includeDeleted", includeDeleted);

        // Both paging values are passed through unchecked; the procedure decides how they combine,
        // including whether the first page is 0 or 1.
        Parameters.Add("@numberOfItems", numberOfItems);
        Parameters.Add("@page", page);

        // For an int? the default is null, so this test only skips the parameter when no type is
        // given; a type id of 0 is still sent.
        if (customFieldTypeId != default)
        {
            Parameters.Add("@customFieldTypeId", customFieldTypeId);
        }

        Parameters.Add("@basicModel", basicModel);

        // filter and orderBy are tested differently: a filter of "  " is still sent as @s, while
        // an orderBy of "  " is dropped because IsNullOrWhiteSpace rejects it.
        if (!string.IsNullOrEmpty(filter))
        {
            Parameters.Add("@s", filter);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            Parameters.Add("@orderBy", orderBy);
        }

        return Query(Parameters, "cnfg_CustomFields_SelectAll");
    }

    /// <summary>
    /// Select CustomFields By IntegrationId
    /// </summary>
    /// <param name="integrationId"></param>
    /// <returns></returns>
    public virtual System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> SelectByIntegrationId(int integrationId)
    {
        // The six SelectBy...Id methods differ only in the id parameter name and the procedure
        // they call, and all return fields through the grouping Query, with each field's values
        // attached to it.
        var Parameters = new Dapper.DynamicParameters();
        Parameters.Add("@integrationId", integrationId);

        return Query(Parameters, "cnfg_CustomFieldsInIntegrations_SelectByIntegrationId");
    }

    /// <summary>
    /// Select CustomFields By ServiceId
    /// </summary>
    /// <param name="serviceId"></param>
    /// <returns></returns>
    public virtual System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> SelectByServiceId(int serviceId)
    {
        var Parameters = new Dapper.DynamicParameters();
        Parameters.Add("@serviceId", serviceId);

        return Query(Parameters, "cnfg_CustomFieldsInServices_SelectByServiceId");
    }

    /// <summary>
    /// Select CustomFields By ContractId
    /// </summary>
    /// <param name="contractId"></param>
    /// <returns></returns>
    public virtual System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> SelectByContractId(int contractId)
    {
        var Parameters = new Dapper.DynamicParameters();
        Parameters.Add("@contractId", contractId);

        return Query(Parameters, "cnfg_CustomFieldsInContracts_SelectByContractId");
    }

    /// <summary>
    /// Select CustomFields By SystemId
    /// </summary>
    /// <param name="systemId"></param>
    /// <returns></returns>
    public virtual System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> SelectBySystemId(int systemId)
    {
        var Parameters = new Dapper.DynamicParameters();
        Parameters.Add("@systemId", systemId);

        return Query(Parameters, "cnfg_CustomFieldsInSystems_SelectBySystemId");
    }

    /// <summary>
    /// Select CustomFields By EndPointId
    /// </summary>
    /// <param name="endPointId"></param>
    /// <returns></returns>
    public virtual System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> SelectByEndPointId(int endPointId)
    {
        var Parameters = new Dapper.DynamicParameters();
        Parameters.Add("@endPointId", endPointId);

        return Query(Parameters, "cnfg_CustomFieldsInEndPoints_SelectByEndPointId");
    }

    /// <summary>
    /// Select CustomFields By MessageTypeId
    /// </summary>
    /// <param name="messageTypeId"></param>
    /// <returns></returns>
    public virtual System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> SelectByMessageTypeId(int messageTypeId)
    {
        var Parameters = new Dapper.DynamicParameters();
        Parameters.Add("@messageTypeId", messageTypeId);

        return Query(Parameters, "cnfg_CustomFieldsInMessageTypes_SelectByMessageTypeId");
    }

    /// <summary>
    /// Insert
    /// </summary>
    /// <param name="customField"></param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    public virtual Gallerel.Libraries.Model.Config.CustomField Insert(Gallerel.Libraries.Model.Config.CustomField customField, System.Guid correlationId)
    {
        // Instanciate class to be able to execute its 'WithoutTransaction' methods and run inside the same Transaction!!
        var customValues = new DAL.Config.CustomValues(this.connectionString, this.currentUser);
        // Parameters are built before the scope opens, but CreateDefaultParameters only reads the
        // model and currentUser, so no database work happens outside the transaction.
        var Parameters = CreateDefaultParameters(customField, correlationId);
        Gallerel.Libraries.Model.Config.CustomField result;

        // Required joins the caller's ambient transaction if there is one and otherwise starts a
        // new one; if the field insert or the value write throws, Complete is never reached and
        // the scope rolls back when disposed.
        using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
        {
            // CustomField
            result = this.Query(Parameters, "cnfg_CustomFields_Insert").Single();

            // CustomValues
            customField.CustomFieldId = result.CustomFieldId.Value;
            // The id from the insert procedure has just been copied onto the caller's own object,
            // which the value write needs to link values to the new field; the .Single() above
            // throws unless the procedure produced exactly one field.
            customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomField(customField, correlationId);

            // Complete only marks the scope as successful; the commit happens when the using block
            // disposes it, or later if an outer scope owns the transaction.
            scope.Complete();
        }

        // The reread runs after the scope is disposed and passes includeDeleted: true, so the
        // saved field is requested even if its row is marked deleted.
        return SelectById(result.CustomFieldId.Value, includeDeleted: true);
    }

    /// <summary>
    /// Update 
    /// </summary>
    /// <param name="customField"></param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    public Gallerel.Libraries.Model.Config.CustomField Update(Gallerel.Libraries.Model.Config.CustomField customField, System.Guid correlationId)
    {
        // Instanciate class to be able to execute its 'WithoutTransaction' methods and run inside the same Transaction!!
        var customValues = new DAL.Config.CustomValues(this.connectionString, this.currentUser);

        // Update starts from the same column set as Insert and adds the key and both flags, so
        // IsActive and IsDeleted can also be changed here, not only through Delete and Restore.
        var Parameters = CreateDefaultParameters(customField, correlationId);

        Parameters.Add("@customFieldId", customField.CustomFieldId);
        Parameters.Add("@isActive", customField.IsActive);
        Parameters.Add("@isDeleted", customField.IsDeleted);

        // The field update, the removal of its values and their reinsertion from
        // customField.CustomValues run in that order inside one scope, so they are committed
        // together or not at all.
        using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
        {
            // Update CustomField
            this.Query(Parameters, "cnfg_CustomFields_Update").Single();

            // CustomValues 
            customValues.WithoutTransaction_DeleteCustomValuesForCustomField(customField, correlationId);
            customValues.WithoutTransaction_InsertOrUpdateCustomValuesForCustomField(customField, correlationId);

            scope.Complete();
        }

        // Returns the field as stored after the commit; .Value requires the caller's CustomFieldId
        // to be set.
        return SelectById(customField.CustomFieldId.Value, includeDeleted: true);
    }

    /// <summary>
    /// Create Default Parameters
    /// </summary>
    /// <param name="customField"></param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    private Dapper.DynamicParameters CreateDefaultParameters(Gallerel.Libraries.Model.Config.CustomField customField, System.Guid correlationId)
    {
        // Holds the columns shared by Insert and Update. ValueType must not be null, because its
        // CustomFieldTypeId is read. @domainUser always comes from the instance and never from the
        // model.
        var Parameters = new Dapper.DynamicParameters();

        Parameters.Add("@name", customField.Name);
        Parameters.Add("@description", customField.Description);
        Parameters.Add("@webSite", customField.WebSite);
        Parameters.Add("@valueType", customField.ValueType.CustomFieldTypeId);
        Parameters.Add("@singleValue", customField.SingleValue);
        Parameters.Add("@domainUser", this.currentUser);
        Parameters.Add("@correlationId", correlationId);

        return Parameters;
    }

    /// <summary>
    /// Count
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <param name="filter"></param>
    /// <param name="customFieldTypeId"></param>
    /// <returns></returns>
    public int CountAll(bool includeDeleted, string filter = "", int? customFieldTypeId = default)
    {
        // Uses the same tests for filter and type as the paged SelectAll, but has no paging or
        // ordering; as there, a type id of 0 is sent and only null is skipped.
        var Parameters = new Dapper.DynamicParameters();

        Parameters.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            Parameters.Add("@s", filter);
        }

        if (customFieldTypeId != null)
        {
            Parameters.Add("@customFieldTypeId", customFieldTypeId);
        }

        return Count(Parameters, "cnfg_CustomFields_CountAll");
    }

    /// <summary>
    /// Delete
    /// </summary>
    /// <param name="customField"></param>
    /// <param name="correlationId"></param>
    public void Delete(Gallerel.Libraries.Model.Config.CustomField customField, System.Guid correlationId)
    {
        // Delete and Restore build identical parameters, the key plus the two audit values, and
        // differ only in the procedure they call.
        var Parameters = new Dapper.DynamicParameters();
        Parameters.Add("@customFieldId", customField.CustomFieldId);
        Parameters.Add("@domainUser", this.currentUser);
        Parameters.Add("@correlationId", correlationId);

        // Because the scope is Required, a caller's ambient transaction is joined; the delete then
        // commits only when the outermost scope completes.
        using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
        {
            Execute(Parameters, "cnfg_CustomFields_Delete");

            scope.Complete();
        }
    }

    /// <summary>
    /// Restore
    /// </summary>
    /// <param name="customField"></param>
    /// <param name="correlationId"></param>
    public void Restore(Gallerel.Libraries.Model.Config.CustomField customField, System.Guid correlationId)
    {
        var Parameters = new Dapper.DynamicParameters();
        Parameters.Add("@customFieldId", customField.CustomFieldId);
        Parameters.Add("@domainUser", this.currentUser);
        Parameters.Add("@correlationId", correlationId);

        using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
        {
            Execute(Parameters, "cnfg_CustomFields_Restore");

            scope.Complete();
        }
    }

    /// <summary>
    /// Select By Id
    /// </summary>
    /// <param name="customFieldId"></param>
    /// <param name="basicModel"></param>
    /// <param name="includeDeleted"></param>
    /// <returns></returns>
    public Gallerel.Libraries.Model.Config.CustomField SelectById(int customFieldId, bool basicModel = false, bool includeDeleted = false)
    {
        // Returns null when no field matches, and SingleOrDefault throws if the grouped result
        // holds more than one field.
        var Parameters = new Dapper.DynamicParameters();

        Parameters.Add("@customFieldId", customFieldId);

        Parameters.Add("@basicModel", basicModel);
        Parameters.Add("@includeDeleted", includeDeleted);

        return Query(Parameters, "cnfg_CustomFields_SelectByKey").SingleOrDefault();
    }

    /// <summary>
    /// Select By Name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public Gallerel.Libraries.Model.Config.CustomField? SelectByName(string name)
    {
        // FirstOrDefault returns the first field when several share the name and null when none
        // does.
        var Parameters = new Dapper.DynamicParameters();

        Parameters.Add("@name", name);

        return Query(Parameters, "cnfg_CustomFields_SelectByName").FirstOrDefault();
    }

    /// <summary>
    /// WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem
    /// </summary>
    /// <param name="repositoryItem"></param>
    /// <param name="oldCustomFields"></param>
    /// <param name="correlationId"></param>
    internal void WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(Gallerel.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> oldCustomFields, System.Guid correlationId)
    {
        // A null CustomFields list ends the method with no writes; an empty list simply loops zero
        // times.
        if (repositoryItem.CustomFields == null)
            return;

        // A null previous list is treated as empty, so every value of every field counts as new
        // and is inserted.
        if (oldCustomFields == null)
        {
            oldCustomFields = new System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField>();
        }

        // Insert or Update, Id must be present... 
        foreach (var customField in repositoryItem.CustomFields)
        {
            System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomValue> oldCustomValues = null;
            // SingleOrDefault throws if two previous fields share this id, and .Value throws if
            // either field's id is null; when no previous field matches, oldCustomValues stays
            // null.
            var oldCustomField = oldCustomFields.SingleOrDefault(cf => cf.CustomFieldId.Value == customField.CustomFieldId.Value);
            if (oldCustomField != null)
            {
                oldCustomValues = oldCustomField.CustomValues.ToList();
            }

            // Passes this field's new values and its previous values, if any; for a field the item
            // did not have before, all of its values are inserted.
            WithoutTransaction_InsertCustomValuesForIRepositoryItem(repositoryItem,
                customField.CustomValues.ToList(),
                oldCustomValues, correlationId);
        }
    }

    /// <summary>
    /// WithoutTransaction_DeleteCustomFieldsForIRepositoryItem
    /// </summary>
    /// <param name="repositoryItem"></param>
    /// <param name="oldCustomFields"></param>
    /// <param name="correlationId"></param>
    internal void WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(Gallerel.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> oldCustomFields, System.Guid correlationId)
    {
        // This mirrors the insert walk: it loops over the previous fields and looks up each one on
        // the item as it is now, so the roles of the two lists are swapped.
        if (oldCustomFields == null)
            return;

        // Replacing a null list with an empty one writes back onto the caller's item. It also
        // makes every previous field count as removed, so all of that field's values are deleted.
        if (repositoryItem.CustomFields == null)
        {
            repositoryItem.CustomFields = new System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField>();
        }

        // Remove old items...
        foreach (var customField in oldCustomFields)
        {
            System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomValue> oldCustomValues = null;
            var oldCustomField = repositoryItem.CustomFields.SingleOrDefault(cf => cf.CustomFieldId.Value == customField.CustomFieldId.Value);
            if (oldCustomField != null)
            {
                oldCustomValues = oldCustomField.CustomValues.ToList();
            }
            // Argument order matters here. The item's current values go in as newCustomValues and
            // the previous field's values as oldCustomValues, although the local variable holding
            // the current values is named oldCustomValues. For example, previous {4,5} against
            // current {5} deletes value 4.
            WithoutTransaction_DeleteCustomValuesForIRepositoryItem(repositoryItem,
                oldCustomValues,
                customField.CustomValues.ToList(), correlationId);
        }
    }

    /// <summary>
    /// WithoutTransaction_InsertCustomValuesForIRepositoryItem
    /// </summary>
    /// <param name="repositoryItem"></param>
    /// <param name="newCustomValues"></param>
    /// <param name="oldCustomValues"></param>
    /// <param name="correlationId"></param>
    internal void WithoutTransaction_InsertCustomValuesForIRepositoryItem(Gallerel.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomValue> newCustomValues, System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomValue> oldCustomValues, System.Guid correlationId)
    {
        // A null new list means nothing to add; a null old list is treated as empty, so every new
        // value is inserted.
        if (newCustomValues == null)
            return;

        if (oldCustomValues == null)
        {
            oldCustomValues = new System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomValue>();
        }

        // One connection serves every insert in the loop and no scope is opened here, so atomicity
        // depends on a transaction the caller already holds.
        using (var db = this.CreateConnection())
        {
            // Insert CustomValues not already present....
            foreach (Gallerel.Libraries.Model.Config.CustomValue customValue in newCustomValues.Except(oldCustomValues, new Model.Config.Comparers.CustomValue_Id_Comparer()))
            {
                // Except yields the new values that CustomValue_Id_Comparer finds no match for
                // among the old ones, and it also drops duplicates among the new values; if the
                // comparer matches on CustomValueId, new {1,2,3} against old {2} inserts 1 and 3.
                var Parameters = new Dapper.DynamicParameters();

                Parameters.Add("@customValueId", customValue.CustomValueId);
                Parameters.Add("@isActive", customValue.IsActive);

                Parameters.Add("@domainUser", this.currentUser);

                Parameters.Add("@correlationId", correlationId);

                // Each branch adds the item's id under a type-specific name and calls the matching
                // link procedure; the cast to IConfigItem throws InvalidCastException if the item
                // does not implement it.
                switch (repositoryItem.GetItemType())
                {
                    case Gallerel.Libraries.Model.Config.RepositoryTypes.INTEGRATION:

                        Parameters.Add("@integrationId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInIntegrations_Insert", Parameters, commandType: System.Data.CommandType.StoredProcedure);
                        break;

                    case Gallerel.Libraries.Model.Config.RepositoryTypes.SERVICE:

                        Parameters.Add("@serviceId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInServices_Insert", Parameters, commandType: System.Data.CommandType.StoredProcedure);
                        break;

                    case Gallerel.Libraries.Model.Config.RepositoryTypes.SYSTEM:

                        Parameters.Add("@systemId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInSystems_Insert", Parameters, commandType: System.Data.CommandType.StoredProcedure);
                        break;

                    case Gallerel.Libraries.Model.Config.RepositoryTypes.MESSAGE_TYPE:

                        Parameters.Add("@messageTypeId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInMessageTypes_Insert", Parameters, commandType: System.Data.CommandType.StoredProcedure);
                        break;

                    case Gallerel.Libraries.Model.Config.RepositoryTypes.ENDPOINT:

                        Parameters.Add("@endPointId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInEndPoints_Insert", Parameters, commandType: System.Data.CommandType.StoredProcedure);
                        break;

                    case Gallerel.Libraries.Model.Config.RepositoryTypes.CONTRACT:

                        Parameters.Add("@contractId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInContracts_Insert", Parameters, commandType: System.Data.CommandType.StoredProcedure);
                        break;

                    default:
                        // The item type is the same for every value, so an unhandled type throws
                        // on the first value before any insert runs; with nothing to insert, it
                        // does not throw at all.
                        throw new System.NotImplementedException($"Could not find any implementation for repository type ({repositoryItem.GetType()})!!");
                }
            }
        }
    }

    /// <summary>
    /// WithoutTransaction_DeleteCustomValuesForIRepositoryItem
    /// </summary>
    /// <param name="repositoryItem"></param>
    /// <param name="newCustomValues"></param>
    /// <param name="oldCustomValues"></param>
    /// <param name="correlationId"></param>
    internal void WithoutTransaction_DeleteCustomValuesForIRepositoryItem(Gallerel.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomValue> newCustomValues, System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomValue> oldCustomValues, System.Guid correlationId)
    {
        // A null old list means nothing was linked before, so nothing is deleted; a null new list
        // becomes empty, so every old value is removed.
        if (oldCustomValues == null)
            return;

        // Remove CustomValues not needed....
        if (newCustomValues == null)
        {
            newCustomValues = new System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomValue>();
        }

        using (var db = this.CreateConnection())
        {
            // This is the reverse set difference of the insert: with a comparer on CustomValueId,
            // old {4,5} against new {5} deletes 4. Unlike the insert, no @isActive is sent.
            foreach (Gallerel.Libraries.Model.Config.CustomValue customValue in oldCustomValues.Except(newCustomValues, new Model.Config.Comparers.CustomValue_Id_Comparer()))
            {
                var Parameters = new Dapper.DynamicParameters();

                Parameters.Add("@customValueId", customValue.CustomValueId);

                Parameters.Add("@domainUser", this.currentUser);
                Parameters.Add("@correlationId", correlationId);

                switch (repositoryItem.GetItemType())
                {
                    case Gallerel.Libraries.Model.Config.RepositoryTypes.INTEGRATION:

                        Parameters.Add("@integrationId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInIntegrations_Delete", Parameters, commandType: System.Data.CommandType.StoredProcedure);

                        break;
                    case Gallerel.Libraries.Model.Config.RepositoryTypes.SERVICE:

                        Parameters.Add("@serviceId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInServices_Delete", Parameters, commandType: System.Data.CommandType.StoredProcedure);

                        break;
                    case Gallerel.Libraries.Model.Config.RepositoryTypes.SYSTEM:

                        Parameters.Add("@systemId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInSystems_Delete", Parameters, commandType: System.Data.CommandType.StoredProcedure);

                        break;
                    case Gallerel.Libraries.Model.Config.RepositoryTypes.MESSAGE_TYPE:

                        Parameters.Add("@messageTypeId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInMessageTypes_Delete", Parameters, commandType: System.Data.CommandType.StoredProcedure);

                        break;
                    case Gallerel.Libraries.Model.Config.RepositoryTypes.ENDPOINT:

                        Parameters.Add("@endPointId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInEndPoints_Delete", Parameters, commandType: System.Data.CommandType.StoredProcedure);
                        break;

                    case Gallerel.Libraries.Model.Config.RepositoryTypes.CONTRACT:

                        Parameters.Add("@contractId", ((Gallerel.Libraries.Model.Config.Interfaces.IConfigItem)repositoryItem).GetItemId());

                        _ = db.Execute("cnfg_CustomValuesInContracts_Delete", Parameters, commandType: System.Data.CommandType.StoredProcedure);
                        break;

                    default:
                        // As in the insert, the type does not change between values, so this
                        // throws before any delete runs, and never throws when there is nothing to
                        // delete.
                        throw new System.NotImplementedException($"Could not find any implementation for repository type ({repositoryItem.GetType()})!!");
                }
            }
        }
    }

    /// <summary>
    /// Query
    /// </summary>
    /// <param name="p"></param>
    /// <param name="procedureName"></param>
    /// <returns></returns>
    private System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField> Query(Dapper.DynamicParameters p, string procedureName)
    {
        // current carries the field being built from one row callback to the next and starts as
        // null on each call of Query.
        Gallerel.Libraries.Model.Config.CustomField current = null;

        var customFields = new System.Collections.Generic.List<Gallerel.Libraries.Model.Config.CustomField>();

        using (var db = CreateConnection())
        {
            // Each row is split into a CustomField, a CustomFieldType starting at column
            // CustomFieldTypeId and a CustomValue starting at CustomValueId; cv arrives as null
            // for rows that carry no value.
            _ = db.Query<Gallerel.Libraries.Model.Config.CustomField, Gallerel.Libraries.Model.Config.CustomFieldType, Gallerel.Libraries.Model.Config.CustomValue, Gallerel.Libraries.Model.Config.CustomField>(
                procedureName,
                (cf, ct, cv) =>
                {
                    // CustomField
                    if (current == null || current.CustomFieldId != cf.CustomFieldId)
                    {
                        // A new entry starts only when the id differs from the previous row's, so
                        // all rows of one field must arrive together or the field is listed twice;
                        // ValueType is taken from that first row alone.
                        cf.CustomValues = new System.Collections.ObjectModel.Collection<Gallerel.Libraries.Model.Config.CustomValue>();
                        customFields.Add(cf);
                        current = cf;

                        current.ValueType = ct;
                    }

                    // CustomValue
                    if (cv != null)
                    {
                        // A value whose CustomValueId is already attached is skipped, so repeated
                        // rows do not duplicate it, and each added value shares its field's
                        // ValueType object.
                        if (!current.CustomValues.Any(customValue => customValue.CustomValueId == cv.CustomValueId))
                        {
                            cv.ValueType = current.ValueType;
                            current.CustomValues.Add(cv);
                        }
                    }

                    // What the mapping returns, and what db.Query returns, is discarded; results
                    // are collected only in customFields.
                    return cf;

                }, p, splitOn: "CustomFieldTypeId,CustomValueId", commandType: System.Data.CommandType.StoredProcedure);
        }

        // The list is empty when the procedure returns no rows, and it is never null.
        return customFields;
    }
}
