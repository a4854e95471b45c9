using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Repository for C4DiagramLink operations.
    /// </summary>
    public class C4DiagramLinkRepository : BaseManager
    {
        /// <summary>
        /// The link store is set once by either constructor, and every member forwards to it
        /// without checks of its own.
        /// </summary>
        private readonly C4DiagramLinks _c4DiagramLinksContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="C4DiagramLinkRepository"/> class.
        /// </summary>
        /// <param name="connectionString">Database connection string.</param>
        /// <param name="currentUser">Current user.</param>
        public C4DiagramLinkRepository(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
            // Builds the store from the same connection string and user passed to the base class.
            _c4DiagramLinksContext = new C4DiagramLinks(connectionString, currentUser);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C4DiagramLinkRepository"/> class with injected repository.
        /// </summary>
        internal C4DiagramLinkRepository(string connectionString, string currentUser, C4DiagramLinks c4DiagramLinks)
            : base(connectionString, currentUser)
        {
            // This constructor is internal, so only this assembly can supply a substitute link
            // store.
            _c4DiagramLinksContext = c4DiagramLinks;
        }

        /// <summary>
        /// Gets a list of C4 diagram links where the given diagram is the source.
        /// </summary>
        /// <param name="sourceDiagramId">The source diagram ID.</param>
        /// <returns>List of link models.</returns>
        public Task<List<C4DiagramLinkModel>> GetBySourceDiagramIdAsync(int sourceDiagramId)
        {
            // Returns only links that start from this diagram; links that point to it are not
            // included.
            return _c4DiagramLinksContext.SelectBySourceDiagramIdAsync(sourceDiagramId);
        }

        /// <summary>
        /// Inserts a C4 diagram link asynchronously.
        /// </summary>
        /// <param name="model">The link model.</param>
        /// <param name="correlationId">The correlation ID for audit logging.</param>
        /// <returns>The new ID of the inserted record.</returns>
        public Task<int> InsertAsync(C4DiagramLinkModel model, Guid correlationId)
        {
            return _c4DiagramLinksContext.InsertAsync(model, correlationId);
        }

        /// <summary>
        /// Soft-deletes a C4 diagram link asynchronously.
        /// </summary>
        /// <param name="linkId">The link ID.</param>
        /// <param name="correlationId">The correlation ID for audit logging.</param>
        public Task DeleteAsync(int linkId, Guid correlationId)
        {
            return _c4DiagramLinksContext.DeleteAsync(linkId, correlationId);
        }
    }
}
