using Dapper;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// DAL for C4 diagram link management.
/// </summary>
public class C4DiagramLinks : Base.DataAccess
{
    /// <summary>
    /// Initializes a new instance of the <see cref="C4DiagramLinks"/> class.
    /// </summary>
    /// <param name="connectionString">Connection string to use.</param>
    /// <param name="currentUser">Current user.</param>
    public C4DiagramLinks(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Selects all links where specified diagram is the source.
    /// </summary>
    /// <param name="sourceDiagramId">Source diagram ID.</param>
    /// <returns>List of links.</returns>
    public virtual async Task<List<Libraries.Model.Config.C4DiagramLinkModel>> SelectBySourceDiagramIdAsync(int sourceDiagramId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@sourceC4DiagramId", sourceDiagramId);

        return await QueryAsync<Libraries.Model.Config.C4DiagramLinkModel>(parameters, "cnfg_C4DiagramLinks_SelectBySourceDiagramId");
    }

    /// <summary>
    /// Inserts a new C4 link.
    /// </summary>
    /// <param name="model">Link data.</param>
    /// <param name="correlationId">Correlation ID for logging.</param>
    /// <returns>ID of inserted link.</returns>
    public virtual async Task<int> InsertAsync(Libraries.Model.Config.C4DiagramLinkModel model, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@sourceC4DiagramId", model.SourceC4DiagramId);
        // Node and boundary IDs are both passed as given; the model decides which one identifies
        // the link's source element.
        parameters.Add("@sourceC4DiagramNodeId", model.SourceC4DiagramNodeId);
        parameters.Add("@sourceC4DiagramBoundaryId", model.SourceC4DiagramBoundaryId);
        parameters.Add("@targetC4DiagramId", model.TargetC4DiagramId);
        // The enum is stored as its underlying integer, so reordering or renumbering the link type
        // members changes the meaning of rows already stored.
        parameters.Add("@linkType", (int)model.LinkType);

        // Auto-generation metadata.
        parameters.Add("@isAutoCreated", model.IsAutoCreated);
        parameters.Add("@generationKey", model.GenerationKey);

        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // The procedure's first result column is read as the new link's ID.
        return await ExecuteScalarAsync<int>(parameters, "cnfg_C4DiagramLinks_Insert");
    }

    /// <summary>
    /// Deletes a C4 link.
    /// </summary>
    /// <param name="linkId">Link ID.</param>
    /// <param name="correlationId">Correlation ID for logging.</param>
    public virtual async Task DeleteAsync(int linkId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@c4DiagramLinkId", linkId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // Runs without a transaction scope of its own, so it joins a transaction only if the
        // caller opened one.
        await ExecuteAsync(parameters, "cnfg_C4DiagramLinks_Delete");
    }
}
