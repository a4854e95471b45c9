/*
 * Only binds a connection string and current user to the shared data-access base and adds no
 * queries of its own.
 */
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
    }
}
