using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;

namespace Gallerel.Libraries.DAL.TableTypes
{
	/// <summary>
	/// dbo.[IdArrayTableType]
	/// </summary>
	static class IdArrayTableType
	{
		/// <summary>
		/// Will return an empty DataTable with columns Id (int).
		/// </summary>
		/// <returns></returns>
		internal static DataTable CreateEmpty()
		{
			// Column name and type must match dbo.[IdArrayTableType]; rows are bound by position,
			// so a table with no rows still carries the column layout the procedure expects.
			return new DataTable()
			{
				Columns = {
						new DataColumn("Id", typeof(int))
					}
			};
		}

		internal static StringBuilder CreateRaw(List<int> ids, string parameterName)
		{
			var table = new StringBuilder();
			// The parameter name and each id are pasted into the SQL text, so the name must be a
			// valid variable such as @ids; ids are ints and format as plain digits.
			table.AppendLine($"DECLARE {parameterName} [dbo].[IdArrayTableType]");
			foreach (var id in ids)
			{
				table.AppendLine($"insert into {parameterName} values({id})");
			}
			// The trailing blank line separates this batch from whatever SQL the caller appends
			// next.
			table.AppendLine();
			return table;
		}

		/// <summary>
		/// Creates DataTable with columns Id (int).
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		internal static DataTable Create(List<int> values)
		{
			DataTable table = CreateEmpty();

			foreach (var value in values)
			{
				var row = table.NewRow();
				row["Id"] = value;
				table.Rows.Add(row);
			}

			return table;
		}

		/// <summary>
		/// Extension method; will create a single column DataTable out of an enumerable list of ints with columnname Id (int).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="idList"></param>
		/// <param name="name">dbo.[IdArrayTableType]</param>
		internal static void AddIdTable(this DynamicParameters p, IEnumerable<int> idList, string name)
		{
			// Count() may enumerate the source once here and again in ToList; a lazy or one-shot
			// sequence is read twice.
			if (idList != null && idList.Count() > 0)
			{
				p.Add("@" + name, Create(idList.ToList()), System.Data.DbType.Object);
			}
			else
			{
				// An empty table is passed instead of null, so the procedure always receives a
				// table-valued parameter, even with zero rows.
				p.Add("@" + name, CreateEmpty(), System.Data.DbType.Object);
			}
		}

		/// <summary>
		/// Extension method; will create a single column DataTable out of an enumerable list of ints with columnname Id (int).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="idList"></param>
		/// <param name="name">dbo.[IdArrayTableType]</param>
		internal static void AddIdTableValuedParameter(this DynamicParameters p, IEnumerable<int> idList, string name)
		{
			DataTable dt = idList != null && idList.Count() > 0 ? Create(idList.ToList()) : CreateEmpty();
			// This variant names the SQL table type explicitly through Dapper, unlike AddIdTable,
			// which leaves the type name to be inferred.
			p.Add("@" + name, dt.AsTableValuedParameter("[dbo].[IdArrayTableType]"));
		}

		/// <summary>
		/// Extension method; will create a single column DataTable out of an enumerable list of ints with columnname Id (int).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="idList"></param>
		/// <param name="name">dbo.[IdArrayTableType]</param>
		internal static void AddIdTable(this List<SqlParameter> p, IEnumerable<int> idList, string name)
		{
			if (idList != null && idList.Count() > 0)
			{
				// No TypeName is set, so the type name is left to SQL Server to resolve from the
				// procedure's parameter.
				p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(idList.ToList()) });
			}
			else
			{
				p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
			}
		}

	}
}
