/*
 * Serves read-only queries over endpoint types: lookup by id, full or paged lists, and lists
 * limited to types that have endpoints. It also returns matching counts for those lists and the
 * types used by endpoints in a log view. Every method forwards straight to an EndPointTypes data
 * context, and list results are copied into a List. No caching, retries or writes happen here.
 */
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Class EndPointTypeManager.
    /// Implements the <see cref="BaseManager" />
    /// </summary>
    /// <seealso cref="BaseManager" />
    public class EndPointTypeManager : BaseManager
    {
        /// <summary>
        /// The end point type context
        /// </summary>
        private readonly EndPointTypes endPointTypesContext;

        /// <summary>
        /// The system parameter manager.
        /// </summary>
        private readonly SystemParameterManager systemParameterManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="EndPointTypeManager" /> class.
        /// </summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="connectionString">The connection string.</param>
        public EndPointTypeManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            // Creates its own data context from the connection string and user; this class has no
            // constructor that accepts a context from the caller.
            endPointTypesContext = new EndPointTypes(connectionString, currentUser);
            systemParameterManager = new SystemParameterManager(connectionString, currentUser);
        }

        /// <summary>
        /// Gets endpoint type by identifier.
        /// </summary>
        /// <param name="endPointTypeId">The endpoint type identifier.</param>
        /// <returns>Endpoint type.</returns>
        public EndPointType GetById(int endPointTypeId)
        {
            // Returns whatever SelectById gives for an unknown id; no check is added here.
            return endPointTypesContext.SelectById(endPointTypeId);
        }

        /// <summary>
        /// Gets all endpointtypes
        /// </summary>
        public IList<EndPointType> GetAll()
        {
            // A call to GetAll() binds here; the paged overload requires numberOfItems and page.
            return endPointTypesContext.SelectAll().ToList();
        }

        /// <summary>
        /// Gets all endpointtypes
        /// </summary>
        /// <param name="numberOfItems">Items per page</param>
        /// <param name="page">Page nr</param>
        /// <param name="filter">The filter.</param>
        /// <returns>List&lt;EndPointType&gt;.</returns>
        public IList<EndPointType> GetAll(int numberOfItems, int page, string filter = "")
        {
            // numberOfItems and page have no defaults here, so every call states its paging; the
            // filter defaults to an empty string.
            return endPointTypesContext.SelectAll(numberOfItems, page, filter).ToList();
        }

        /// <summary>
        /// Gets all endpointtypes with active endpoints.
        /// </summary>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>List&lt;EndPointType&gt;.</returns>
        public IList<EndPointType> GetAllWithActiveEndPoints(int numberOfItems, int page, string filter = "")
        {
            // false asks SelectAllWithEndPoints for types with active endpoints only;
            // GetAllWithEndPoints makes the same call with true to include deleted endpoints as
            // well.
            return endPointTypesContext.SelectAllWithEndPoints(false, numberOfItems, page, filter).ToList();
        }

        /// <summary>
        /// Gets all endpointtypes with any endpoints.
        /// </summary>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>List&lt;EndPointType&gt;.</returns>
        public IList<EndPointType> GetAllWithEndPoints(int numberOfItems, int page, string filter = "")
        {
            return endPointTypesContext.SelectAllWithEndPoints(true, numberOfItems, page, filter).ToList();
        }

        /// <summary>
        /// Counts the number of endpointtypes
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>System.Int32.</returns>
        public int CountAll(string filter = "")
        {
            // Counts all types matching the filter, whether or not they have endpoints, and fits
            // the paged GetAll.
            return endPointTypesContext.CountAll(filter);
        }

        /// <summary>
        /// Counts all endpointtypes with active endpoints.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>System.Int32.</returns>
        public int CountAllWithActiveEndPoints(string filter = "")
        {
            // Uses the same false flag and filter as GetAllWithActiveEndPoints, so the count fits
            // that paged list.
            return endPointTypesContext.CountAllWithEndPoints(false, filter);
        }

        /// <summary>
        /// Counts all endpointtypes with any endpoints.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>System.Int32.</returns>
        public int CountAllWithEndPoints(string filter = "")
        {
            // Uses the same true flag as GetAllWithEndPoints.
            return endPointTypesContext.CountAllWithEndPoints(true, filter);
        }

        /// <summary>
        /// Return a list of endpointtypes in logview with EndPoints
        /// </summary>
        /// <param name="id">Id Of LogView</param>
        /// <param name="numberOfItems">Number of rows per page.</param>
        /// <param name="page">Current page.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>List.</returns>
        public List<EndPointType> GetAllByEndPointsInLogView(int id, int numberOfItems = -1, int page = -1, string filter = null)
        {
            // The context already returns a List, so no ToList copy is made; the -1 defaults and
            // null filter are passed on unchanged.
            return endPointTypesContext.SelectAllByEndPointsInLogView(id, numberOfItems, page, filter);
        }
    }
}
