using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
	/// DataAccess for <see cref="Gallerel.Libraries.Model.Config.C4DiagramNodeModel"/>
	/// </summary>
	public class C4DiagramNodes : DataAccess
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="C4DiagramNodes" /> class.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="currentUser"></param>
        public C4DiagramNodes(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        /// <summary>
        /// Selects all nodes for a specific diagram.
        /// </summary>
        /// <param name="c4DiagramId">The linked C4DiagramId.</param>
        /// <returns>A list of <see cref="Gallerel.Libraries.Model.Config.C4DiagramNodeModel"/>.</returns>
        /// <exception cref="System.Exception">Stored Procedure cnfg_C4DiagramNodes_SelectByC4DiagramId failed!</exception>
        public virtual async Task<List<C4DiagramNodeModel>> SelectByC4DiagramIdAsync(int c4DiagramId)
        {
            var commandParameters = new DynamicParameters();

            commandParameters.Add("@c4DiagramId", c4DiagramId);

            return await QueryAsync<C4DiagramNodeModel>(commandParameters, "cnfg_C4DiagramNodes_SelectByC4DiagramId");
        }

        /// <summary>
        /// Inserts a new C4DiagramNode.
        /// </summary>
        /// <param name="model">The <see cref="Gallerel.Libraries.Model.Config.C4DiagramNodeModel"/>.</param>
        /// <param name="correlationId">The log correlation identifier.</param>
        /// <returns>
        /// Returns the new C4DiagramNodeId as an int.
        /// </returns>
        /// <exception cref="System.Exception">Stored Procedure cnfg_C4DiagramNodes_Insert failed!</exception>
        public virtual async Task<int> InsertAsync(C4DiagramNodeModel model, Guid correlationId)
        {
            var commandParameters = new DynamicParameters();

            commandParameters.Add("@c4DiagramId", model.C4DiagramId);
            commandParameters.Add("@c4DiagramBoundaryId", model.C4DiagramBoundaryId);
            commandParameters.Add("@alias", model.Alias);
            commandParameters.Add("@displayName", model.DisplayName);
            // Enum fields are cast to int so the procedure receives their numeric values rather
            // than names; renumbering either enum changes what is stored for existing rows.
            commandParameters.Add("@c4ElementKind", (int)model.C4ElementKind);
            commandParameters.Add("@repositoryEntityType", (int)model.RepositoryEntityType);
            commandParameters.Add("@repositoryEntityId", model.RepositoryEntityId);
            commandParameters.Add("@technology", model.Technology);
            commandParameters.Add("@isTechnologyOverridden", model.IsTechnologyOverridden);
            commandParameters.Add("@description", model.Description);
            commandParameters.Add("@x", model.X);
            commandParameters.Add("@y", model.Y);
            commandParameters.Add("@width", model.Width);
            commandParameters.Add("@height", model.Height);
            commandParameters.Add("@c4ComponentTypeId", model.C4ComponentTypeId);
            commandParameters.Add("@isComponentTypeOverridden", model.IsComponentTypeOverridden);
            commandParameters.Add("@lifecycleState", model.LifecycleState);
            commandParameters.Add("@nodeOrder", model.NodeOrder);
            commandParameters.Add("@logicalC4DiagramNodeId", model.LogicalC4DiagramNodeId);
            commandParameters.Add("@generationKey", model.GenerationKey);
            commandParameters.Add("@generationSource", model.GenerationSource);
            // The acting user comes from the instance, not the model, so whatever the caller sets
            // on the model cannot change who is recorded for this insert.
            commandParameters.Add("@domainUser", currentUser);
            // The correlation identifier is passed through unchanged so log entries written by the
            // procedure can be matched to the caller's request.
            commandParameters.Add("@correlationId", correlationId);

            // The procedure's first column of the first row is read as the new C4DiagramNodeId; a
            // procedure that returns no row or a non-numeric value would break this conversion.
            return await ExecuteScalarAsync<int>(commandParameters, "cnfg_C4DiagramNodes_Insert");
        }

        /// <summary>
        /// Updates an existing C4DiagramNode.
        /// </summary>
        /// <param name="model">The <see cref="Gallerel.Libraries.Model.Config.C4DiagramNodeModel"/>.</param>
        /// <param name="correlationId">The log correlation identifier.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">Stored Procedure cnfg_C4DiagramNodes_Update failed!</exception>
        public virtual async Task UpdateAsync(C4DiagramNodeModel model, Guid correlationId)
        {
            var commandParameters = new DynamicParameters();


            // Update keys on C4DiagramNodeId and sends no C4DiagramId, so this call cannot move a
            // node to another diagram; the model's diagram id is ignored here.
            commandParameters.Add("@c4DiagramNodeId", model.C4DiagramNodeId);
            commandParameters.Add("@c4DiagramBoundaryId", model.C4DiagramBoundaryId);
            commandParameters.Add("@alias", model.Alias);
            commandParameters.Add("@displayName", model.DisplayName);
            commandParameters.Add("@c4ElementKind", (int)model.C4ElementKind);
            commandParameters.Add("@repositoryEntityType", (int)model.RepositoryEntityType);
            commandParameters.Add("@repositoryEntityId", model.RepositoryEntityId);
            commandParameters.Add("@technology", model.Technology);
            commandParameters.Add("@isTechnologyOverridden", model.IsTechnologyOverridden);
            commandParameters.Add("@description", model.Description);
            commandParameters.Add("@x", model.X);
            commandParameters.Add("@y", model.Y);
            commandParameters.Add("@width", model.Width);
            commandParameters.Add("@height", model.Height);
            commandParameters.Add("@c4ComponentTypeId", model.C4ComponentTypeId);
            commandParameters.Add("@isComponentTypeOverridden", model.IsComponentTypeOverridden);
            commandParameters.Add("@lifecycleState", model.LifecycleState);
            commandParameters.Add("@nodeOrder", model.NodeOrder);
            commandParameters.Add("@logicalC4DiagramNodeId", model.LogicalC4DiagramNodeId);
            // Generation key and source are written on every update, so a model loaded without
            // them would overwrite the stored values with whatever the model holds.
            commandParameters.Add("@generationKey", model.GenerationKey);
            commandParameters.Add("@generationSource", model.GenerationSource);
            // As on insert, the recorded user is the one this instance was built with.
            commandParameters.Add("@domainUser", currentUser);
            commandParameters.Add("@correlationId", correlationId);

            await ExecuteAsync(commandParameters, "cnfg_C4DiagramNodes_Update");
        }

        /// <summary>
        /// Selects C4 diagram nodes within a diagram set, excluding nodes from the excluded diagram.
        /// </summary>
        /// <param name="setId">The diagram set identifier.</param>
        /// <param name="excludeDiagramId">The diagram identifier to exclude.</param>
        /// <returns>List of <see cref="C4DiagramNodeModel"/>.</returns>
        /// <exception cref="System.Exception">Stored Procedure cnfg_C4DiagramNodes_SelectBySetExcludingDiagram failed!</exception>
        public virtual async Task<List<C4DiagramNodeModel>> SelectBySetExcludingDiagramAsync(int setId, int excludeDiagramId)
        {
            var commandParameters = new DynamicParameters();
            // The set id goes out as @c4DiagramSetId; the parameter names must match the
            // procedure's declared names exactly, since Dapper binds by name.
            commandParameters.Add("@c4DiagramSetId", setId);
            commandParameters.Add("@excludeDiagramId", excludeDiagramId);

            // Nodes of the excluded diagram are left out by the procedure; the result may be empty
            // when the set holds no other diagram.
            return await QueryAsync<C4DiagramNodeModel>(commandParameters, "cnfg_C4DiagramNodes_SelectBySetExcludingDiagram");
        }

        /// <summary>
        /// Selects a C4 diagram node by its generation key (e.g. "service-403").
        /// </summary>
        /// <param name="c4DiagramId">The diagram identifier.</param>
        /// <param name="generationKey">The generation key to look up.</param>
        /// <returns>The <see cref="C4DiagramNodeModel"/> if found, otherwise null.</returns>
        public virtual async Task<C4DiagramNodeModel> SelectByGenerationKeyAsync(int c4DiagramId, string generationKey)
        {
            var commandParameters = new DynamicParameters();
            // The lookup is scoped to one diagram, so the same generation key may exist in other
            // diagrams without matching here.
            commandParameters.Add("@c4DiagramId", c4DiagramId);
            commandParameters.Add("@generationKey", generationKey);

            // Only the first matching row is returned and null when none matches, so callers must
            // handle null; if duplicates exist within a diagram, which one comes back depends on
            // the procedure's ordering.
            return await QueryFirstOrDefaultAsync<C4DiagramNodeModel>(commandParameters, "cnfg_C4DiagramNodesByGenerationKey_Select");
        }

        /// <summary>
        /// Deletes a C4DiagramNode.
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="correlationId">The log correlation identifier.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">Stored Procedure cnfg_C4DiagramNodes_Delete failed!</exception>
        public virtual async Task DeleteAsync(int nodeId, Guid correlationId)
        {
            var commandParameters = new DynamicParameters();

            // Only the node id, user and correlation id are sent, so anything beyond removing that
            // row is up to the procedure.
            commandParameters.Add("@c4DiagramNodeId", nodeId);
            commandParameters.Add("@domainUser", currentUser);
            commandParameters.Add("@correlationId", correlationId);

            await ExecuteAsync(commandParameters, "cnfg_C4DiagramNodes_Delete");
        }

        /// <summary>
        /// Deletes the view state of one node in one diagram (DeleteNode calls it before the node row).
        /// </summary>
        /// <exception cref="System.Exception">Stored Procedure cnfg_C4DiagramNodeViewStates_Delete failed!</exception>
        public virtual async Task DeleteViewStateAsync(int c4DiagramId, int nodeId)
        {
            var commandParameters = new DynamicParameters();

            commandParameters.Add("@c4DiagramId", c4DiagramId);
            commandParameters.Add("@c4DiagramNodeId", nodeId);
            commandParameters.Add("@domainUser", currentUser);

            await ExecuteAsync(commandParameters, "cnfg_C4DiagramNodeViewStates_Delete");
        }

        /// <summary>
        /// Selects Container-level logical nodes available for C4DiagramNodes in the specified diagram set.
        /// </summary>
        /// <param name="setId">The diagram set identifier.</param>
        /// <param name="filter">Optional display name filter.</param>
        /// <returns>A list of <see cref="C4LogicalNodeCandidate"/>.</returns>
        /// <exception cref="System.Exception">Stored Procedure cnfg_C4DiagramNodes_SelectContainerNodesBySet failed!</exception>
        public virtual async Task<List<C4LogicalNodeCandidate>> SelectContainerNodesBySetAsync(int setId, string filter)
        {
            var commandParameters = new DynamicParameters();

            commandParameters.Add("@c4DiagramSetId", setId);
            // The filter is passed as given, including null or empty; how either is treated, such
            // as listing all candidates, is decided by the procedure.
            commandParameters.Add("@filter", filter);

            // Rows map onto C4LogicalNodeCandidate rather than the node model, so column names
            // must match that type's properties.
            return await QueryAsync<C4LogicalNodeCandidate>(commandParameters, "cnfg_C4DiagramNodes_SelectContainerNodesBySet");
        }

        /// <summary>
        /// Updates the C4ContainerType classification for a service.
        /// </summary>
        /// <param name="serviceId">The service identifier.</param>
        /// <param name="c4ContainerType">The container type value.</param>
        /// <param name="correlationId">The log correlation identifier.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">Stored Procedure cnfg_Services_UpdateC4ContainerType failed!</exception>
        public virtual async Task UpdateServiceC4ContainerTypeAsync(int serviceId, int c4ContainerType, Guid correlationId)
        {
            // This method writes to the service's classification through the services procedure
            // although it lives on the node data access, so it shares the same connection string
            // and acting user.
            var commandParameters = new DynamicParameters();

            commandParameters.Add("@serviceId", serviceId);
            // The container type arrives as a plain int and is not range-checked here; any value
            // is sent unchanged to the procedure.
            commandParameters.Add("@c4ContainerType", c4ContainerType);
            commandParameters.Add("@domainUser", currentUser);
            commandParameters.Add("@correlationId", correlationId);

            await ExecuteAsync(commandParameters, "cnfg_Services_UpdateC4ContainerType");
        }
    }
}
