/*
 * Wraps a sequence of Guids in a one-column DataTable named Id and sends it as a table-valued
 * parameter, so a whole list of ids can go to the database as one argument. The Dapper and
 * SqlParameter overloads both draw on CreateEmpty and Create and differ only in the kind of
 * parameter they add.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Gallerel.Libraries.DAL.TableTypes
{
    internal static class GuidArrayTableType
    {
        internal static DataTable CreateEmpty()
        {
            var dataTable = new DataTable
            {
                Columns =
                {
                    new DataColumn("Id", typeof(Guid))
                }
            };

            return dataTable;
        }

        /// <summary>
        /// One row per value in list order; duplicates are kept, so two equal Guids give two rows.
        /// </summary>
        internal static DataTable Create(List<Guid> values)
        {
            var dataTable = CreateEmpty();

            foreach (var value in values)
            {
                var row = dataTable.NewRow();
                row["Id"] = value;
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        internal static void AddGuidTable(this DynamicParameters p, IEnumerable<Guid> idList, string name)
        {
            if (idList != null && idList.Count() > 0)
            {
                p.Add(
                    $"@{name}",
                    Create(idList.ToList()),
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
        /// The same choice as the Dapper overload, but the table goes into a SqlParameter marked
        /// SqlDbType.Structured.
        /// </summary>
        internal static void AddGuidTable(this List<SqlParameter> p, IEnumerable<Guid> idList, string name)
        {
            if (idList != null && idList.Count() > 0)
            {
                p.Add(new SqlParameter($"@{name}",
                    SqlDbType.Structured)
                {
                    Value = Create(idList.ToList())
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
