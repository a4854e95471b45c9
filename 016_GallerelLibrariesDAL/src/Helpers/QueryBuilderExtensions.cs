using Gallerel.Libraries.Model.Queries;
using Gallerel.Libraries.Model.Queries.Interfaces;
using System.Collections.Generic;

namespace Gallerel.Libraries.DAL.Helpers;

/// <summary>
/// Extensions used when building the where clauses of a query.
/// </summary>
static class QueryBuilderExtensions
{
    /// <summary>
    /// The query passed in must be an IncludeDeletedWhere, or the cast throws InvalidCastException.
    /// Soft-deleted rows are filtered out unless its Value is true.
    /// </summary>
    internal static void IncludeDeleted(this List<string> where, string shortName, IQueryWhere query)
    {
        if (!((IncludeDeletedWhere)query).Value)
            where.Add($"{shortName}.[IsDeleted] = 0");
    }
}
