/*
 * Builds one-column string tables and attaches them as table-valued parameters, either to Dapper's
 * DynamicParameters or to a list of SqlParameter for plain SqlCommand calls.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Microsoft.Data.SqlClient;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes
{
    internal static class StringArrayTableType
    {
        internal static DataTable CreateEmpty()
        {
            DataTable table = new()
            {
                Columns =
                {
                    new DataColumn("Value", typeof(string))
                }
            };
            return table;
        }

        /// <summary>
        /// Adds one row per input string, in input order.
        /// </summary>
        internal static DataTable Create(List<string> values)
        {
            var result = CreateEmpty();
            foreach (var value in values)
            {
                var dataRow = result.NewRow();
                dataRow["Value"] = value;
                result.Rows.Add(dataRow);
            }
            return result;
        }

        /// <summary>
        /// A null or empty sequence still yields an empty table, so the parameter is always
        /// present. The Select projection copies the sequence into a List for Create.
        /// </summary>
        internal static void AddStringTable(
            this DynamicParameters p, IEnumerable<string> stringList, string name)
        {
            if ((stringList != null) && stringList.Any())
            {
                p.Add("@" + name, Create(stringList.Select(value => value).ToList()), DbType.Object);
            }
            else
            {
                p.Add("@" + name, CreateEmpty(), DbType.Object);
            }
        }

        /// <summary>
        /// On the SqlCommand path SqlDbType.Structured is set explicitly so the DataTable is sent
        /// as a table-valued parameter. The same empty-table rule applies as in the Dapper
        /// overload.
        /// </summary>
        internal static void AddStringTable(
            this List<SqlParameter> p, IEnumerable<string> stringList, string name)
        {
            if ((stringList != null) && stringList.Any())
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(stringList.Select(value => value).ToList()) });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
            }
        }
    }
}
