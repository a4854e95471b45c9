/*
 * Generic manager base that forwards filtered, paged reads and counts for one item type to a
 * data-access object supplied at construction, passing the connection string and user on to
 * BaseManager.
 */
namespace Gallerel.Libraries.Core.Interfaces
{
    using System;
    using System.Collections.Generic;

    using Gallerel.Libraries.DAL.Base;
    using Gallerel.Libraries.Model.Config.Interfaces;
    using Gallerel.Libraries.Model.Queries;
    using Gallerel.Libraries.Model.Queries.Interfaces;

    public abstract class QueriesBaseManager<T> : BaseManager where T : ConfigCreatedChangedItem
    {
        internal DynamicDataAccess<T> dynamicContext;

        public QueriesBaseManager(string databaseConnectionString, string currentUser, DynamicDataAccess<T> dynamicDataAccess)
            : base(databaseConnectionString, currentUser)
        {
            this.dynamicContext = dynamicDataAccess;
        }

        /// <summary>
        /// Both arguments default to null and are handed unchanged to Select, so what a missing
        /// filter or page means is decided there.
        /// </summary>
        public List<T> Get(List<IQueryWhere> queryWhere = null, OrderedPagedResult limitResult = null)
        {
            return this.dynamicContext.Select(queryWhere, limitResult);
        }

        public Int32 Count(List<IQueryWhere> queryWhere)
        {
            return this.dynamicContext.Count(queryWhere);
        }
    }
}
