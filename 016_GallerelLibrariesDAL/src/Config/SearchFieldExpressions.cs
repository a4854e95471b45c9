/*
 * Stores and reads search field expressions and their message type links through stored
 * procedures. Insert and Update write the expression row and send its message types to a merge
 * procedure. They then reload the expression with SelectById, so the caller gets what was stored.
 * Every read goes through Query, which folds joined rows of expression, expression type, type
 * assembly and message type into one object per expression id. A global expression always has
 * warnings suppressed and is linked to no message types. Each database call opens its own
 * connection.
 */
using System.Data.Common;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Dapper;

namespace Gallerel.Libraries.DAL.Config;

public class SearchFieldExpressions : DataAccess
{
    #region CTOR

    #region Constructors

    public SearchFieldExpressions(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    #endregion

    #endregion

    #region Methods

    public SearchFieldExpression Insert(int searchFieldId, SearchFieldExpression searchFieldExpression, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@searchFieldId", searchFieldId);
        p.Add("@isGlobal", searchFieldExpression.IsGlobal);

        // A global expression is always stored with warnings suppressed, whatever SuppressWarnings
        // holds.
        if (searchFieldExpression.IsGlobal)
            p.Add("@suppressWarnings", true);
        else
            p.Add("@suppressWarnings", searchFieldExpression.SuppressWarnings);

        p.Add("@searchFieldExpressionTypeId", searchFieldExpression.SearchFieldExpressionType.SearchFieldExpressionTypeId);
        p.Add("@expression", searchFieldExpression.Expression);
        p.Add("@description", searchFieldExpression.Description);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        // Single throws unless the procedure returns exactly one row.
        var result = Query(p, "cnfg_SearchFieldExpressions_Insert").Single();
        if (!searchFieldExpression.IsGlobal)
        {
            result.MessageTypes = searchFieldExpression.MessageTypes;
        }
        else
        {
            result.MessageTypes = [];
        }

        // The new id is also written back into the caller's object.
        searchFieldExpression.SearchFieldExpressionId = result.SearchFieldExpressionId;
        // The reload returns the joined type, assembly and message types. The insert's own result
        // row lacks these, because MessageTypes was set locally.
        InsertOrDeleteMessageTypesInSearchFieldExpression(result, correlationId);

        // Load all Message Types and the complete set of data...
        return SelectById(result.SearchFieldExpressionId.Value);
    }

    private void InsertOrDeleteMessageTypesInSearchFieldExpression(SearchFieldExpression searchFieldExpression, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@searchFieldExpressionId", searchFieldExpression.SearchFieldExpressionId);
        // Each message type must already have an id, since the null-forgiving Value throws
        // otherwise. A global expression sends an empty list here.
        p.AddIntTable(searchFieldExpression.MessageTypes.Select(mt => mt.MessageTypeId!.Value).ToList(), "messageTypes");
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        using DbConnection dbConnection = CreateConnection();
        dbConnection.Execute("cnfg_MessageTypesInSearchFieldExpression_Merge", p, commandType: System.Data.CommandType.StoredProcedure);
    }

    public SearchFieldExpression Update(int searchFieldId, SearchFieldExpression searchFieldExpression, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@searchFieldExpressionId", searchFieldExpression.SearchFieldExpressionId);
        p.Add("@searchFieldId", searchFieldId);

        p.Add("@isGlobal", searchFieldExpression.IsGlobal);
        if (searchFieldExpression.IsGlobal)
            p.Add("@suppressWarnings", true);
        else
            p.Add("@suppressWarnings", searchFieldExpression.SuppressWarnings);

        p.Add("@searchFieldExpressionTypeId", searchFieldExpression.SearchFieldExpressionType.SearchFieldExpressionTypeId);
        p.Add("@expression", searchFieldExpression.Expression);
        p.Add("@description", searchFieldExpression.Description);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        // Unlike Insert, this does not copy ids back. The reload below uses the id the caller
        // passed in.
        var searchFieldExpressionToUpdate = Query(p, "cnfg_SearchFieldExpressions_Update").Single();

        if (!searchFieldExpression.IsGlobal)
        {
            searchFieldExpressionToUpdate.MessageTypes = searchFieldExpression.MessageTypes;
        }
        else
        {
            searchFieldExpressionToUpdate.MessageTypes = [];
        }

        // The merge runs for every update, so clearing MessageTypes, or making the expression
        // global, sends an empty list.
        InsertOrDeleteMessageTypesInSearchFieldExpression(searchFieldExpressionToUpdate, correlationId);

        // Load all Message Types and the complete set of data...
        return SelectById(searchFieldExpression.SearchFieldExpressionId.Value);
    }

    public void Delete(SearchFieldExpression searchFieldExpression, Guid correlationId)
    {
        var p = new DynamicParameters();

        // Value throws if the expression has no id yet.
        p.Add("@searchFieldExpressionId", searchFieldExpression.SearchFieldExpressionId.Value);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_SearchFieldExpressions_Delete");
    }

    /// <summary>
    /// Will return all message types in the Search Field Expression
    /// </summary>
    /// <param name="searchFieldExpressionId"></param>
    /// <returns></returns>
    public SearchFieldExpression SelectById(int searchFieldExpressionId)
    {
        var p = new DynamicParameters();
        p.Add("@searchFieldExpressionId", searchFieldExpressionId);

        // Gives null when the procedure returns no row, despite the non-nullable return type.
        return Query(p, "cnfg_SearchFieldExpressions_SelectById").FirstOrDefault()!;
    }

    public List<SearchFieldExpression> SelectForSearchField(int searchFieldId)
    {
        var p = new DynamicParameters();
        p.Add("@searchFieldId", searchFieldId);

        return Query(p, "cnfg_SearchFieldExpressions_SelectAllBySearchFieldId");
    }

    /// <summary>
    /// Overridable, so every read method can be redirected through a subclass.
    /// </summary>
    protected virtual List<SearchFieldExpression> Query(DynamicParameters p, string procedureName)
    {
        SearchFieldExpression current = null;
        var searchFieldExpressions = new List<SearchFieldExpression>();

        using (DbConnection dbConnection = CreateConnection())
        {
            // The mapper's return values are discarded; results are collected in
            // searchFieldExpressions instead. splitOn marks the first column of each of the three
            // later objects in a row.
            dbConnection.Query<SearchFieldExpression, SearchFieldExpressionType, SearchFieldExpressionTypeAssembly, MessageType, SearchFieldExpression>(procedureName, (sfe, sfet, sfeta, mt) =>
            {
                // The lookup scans the whole list for each row. For example, rows (E1,M1),
                // (E1,M2), (E2,null) give E1 with [M1,M2] and E2 with an empty list.
                if (current == null || searchFieldExpressions.All(t => t.SearchFieldExpressionId != sfe.SearchFieldExpressionId))
                {
                    sfe.MessageTypes = [];

                    sfe.SearchFieldExpressionType = sfet;
                    // The assembly is attached only when the row carries an expression type.
                    if (sfe.SearchFieldExpressionType != null) sfe.SearchFieldExpressionType.Assembly = sfeta;

                    searchFieldExpressions.Add(sfe);

                    current = sfe;
                }
                else
                {
                    // A repeat row for a known id reuses the first instance; this row's
                    // expression, type and assembly objects are dropped.
                    current = searchFieldExpressions.First(t => t.SearchFieldExpressionId == sfe.SearchFieldExpressionId);
                }

                // A null mt, from a row whose MessageTypeId column is null, adds nothing. A
                // message type id already in the list is not added twice.
                if (current != null && mt != null && !current.MessageTypes!.Any(sfemt => sfemt.MessageTypeId == mt.MessageTypeId))
                {
                    current.MessageTypes!.Add(mt);
                }

                return current!;
            }, p,
            buffered: true,
            splitOn: "SearchFieldExpressionTypeId,PluginGuid,MessageTypeId",
            commandType: System.Data.CommandType.StoredProcedure);
        }

        // Expressions keep the order in which their ids first appear in the rows.
        return searchFieldExpressions;
    }

    #endregion

} // End class
