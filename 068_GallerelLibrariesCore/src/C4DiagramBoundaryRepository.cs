using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Repository for C4DiagramBoundary operations.
    /// </summary>
    public class C4DiagramBoundaryRepository : BaseManager
    {
        /// <summary>
        /// The boundary store is set once by either constructor and every member forwards to it, so
        /// this class adds no checks, caching or transactions of its own.
        /// </summary>
        private readonly C4DiagramBoundaries _c4DiagramBoundariesContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="C4DiagramBoundaryRepository"/> class.
        /// </summary>
        /// <param name="connectionString">Database connection string.</param>
        /// <param name="currentUser">Current user.</param>
        public C4DiagramBoundaryRepository(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            // Builds the store from the same connection string and user passed to the base class,
            // so both act as the same user against the same database.
            _c4DiagramBoundariesContext = new C4DiagramBoundaries(connectionString, currentUser);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C4DiagramBoundaryRepository"/> class with injected repository.
        /// </summary>
        public C4DiagramBoundaryRepository(string connectionString, string currentUser, C4DiagramBoundaries c4DiagramBoundaries)
            : base(connectionString, currentUser)
        {
            // Takes the given store as is, so a caller can supply a substitute; the base class
            // still receives the connection string and user.
            _c4DiagramBoundariesContext = c4DiagramBoundaries;
        }

        /// <summary>
        /// Gets a list of C4 diagram boundaries for a given diagram.
        /// </summary>
        /// <param name="c4DiagramId">The diagram ID.</param>
        /// <returns>List of boundary models.</returns>
        public Task<List<C4DiagramBoundaryModel>> GetByC4DiagramIdAsync(int c4DiagramId)
        {
            return _c4DiagramBoundariesContext.SelectByC4DiagramIdAsync(c4DiagramId);
        }

        /// <summary>
        /// Inserts a C4 diagram boundary asynchronously.
        /// </summary>
        /// <param name="model">The boundary model.</param>
        /// <param name="correlationId">The correlation ID for audit logging.</param>
        /// <returns>The new ID of the inserted record.</returns>
        public virtual Task<int> InsertAsync(C4DiagramBoundaryModel model, Guid correlationId)
        {
            return _c4DiagramBoundariesContext.InsertAsync(model, correlationId);
        }

        /// <summary>
        /// Gets a C4 diagram boundary by its generation key.
        /// </summary>
        /// <param name="c4DiagramId">The diagram ID.</param>
        /// <param name="generationKey">The generation key.</param>
        /// <returns>The boundary model, or null if not found.</returns>
        public virtual Task<C4DiagramBoundaryModel> GetByGenerationKeyAsync(int c4DiagramId, string generationKey)
        {
            // A null result means no boundary in that diagram has this key, so a caller can insert
            // on null and update otherwise.
            return _c4DiagramBoundariesContext.SelectByGenerationKeyAsync(c4DiagramId, generationKey);
        }

        /// <summary>
        /// Updates a C4 diagram boundary asynchronously.
        /// </summary>
        /// <param name="model">The boundary model.</param>
        /// <param name="correlationId">The correlation ID for audit logging.</param>
        public virtual Task UpdateAsync(C4DiagramBoundaryModel model, Guid correlationId)
        {
            return _c4DiagramBoundariesContext.UpdateAsync(model, correlationId);
        }

        /// <summary>
        /// Updates only the ParentBoundaryId of a boundary.
        /// </summary>
        public virtual Task UpdateParentAsync(int boundaryId, int? parentBoundaryId, Guid correlationId)
        {
            // Changes only the parent link, so other boundary fields already stored are left as
            // they are; a null parent makes the boundary top level.
            return _c4DiagramBoundariesContext.UpdateParentAsync(boundaryId, parentBoundaryId, correlationId);
        }

        /// <summary>
        /// Deletes a C4 diagram boundary asynchronously.
        /// </summary>
        /// <param name="boundaryId">The boundary ID.</param>
        /// <param name="correlationId">The correlation ID for audit logging.</param>
        public virtual Task DeleteAsync(int boundaryId, Guid correlationId)
        {
            return _c4DiagramBoundariesContext.DeleteAsync(boundaryId, correlationId);
        }
    }
}
