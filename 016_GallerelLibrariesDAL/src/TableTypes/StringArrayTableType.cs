/*
 * Wraps strings in a one-column Value table for table-valued parameters. Its extensions attach
 * that table either to Dapper DynamicParameters or to a list of SqlParameter objects. Both give a
 * null or empty sequence a parameter holding an empty table, so the procedure always receives the
 * parameter.
 */
using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.DAL.TableTypes;

internal static class StringArrayTableType
{
    internal static DataTable CreateEmpty()
    {
        return new DataTable
        {
            Columns =
            {
                new DataColumn("Value", typeof(string)),
            }
        };
    }

    internal static DataTable Create(List<string> values)
    {
        var result = CreateEmpty();

        foreach (var value in values)
        {
            var row = result.NewRow();
            row["Value"] = value;
            result.Rows.Add(row);
        }

        return result;
    }

    internal static void AddStringTable(this DynamicParameters p, IEnumerable<string> stringList, string name)
    {
        // Count() and then ToList() enumerate a lazy sequence twice, so a deferred query here is
        // evaluated two times.
        if (stringList != null && stringList.Count() > 0)
            p.Add("@" + name, StringArrayTableType.Create(stringList.ToList()), DbType.Object);
        else
            p.Add("@" + name, StringArrayTableType.CreateEmpty(), DbType.Object);
    }

    internal static void AddStringTable(this List<SqlParameter> p, IEnumerable<string> stringList, string name)
    {
        if (stringList != null && stringList.Count() > 0)
            p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = StringArrayTableType.Create(stringList.ToList()) });
        else
            p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = StringArrayTableType.CreateEmpty() });
    }
}
