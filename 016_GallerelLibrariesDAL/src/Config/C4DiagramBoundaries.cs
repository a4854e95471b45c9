using Dapper;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// DAL for C4 diagram boundary management.
/// </summary>
public class C4DiagramBoundaries : Base.DataAccess
{
    /// <summary>
    /// Initializes a new instance of the <see cref="C4DiagramBoundaries"/> class.
    /// </summary>
    /// <param name="connectionString">Connection string to use.</param>
    /// <param name="currentUser">Current user.</param>
    public C4DiagramBoundaries(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Selects all boundaries for a diagram.
    /// </summary>
    /// <param name="c4DiagramId">Diagram ID.</param>
    /// <returns>List of boundaries.</returns>
    public virtual async Task<List<Libraries.Model.Config.C4DiagramBoundaryModel>> SelectByC4DiagramIdAsync(int c4DiagramId)
    {
        // An unknown diagram ID yields an empty list rather than an error here.
        var parameters = new DynamicParameters();
        parameters.Add("@c4DiagramId", c4DiagramId);

        return await QueryAsync<Libraries.Model.Config.C4DiagramBoundaryModel>(parameters, "cnfg_C4DiagramBoundaries_SelectByC4DiagramId");
    }

    /// <summary>
    /// Applies a domain's default boundary type and type label to its boundaries; the diagram types
    /// the boundary type allows go as a table-valued parameter.
    /// </summary>
    public virtual void ApplyDomainDefaults(int domainId, int? boundaryType, List<int> allowedDiagramTypes, string defaultTypeLabel, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@domainId", domainId);
        parameters.Add("@boundaryType", boundaryType);
        TableTypes.IdArrayTableType.AddIdTable(parameters, allowedDiagramTypes, "allowedDiagramTypes");
        parameters.Add("@defaultTypeLabel", defaultTypeLabel);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_C4DiagramBoundaries_ApplyDomainDefaults");
    }

    /// <summary>
    /// Inserts a new C4 boundary.
    /// </summary>
    /// <param name="model">Boundary data.</param>
    /// <param name="correlationId">Correlation ID for logging.</param>
    /// <returns>ID of inserted boundary.</returns>
    public virtual async Task<int> InsertAsync(Libraries.Model.Config.C4DiagramBoundaryModel model, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4DiagramId", model.C4DiagramId);
        parameters.Add("@alias", model.Alias);
        parameters.Add("@displayName", model.DisplayName);
        parameters.Add("@boundaryType", model.BoundaryType);
        // A null parent is sent as a database null, making the boundary top-level within its
        // diagram.
        parameters.Add("@parentC4DiagramBoundaryId", model.ParentC4DiagramBoundaryId);
        parameters.Add("@domainId", model.DomainId);
        parameters.Add("@boundaryOrder", model.BoundaryOrder);
        parameters.Add("@description", model.Description);
        parameters.Add("@height", model.Height);
        parameters.Add("@width", model.Width);
        parameters.Add("@x", model.X);
        parameters.Add("@y", model.Y);

        // Component type override parameters.
        parameters.Add("@c4ComponentTypeId", model.C4ComponentTypeId);
        parameters.Add("@isComponentTypeOverridden", model.IsComponentTypeOverridden);

        // Auto-generation parameters.
        parameters.Add("@generationKey", model.GenerationKey);
        parameters.Add("@generationSource", model.GenerationSource);
        parameters.Add("@isSubjectBoundary", model.IsSubjectBoundary);
        parameters.Add("@repositoryEntityType", model.RepositoryEntityType);
        parameters.Add("@repositoryEntityId", model.RepositoryEntityId);

        // The acting user and the correlation ID travel with every change so the procedure can
        // record who made it and tie it to the originating request.
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // The procedure's first result column is read as the new boundary's ID.
        return await ExecuteScalarAsync<int>(parameters, "cnfg_C4DiagramBoundaries_Insert");
    }

    /// <summary>
    /// Updates an existing C4 boundary.
    /// </summary>
    /// <param name="model">Boundary data.</param>
    /// <param name="correlationId">Correlation ID for logging.</param>
    public virtual async Task UpdateAsync(Libraries.Model.Config.C4DiagramBoundaryModel model, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        // Every column is sent, so this replaces the whole row: a caller changing one field must
        // load the current model first, or the other fields are overwritten with whatever the
        // model holds.
        parameters.Add("@c4DiagramBoundaryId", model.C4DiagramBoundaryId);
        parameters.Add("@c4DiagramId", model.C4DiagramId);
        parameters.Add("@alias", model.Alias);
        parameters.Add("@displayName", model.DisplayName);
        parameters.Add("@boundaryType", model.BoundaryType);
        parameters.Add("@parentC4DiagramBoundaryId", model.ParentC4DiagramBoundaryId);
        parameters.Add("@domainId", model.DomainId);
        parameters.Add("@boundaryOrder", model.BoundaryOrder);
        parameters.Add("@description", model.Description);
        parameters.Add("@height", model.Height);
        parameters.Add("@width", model.Width);
        parameters.Add("@x", model.X);
        parameters.Add("@y", model.Y);

        // Component type override parameters.
        parameters.Add("@c4ComponentTypeId", model.C4ComponentTypeId);
        parameters.Add("@isComponentTypeOverridden", model.IsComponentTypeOverridden);

        // Auto-generation parameters.
        parameters.Add("@generationKey", model.GenerationKey);
        parameters.Add("@generationSource", model.GenerationSource);
        parameters.Add("@isSubjectBoundary", model.IsSubjectBoundary);
        parameters.Add("@repositoryEntityType", model.RepositoryEntityType);
        parameters.Add("@repositoryEntityId", model.RepositoryEntityId);

        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_C4DiagramBoundaries_Update");
    }

    /// <summary>
    /// Selects a single boundary by its generation key within a diagram.
    /// </summary>
    /// <param name="c4DiagramId">Diagram ID.</param>
    /// <param name="generationKey">Generation key.</param>
    /// <returns>The matching boundary, or <c>null</c> if none.</returns>
    public virtual async Task<Libraries.Model.Config.C4DiagramBoundaryModel?> SelectByGenerationKeyAsync(int c4DiagramId, string generationKey)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4DiagramId", c4DiagramId);
        parameters.Add("@generationKey", generationKey);

        // Returns null when the diagram has no boundary with this key; if several match, only the
        // first row is returned.
        return await QueryFirstOrDefaultAsync<Libraries.Model.Config.C4DiagramBoundaryModel>(parameters, "cnfg_C4DiagramBoundariesByGenerationKey_Select");
    }

