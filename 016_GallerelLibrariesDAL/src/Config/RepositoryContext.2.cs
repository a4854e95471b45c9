using System.Collections.Generic;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    public class RepositoryContext : DataAccess
    {
        public RepositoryContext(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Search that passes permitted config types and role ids as table-valued parameters so the
        /// procedure can filter by permission; paging is done server-side from numberOfItems and
        /// page.
        /// </summary>
        public List<GallerelSearchResult> GallerelSearch(string filter, List<int> permittedConfigTypes, List<int> roleIds,
                                                  int numberOfItems, int page)
        {
            var p = new DynamicParameters();
            p.Add("@filter", filter);
            // Integer list and id list use different table-type helpers, matching the procedure's
            // declared parameter types.
            p.AddIntTable(permittedConfigTypes, "permittedConfigTypes");
            p.AddIdTable(roleIds, "roleIds");
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            var items = QueryLight<GallerelSearchResult>(p, "cnfg_GallerelSearch");
            return items;
        }
    }
}
