/*
 * Returns the filter groups of a log view by delegating to a FilterGroups context built from the
 * base manager's connection string and current user.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core
{


    public class FilterGroupManager:BaseManager
    {
        private readonly FilterGroups filterGroupsContext;
       
        public FilterGroupManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString,currentUser)
        {
            filterGroupsContext = new FilterGroups(_connectionString, _currentUser);
           
        }

        /// <summary>
        /// Virtual, so a derived manager can supply its own lookup for a log view id.
        /// </summary>
        public virtual List<FilterGroup> GetByLogViewId(int logViewId)
        {
            return filterGroupsContext.SelectByLogView(logViewId);
        }
    }
}