    /// <summary>
    /// Updates only the parent boundary of a boundary.
    /// </summary>
    /// <param name="boundaryId">Boundary ID.</param>
    /// <param name="parentBoundaryId">New parent boundary ID, or <c>null</c> to clear the parent.</param>
    /// <param name="correlationId">Correlation ID for logging.</param>
    public virtual async Task UpdateParentAsync(int boundaryId, int? parentBoundaryId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4DiagramBoundaryId", boundaryId);
        // Passing null clears the parent; only the parent and the audit values are sent, so the
        // boundary's other columns are left to the procedure.
        parameters.Add("@parentC4DiagramBoundaryId", parentBoundaryId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await ExecuteAsync(parameters, "cnfg_C4DiagramBoundaries_UpdateParent");
    }

    /// <summary>
    /// Deletes a C4 boundary.
    /// </summary>
    /// <param name="boundaryId">Boundary ID.</param>
    /// <param name="correlationId">Correlation ID for logging.</param>
    public virtual async Task DeleteAsync(int boundaryId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4DiagramBoundaryId", boundaryId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // Required joins any ambient transaction the caller already opened, so the delete commits
        // or rolls back with that outer work. Async flow must be enabled, or the ambient
        // transaction would not follow the await below and the procedure could run outside it.
        using var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, System.Transactions.TransactionScopeAsyncFlowOption.Enabled);

        await ExecuteAsync(parameters, "cnfg_C4DiagramBoundaries_Delete");

        // Reached only if the procedure did not throw. Disposing the scope without this call rolls
        // the delete back.
        scope.Complete();
    }
}
