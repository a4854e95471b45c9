using System.Data;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Provides data access methods for managing custom field types in the system.
/// </summary>
public class CustomFieldTypes : DataAccess
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomFieldTypes" /> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="currentUser">The current user.</param>
    public CustomFieldTypes(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Selects all custom field types from the database.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">Free text search filter.</param>
    /// <returns>Returns an IEnumerable of CustomFieldType objects.</returns>
    public IEnumerable<CustomFieldType> SelectAll(
        bool includeDeleted,
        int numberOfItems,
        int page,
        string filter = "")
    {
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);

        // The filter parameter is left out when the filter is null or empty, so the procedure
        // falls back to its own default instead of receiving an empty string.
        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        return this.Query(p, "cnfg_CustomFieldTypes_SelectAll");
    }

    /// <summary>
    /// Creates a new custom field type in the database.
    /// </summary>
    /// <param name="customField">The custom field to create.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>Returns the created CustomFieldType object.</returns>
    public virtual CustomFieldType Insert(CustomFieldType customField, Guid correlationId)
    {
        using (var conn = this.CreateConnection())
        {
            var queryParameters = new DynamicParameters();
            queryParameters.Add("@pluginGUID", customField.PluginGUID);
            queryParameters.Add("@name", customField.Name);
            queryParameters.Add("@description", customField.Description);
            queryParameters.Add("@webSite", customField.WebSite);
            queryParameters.Add("@settings", customField.Settings);
            queryParameters.Add("@settingsSchema", customField.SettingsSchema);

            queryParameters.Add("@version", customField.Version);

            queryParameters.Add("@domainUser", this.currentUser);
            queryParameters.Add("@correlationId", correlationId);

            // With Required, the scope joins a caller's ambient transaction if one exists. In that
            // case the insert only commits when the outer scope completes.
            using (var ts = new TransactionScope(TransactionScopeOption.Required))
            {
                // The connection is created outside the scope but is still closed at this point.
                // Dapper opens it here, inside the TransactionScope, so it enlists in the ambient
                // transaction.
                customField = conn.Query<CustomFieldType>("cnfg_CustomFieldTypes_Insert",
                    queryParameters, commandType: CommandType.StoredProcedure).FirstOrDefault();

                // Complete must be called before the scope is disposed. Disposing without it rolls
                // back the insert, including when the procedure throws.
                ts.Complete();

                return customField;
            }
        }
    }

    /// <summary>
    /// Counts the total number of custom field types.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="filter">Free text search filter.</param>
    /// <returns>Returns the total number of custom field types.</returns>
    public int CountAll(bool includeDeleted, string filter = "")
    {
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);

        // As in SelectAll, an empty or null filter sends no parameter, so the count covers every
        // row allowed by includeDeleted.
        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@s", filter);
        }

        return this.Count(p, "cnfg_CustomFieldTypes_CountAll");
    }

    /// <summary>
    /// Deletes a custom field type from the database.
    /// </summary>
    /// <param name="customField">The custom field to delete.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void Delete(CustomFieldType customField, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@customFieldTypeId", customField.CustomFieldTypeId);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        // Delete and the audit data (user, correlation id) run as one unit. The shared Execute
        // helper's connection opens inside this scope and enlists in it.
        using (var ts = new TransactionScope(TransactionScopeOption.Required))
        {
            this.Execute(p, "cnfg_CustomFieldTypes_Delete");
            ts.Complete();
        }
    }

    /// <summary>
    /// Updates a custom field type in the database.
    /// </summary>
    /// <param name="customField">The custom field to update.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>Returns the updated CustomFieldType object.</returns>
    public CustomFieldType Update(CustomFieldType customField, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@customFieldTypeId", customField.CustomFieldTypeId);
        p.Add("@pluginGUID", customField.PluginGUID);
        p.Add("@name", customField.Name);
        p.Add("@description", customField.Description);
        p.Add("@webSite", customField.WebSite);
        p.Add("@settings", customField.Settings);
        p.Add("@settingsSchema", customField.SettingsSchema);

        p.Add("@version", customField.Version);
        p.Add("@domainUser", this.currentUser);
        // IsDeleted is passed through, so an update can also set or clear the deleted flag.
        p.Add("@isDeleted", customField.IsDeleted);
        p.Add("@correlationId", correlationId);

        // The returned object is the row produced by the procedure, replacing the caller's
        // instance. It is null when the procedure returns no row.
        using (var ts = new TransactionScope(TransactionScopeOption.Required))
        {
            // FirstOrDefault yields null when no row comes back, so callers must handle a null
            // result.
            customField = this.Query(p, "cnfg_CustomFieldTypes_Update").FirstOrDefault();
            ts.Complete();
        }

        return customField;
    }

    /// <summary>
    /// Selects a custom field type by its key.
    /// </summary>
    /// <param name="customFieldTypeId">The custom field type identifier.</param>
    /// <returns>Returns the selected CustomFieldType object.</returns>
    [Obsolete("Use SelectById", true)]
    public CustomFieldType SelectByKey(int customFieldTypeId)
    {
        // Marked obsolete with error set to true, so any call fails to compile. It only forwards
        // to SelectById.
        return this.SelectById(customFieldTypeId);
    }

    /// <summary>
    /// SelectById the by primary key.
    /// </summary>
    /// <param name="customFieldTypeId">The custom field type identifier.</param>
    /// <returns>
    /// Returns a <see cref="CustomFieldType" /> object.
    /// </returns>
    public CustomFieldType SelectById(int customFieldTypeId)
    {
        var p = new DynamicParameters();
        p.Add("@customFieldTypeId", customFieldTypeId);

        // Returns null when no custom field type has this identifier.
        return this.Query(p, "cnfg_CustomFieldTypes_SelectByKey").FirstOrDefault();
    }

    /// <summary>
    /// Selects a custom field type by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Returns the selected CustomFieldType object.</returns>
    public CustomFieldType SelectByName(string name)
    {
        var p = new DynamicParameters();
        p.Add("@name", name);

        // If several rows share the name, only the first one the procedure returns is used.
        // Returns null when none match.
        return this.Query(p, "cnfg_CustomFieldTypes_SelectByName").FirstOrDefault();
    }

    private IEnumerable<CustomFieldType> Query(DynamicParameters p, string procedureName)
    {
        using (var conn = this.CreateConnection())
        {
            // Dapper buffers results by default, so the rows are fully read before the connection
            // is disposed. A streamed (unbuffered) query would fail once the using block exits.
            return conn.Query<CustomFieldType>(
                procedureName,
                p,
                commandType: CommandType.StoredProcedure);
        }
    }
}
