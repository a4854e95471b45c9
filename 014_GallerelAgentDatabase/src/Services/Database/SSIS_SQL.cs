/*
 * Supplies SSIS query text from embedded resources in the same statements namespace as SQL,
 * caching each file's text by file name through its own LazyCache service instance.
 */
using System.Reflection;
using LazyCache;
using Gallerel.Agent.Database.Utilities;

namespace Gallerel.Agent.Database.Services.Database;

internal static class SSIS_SQL
{
    private static readonly IAppCache _cache = new CachingService();

    private static string GetSqlStatement(string sqlStatement)
    {
        // A miss, or an entry past its five-minute expiry, rereads the resource; reads within the
        // window return the cached text.
        return _cache.GetOrAdd(sqlStatement, () => ReadEmbeddedResource(sqlStatement), TimeSpan.FromMinutes(5));
    }

    private static string ReadEmbeddedResource(string sqlStatement)
    {
        const string NAMESPACE = "Gallerel.Agent.Database.Statements";
        var sql = EmbeddedResources.GetString($"{NAMESPACE}.{sqlStatement}", Assembly.GetExecutingAssembly());
        return sql;
    }

    public static string ListFailedExecutions => GetSqlStatement("SSIS_GetFailedExecutions.sql");

    public static string CheckAvailability => GetSqlStatement("SSIS_CheckAvailability.sql");

    public static string GetAllPaths => GetSqlStatement("SSIS_GetAllPaths.sql");
}
