using System.Collections.Generic;

using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// A manager for FilterGroups
    /// </summary>
    public class FilterGroupManager : Interfaces.BaseManager
    {
        private readonly FilterGroups filterGroupsContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterGroupManager"/> class.
        /// </summary>
        /// <param name="databaseConnectionString">The database connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public FilterGroupManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser)
        {
            // Uses the connection string and user stored by the base class, not the raw
            // parameters.
            filterGroupsContext = new FilterGroups(_connectionString, _currentUser);
        }

        /// <summary>
        /// Gets the filter groups by log view identifier.
        /// </summary>
        /// <param name="logViewId">The log view identifier.</param>
        /// <returns>List of Filter Groups</returns>
        public List<FilterGroup> GetByLogViewId(int logViewId)
        {
            // Each call goes straight to the data context; nothing is cached here.
            return filterGroupsContext.SelectByLogView(logViewId);
        }
    }
}
