/*
 * Builds int-id table-valued parameters in three forms: a DataTable for Dapper's
 * DynamicParameters, a DataTable wrapped in a Structured SqlParameter for plain SqlClient lists,
 * and T-SQL text that declares and fills a table variable of type IdArrayTableType. Both
 * AddIdTable overloads share Create and CreateEmpty and substitute an empty table for null or
 * empty input.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using Microsoft.Data.SqlClient;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes
{
    internal static class IdArrayTableType
    {
        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                    {
                        { new DataColumn("Id", typeof(int)) }
                    }
            };
        }

        internal static StringBuilder CreateRaw(List<int> ids, string parameterName)
        {
            var raw = new StringBuilder();

            // Unlike AddIdTable, parameterName is used as given, so it must already carry the @,
            // for example "@ids".
            raw.AppendLine("DECLARE " + parameterName + " [dbo].[IdArrayTableType]");

            foreach (var id in ids)
            {
                // For ids [3, 7] and "@ids" this writes INSERT INTO @ids VALUES(3) and then INSERT
                // INTO @ids VALUES(7), one statement per id after the DECLARE line.
                raw.AppendLine(string.Format("INSERT INTO {0} VALUES({1})", parameterName, id));
            }

            // The trailing blank line separates the block from text appended after it.
            raw.AppendLine();

            return raw;
        }

        internal static DataTable Create(List<int> values)
        {
            var idTable = CreateEmpty();
            foreach (var value in values)
            {
                var row = idTable.NewRow();
                row["Id"] = value;

                idTable.Rows.Add(row);
            }
            return idTable;
        }

        internal static void AddIdTable(this DynamicParameters p, IEnumerable<int> idList, string name)
        {
            // Any() and ToList() each enumerate idList, so a lazy sequence is evaluated twice.
            if (idList != null && idList.Any())
            {
                p.Add(string.Concat("@", name), IdArrayTableType.Create(idList.ToList()), DbType.Object, ParameterDirection.Input);
            }
            else
            {
                p.Add(string.Concat("@", name), IdArrayTableType.CreateEmpty(), DbType.Object, ParameterDirection.Input);
            }
        }

        internal static void AddIdTable(this List<SqlParameter> p, IEnumerable<int> idList, string name)
        {
            if (idList != null && idList.Any())
            {
                // SqlDbType.Structured marks the DataTable value as a table-valued parameter for
                // SqlClient.
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured)
                {
                    Value = Create(idList.ToList())
                });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured)
                {
                    Value = CreateEmpty()
                });
            }
        }
    }
}
