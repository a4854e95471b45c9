/*
 * Reads all search field data types by running cnfg_SearchFieldDataTypes_SelectAll on a new
 * connection from the DataAccess base.
 */
using System.Data.Common;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Dapper;

namespace Gallerel.Libraries.DAL.Config;

public class SearchFieldDataTypes : DataAccess
{
    #region CTOR

    #region Constructors

    public SearchFieldDataTypes(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    #endregion

    #endregion

    #region Methods

    public IList<SearchFieldDataType> SelectAll()
    {
        using DbConnection dbConnection = CreateConnection();
        // No rows gives an empty list rather than null.
        return
            (
                dbConnection.Query<SearchFieldDataType>("cnfg_SearchFieldDataTypes_SelectAll")
            ).ToList();
    }

    #endregion

} // End class
