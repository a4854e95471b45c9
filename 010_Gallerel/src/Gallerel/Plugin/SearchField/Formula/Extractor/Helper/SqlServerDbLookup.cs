/*
 * Fetches one column from the rows of a SQL Server table whose search column matches any of the
 * given values. It connects with the stored connection string, switches to the named database, and
 * builds a SELECT. The table and column names are quoted as identifiers, and the values go in as
 * numbered parameters. Results keep reader order, and database nulls stay as null entries.
 */
using Microsoft.Data.SqlClient;

using System.Data.Common;
using System.Text;

namespace Gallerel.Plugin.SearchField.Formula.Extractor.Helper;

public class SqlServerDbLookup
{
    private readonly string _baseConnectionString;

    public SqlServerDbLookup(string serverConnectionString)
    {
        _baseConnectionString = serverConnectionString;
    }

    public List<string> GetMatchingResults(string dbName, string tableName,
        string colNameToSearch, string colNameForResult, IEnumerable<string> searchValues)
    {
        var results = new List<string>();

        // An empty value list returns an empty list without opening a connection, since the IN
        // clause needs at least one item.
        if (!searchValues.Any())
            return results;

        using (var connection = new SqlConnection(_baseConnectionString))
        {
            connection.Open();
            connection.ChangeDatabase(dbName);

            var commandBuilder = new SqlCommandBuilder();
            // QuoteIdentifier wraps each name in brackets and doubles any closing bracket, so each
            // name forms a single identifier in the SQL.
            var quotedTableName = commandBuilder.QuoteIdentifier(tableName);
            var quotedColNameToSearch = commandBuilder.QuoteIdentifier(colNameToSearch);
            var quotedColNameForResult = commandBuilder.QuoteIdentifier(colNameForResult);

            var queryBuilder =
                new StringBuilder($"SELECT {quotedColNameForResult} FROM {quotedTableName} WHERE ");

            var parameters = new List<SqlParameter>();

            if (searchValues.Count() == 1)
            {
                queryBuilder.Append($"{quotedColNameToSearch} = @param0");
                parameters.Add(new SqlParameter("@param0", searchValues.First()));
            }
            else
            {
                // For multiple values, use IN clause with parameters
                var paramNames = searchValues.Select((_, i) => $"@param{i}").ToArray();
                // Example: three values give "IN (@param0,@param1,@param2)", with each parameter
                // bound to the value at the same index.
                queryBuilder.Append($"{quotedColNameToSearch} IN ({string.Join(",", paramNames)})");

                // Add parameters for each search value
                parameters.AddRange(searchValues.Select((v, i) => new SqlParameter($"@param{i}", v)));
            }

            using (var command = new SqlCommand(queryBuilder.ToString(), connection))
            {
                command.Parameters.AddRange(parameters.ToArray());

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        results.Add(reader.IsDBNull(0) ? null : reader.GetValue(0).ToString());
                    }
                }
            }
        }

        return results;
    }
}
