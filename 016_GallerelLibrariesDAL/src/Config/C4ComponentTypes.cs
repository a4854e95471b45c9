/*
 * Wraps the cnfg_C4ComponentTypes stored procedures: each method packs its arguments into Dapper
 * DynamicParameters and hands them, with a procedure name, to a query helper inherited from
 * DataAccess. Lookups, searches, counts and the name check take only their arguments, while every
 * writing call (insert, update, delete, restore, hard delete) also sends the constructor's
 * currentUser as @domainUser along with the caller's correlationId. Results come back as
 * C4ComponentTypeModel rows, usage rows, a scalar or refusal rows, depending on the procedure.
 */
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.DAL.TableTypes;
using Dapper;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Handles all database interactions for the cnfg_C4ComponentTypes table.
/// </summary>
public class C4ComponentTypes : DataAccess
{
    /// <summary>
    /// Both strings are passed to DataAccess; currentUser is later read back as the audit user for
    /// the writing procedures.
    /// </summary>
    public C4ComponentTypes(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Selects all C4 component types with optional filtering.
    /// </summary>
    public virtual async Task<List<C4ComponentTypeModel>> SelectAllAsync(
        string? search = null,
        string? category = null,
        int numberOfItems = -1,
        int page = -1,
        string orderBy = "Category ASC, SortOrder ASC, Name ASC",
        bool includeDeleted = false)
    {
        var parameters = new DynamicParameters();
        // A null search becomes an empty string for @filter, while a null category is sent as
        // null.
        parameters.Add("@filter", search ?? "");
        parameters.Add("@category", category);
        // The -1 defaults for paging are sent unchanged; the procedure receives them exactly as
        // given.
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);
        // The ordering is sent as a plain text parameter, by default "Category ASC, SortOrder ASC,
        // Name ASC", rather than being built into a query here.
        parameters.Add("@orderBy", orderBy);
        parameters.Add("@includeDeleted", includeDeleted);

        return await QueryAsync<C4ComponentTypeModel>(parameters, "cnfg_C4ComponentTypes_SelectAll");
    }

    /// <summary>
    /// Counts all C4 component types matching the filter.
    /// </summary>
    public virtual async Task<int> CountAllAsync(
        string? search = null,
        string? category = null,
        bool includeDeleted = false)
    {
        // Takes the same filter, category and includeDeleted arguments as SelectAllAsync, so a
        // count can match one listing, but has no paging or ordering.
        var parameters = new DynamicParameters();
        parameters.Add("@filter", search ?? "");
        parameters.Add("@category", category);
        parameters.Add("@includeDeleted", includeDeleted);

        return await ExecuteScalarAsync<int>(parameters, "cnfg_C4ComponentTypes_CountAll");
    }

    /// <summary>
    /// Searches C4 component types by name.
    /// </summary>
    public virtual async Task<List<C4ComponentTypeModel>> SearchByNameAsync(
        string searchTerm)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@searchTerm", searchTerm);

        return await QueryAsync<C4ComponentTypeModel>(parameters, "cnfg_C4ComponentTypes_SearchByName");
    }

    /// <summary>
    /// Checks if a C4 component type name is available.
    /// </summary>
    public virtual async Task<bool> IsNameAvailableAsync(string name, int? excludeId = null)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", name);
        // The optional id goes under the same parameter name SelectByIdAsync uses, and is null
        // when the caller omits it.
        parameters.Add("@c4ComponentTypeId", excludeId);

        var result = await ExecuteScalarAsync<int>(parameters, "cnfg_C4ComponentTypes_IsNameAvailable");
        // Only a scalar of exactly 1 counts as available; 0 or any other number gives false.
        return result == 1;
    }

    /// <summary>
    /// The result is nullable, so callers must handle the case where no model is returned for the
    /// id.
    /// </summary>
    public virtual async Task<C4ComponentTypeModel?> SelectByIdAsync(int typeId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4ComponentTypeId", typeId);

        return await QueryFirstOrDefaultAsync<C4ComponentTypeModel>(
            parameters,
            "cnfg_C4ComponentTypes_SelectById");
    }

    public virtual async Task<C4ComponentTypeModel> InsertAsync(
        C4ComponentTypeModel model,
        Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", model.Name);
        parameters.Add("@description", model.Description);
        parameters.Add("@category", model.Category);
        // IconSource is sent as its integer value, whereas the suppression type in the other data
        // class goes as its name.
        parameters.Add("@iconSource", (int)model.IconSource);
        parameters.Add("@iconReference", model.IconReference);
        parameters.Add("@isBuiltIn", model.IsBuiltIn);
        parameters.Add("@sortOrder", model.SortOrder);
        // The audit user is taken from the constructor rather than from the model.
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // The returned model is built from the row the procedure sends back, not from the model
        // passed in.
        return await QuerySingleAsync<C4ComponentTypeModel>(
            parameters,
            "cnfg_C4ComponentTypes_Insert");
    }

    /// <summary>
    /// Sends the same fields as InsertAsync plus the id, and returns a nullable model, so callers
    /// must handle null.
    /// </summary>
    public virtual async Task<C4ComponentTypeModel?> UpdateAsync(
        C4ComponentTypeModel model,
        Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4ComponentTypeId", model.C4ComponentTypeId);
        parameters.Add("@name", model.Name);
        parameters.Add("@description", model.Description);
        parameters.Add("@category", model.Category);
        parameters.Add("@iconSource", (int)model.IconSource);
        parameters.Add("@iconReference", model.IconReference);
        parameters.Add("@isBuiltIn", model.IsBuiltIn);
        parameters.Add("@sortOrder", model.SortOrder);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        return await QueryFirstOrDefaultAsync<C4ComponentTypeModel>(
            parameters,
            "cnfg_C4ComponentTypes_Update");
    }

    /// <summary>
    /// Takes a single id and returns nothing; HardDeleteAsync is the batch form that reports
    /// refusals.
    /// </summary>
    public virtual async Task DeleteAsync(int typeId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4ComponentTypeId", typeId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_C4ComponentTypes_Delete");
    }

    public virtual async Task<List<C4ComponentTypeUsageModel>> SelectUsageAsync(int typeId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4ComponentTypeId", typeId);

        return await QueryAsync<C4ComponentTypeUsageModel>(parameters, "cnfg_C4ComponentTypes_SelectUsage");
    }

    /// <summary>
    /// Same parameters as DeleteAsync, sent to the restore procedure.
    /// </summary>
    public virtual async Task RestoreAsync(int typeId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4ComponentTypeId", typeId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_C4ComponentTypes_Restore");
    }

    /// <summary>
    /// The ids go as a table-valued parameter; the procedure returns a row for each id it refused.
    /// </summary>
    public virtual async Task<List<HardDeleteRefusal>> HardDeleteAsync(IEnumerable<int> typeIds, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.AddIdTable(typeIds, "c4ComponentTypeIds");
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // An empty list means the procedure returned no refusal rows.
        return await QueryAsync<HardDeleteRefusal>(parameters, "cnfg_C4ComponentTypes_HardDelete");
    }

}
