/*
 * Builds a two-column table of server and database names from LogDatabase models and passes it as
 * a table-valued parameter. One overload adds it to Dapper parameters under a default name of
 * logDatabases; the other adds a structured SqlParameter to a list and needs the name supplied.
 * Both use CreateEmpty for the schema and Create for the rows.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes
{
    internal static class DatabaseArrayTableType
    {
        internal static DataTable CreateEmpty()
        {
            var dataTable = new DataTable
            {
                Columns =
                {
                    new DataColumn("Server", typeof(string)),
                    new DataColumn("Database", typeof(string)),
                }
            };

            return dataTable;
        }

        /// <summary>
        /// One row per database, taking Server and Database as they are; a null list throws in the
        /// foreach.
        /// </summary>
        internal static DataTable Create(List<LogDatabase> databases)
        {
            var dataTable = CreateEmpty();

            foreach (var database in databases)
            {
                var row = dataTable.NewRow();

                row["Server"] = database.Server;
                row["Database"] = database.Database;

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        internal static void AddDatabaseTable(this DynamicParameters p, IEnumerable<LogDatabase> databases, string name = "logDatabases")
        {
            if (databases != null && databases.Count() > 0)
            {
                p.Add(
                    $"@{name}",
                    Create(databases.ToList()),
                    DbType.Object);
            }
            else
            {
                p.Add(
                    $"@{name}",
                    CreateEmpty(),
                    DbType.Object);
            }
        }

        /// <summary>
        /// Unlike the Dapper overload this one has no default name, so each caller must pass it.
        /// SqlDbType.Structured marks the DataTable as a table-valued parameter.
        /// </summary>
        internal static void AddDatabaseTable(this List<SqlParameter> p, IEnumerable<LogDatabase> databases, string name)
        {
            if (databases != null && databases.Count() > 0)
            {
                p.Add(new SqlParameter($"@{name}",
                    SqlDbType.Structured)
                {
                    Value = Create(databases.ToList())
                });
            }
            else
            {
                p.Add(new SqlParameter($"@{name}",
                    SqlDbType.Structured)
                {
                    Value = CreateEmpty()
                });
            }
        }
    }
}
