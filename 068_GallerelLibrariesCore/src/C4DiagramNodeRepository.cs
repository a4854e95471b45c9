/*
 * Forwards each C4 diagram node read and write unchanged to one C4DiagramNodes context and returns
 * that context's task without awaiting it. The context is either built from the connection string
 * and user or supplied by the caller. Since no method is async, an exception thrown synchronously
 * by the context surfaces at the call itself rather than inside the returned task.
 */
using Microsoft.Data.SqlClient;

using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Core
{
	public class C4DiagramNodeRepository : BaseManager
	{
		/// <summary>
		/// Sole data access object, shared by every method; it is set once in a constructor and
		/// never replaced.
		/// </summary>
		private readonly C4DiagramNodes _c4DiagramNodesContext;

		public C4DiagramNodeRepository(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
			this._c4DiagramNodesContext = new C4DiagramNodes(connectionString, currentUser);
		}

		/// <summary>
		/// Stores the supplied context as is, so a null argument only fails, with a
		/// NullReferenceException, when a method is first called.
		/// </summary>
		public C4DiagramNodeRepository(string connectionString, string currentUser, C4DiagramNodes c4DiagramNodes) : base(connectionString, currentUser)
		{
			this._c4DiagramNodesContext = c4DiagramNodes;
		}

		/// <summary>
		/// All methods are virtual, so a subclass can override any single operation while the rest
		/// keep delegating.
		/// </summary>
		public virtual Task<List<C4DiagramNodeModel>> GetByC4DiagramIdAsync(int c4DiagramId)
		{
            return this._c4DiagramNodesContext.SelectByC4DiagramIdAsync(c4DiagramId);
		}

		public virtual Task<int> InsertAsync(C4DiagramNodeModel model, Guid correlationId)
		{
            return this._c4DiagramNodesContext.InsertAsync(model, correlationId);
		}

		public virtual Task<C4DiagramNodeModel> GetByGenerationKeyAsync(int c4DiagramId, string generationKey)
		{
            return this._c4DiagramNodesContext.SelectByGenerationKeyAsync(c4DiagramId, generationKey);
		}

		public virtual Task<List<C4DiagramNodeModel>> GetBySetExcludingDiagramAsync(int setId, int excludeDiagramId)
		{
            return this._c4DiagramNodesContext.SelectBySetExcludingDiagramAsync(setId, excludeDiagramId);
		}

		/// <summary>
		/// Returns every node of the diagrams in the set (no diagram has id 0, so none is excluded).
		/// </summary>
		public virtual Task<List<C4DiagramNodeModel>> GetBySetAsync(int setId)
		{
            // Reuses the excluding query with 0 as the excluded id rather than a separate set
            // query.
            return this._c4DiagramNodesContext.SelectBySetExcludingDiagramAsync(setId, 0);
		}

		public virtual Task UpdateAsync(C4DiagramNodeModel model, Guid correlationId)
		{
            return this._c4DiagramNodesContext.UpdateAsync(model, correlationId);
		}

		public virtual Task DeleteAsync(int nodeId, Guid correlationId)
		{
            return this._c4DiagramNodesContext.DeleteAsync(nodeId, correlationId);
		}

		/// <summary>
		/// Unlike the other writes, this delete takes no correlation id, so none is passed on.
		/// </summary>
		public virtual Task DeleteViewStateAsync(int c4DiagramId, int nodeId)
		{
            return this._c4DiagramNodesContext.DeleteViewStateAsync(c4DiagramId, nodeId);
		}

		public virtual Task<List<C4LogicalNodeCandidate>> GetContainerNodesBySetAsync(int setId, string filter)
		{
            // The filter string is handed to the context untouched; any empty or null handling
            // happens there.
            return this._c4DiagramNodesContext.SelectContainerNodesBySetAsync(setId, filter);
		}

		public virtual Task UpdateServiceC4ContainerTypeAsync(int serviceId, int c4ContainerType, Guid correlationId)
		{
            return this._c4DiagramNodesContext.UpdateServiceC4ContainerTypeAsync(serviceId, c4ContainerType, correlationId);
		}
	}
}
