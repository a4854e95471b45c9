/*
 * Turns custom metadata filters into a four-column DataTable and sends it as a table-valued
 * parameter, either through Dapper DynamicParameters or as a structured SqlParameter added to a
 * plain list. Both Add overloads share CreateEmpty and Create, so both paths send the same schema.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes
{
    internal static class CustomMetaDataFilterTableType
    {
        internal static DataTable CreateEmpty()
        {
            // Column order must match the database table type, because table-valued parameter
            // columns are matched by position.
            var dataTable = new DataTable
            {
                Columns =
                {
                    new DataColumn("CustomMetaDataId", typeof(int)),
                    new DataColumn("Value", typeof(string)),
                    new DataColumn("Group", typeof(int)),
                    new DataColumn("Options",typeof(int))
                }
            };

            return dataTable;
        }

        internal static DataTable Create(IEnumerable<CustomMetaDataFilter> filters)
        {
            var dataTable = CreateEmpty();

            foreach (var f in filters)
            {
                var row = dataTable.NewRow();

                row["CustomMetaDataId"] = f.CustomMetaDataId;
                row["Value"] = f.Value;
                row["Group"] = f.Group;
                // Options is cast to int because the column is typed int; the numeric value of
                // Options is what gets stored.
                row["Options"] = (int)f.Options;

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        internal static void AddCustomMetaDataFilters(this DynamicParameters p, IEnumerable<CustomMetaDataFilter> filters, string name = "customMetaDataFilters")
        {
            if (filters != null && filters.Count() > 0)
            {
                p.Add(
                    $"@{name}",
                    Create(filters.ToList()),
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
        /// Same behaviour for callers that build SqlParameter lists themselves;
        /// SqlDbType.Structured marks the DataTable value as a table-valued parameter.
        /// </summary>
        internal static void AddCustomMetaDataFilters(this List<SqlParameter> p, IEnumerable<CustomMetaDataFilter> filters, string name = "customMetaDataFilters")
        {
            if (filters != null && filters.Count() > 0)
            {
                p.Add(new SqlParameter($"@{name}",
                    SqlDbType.Structured)
                {
                    Value = Create(filters.ToList())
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
