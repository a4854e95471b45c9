using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Linq;
using Dapper;

namespace Gallerel.Libraries.DAL.TableTypes
{
	/// <summary>
	/// dbo.[IntArrayTableType]
	/// </summary>
	static class IntArrayTableType
	{
		/// <summary>
		/// Will return an empty DataTable with columns Value (int).
		/// </summary>
		/// <returns></returns>
		internal static DataTable CreateEmpty()
		{
			// The column name Value differs from the Id column of IdArrayTableType; a table of one
			// type cannot be passed where the other is expected.
			return new DataTable()
			{
				Columns = {
						new DataColumn("Value", typeof(int))
					}
			};
		}

		/// <summary>
		/// Creates a DataTable with columns Value (int).
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		internal static DataTable Create(List<int> values)
		{
			DataTable table = CreateEmpty();

			foreach (var value in values)
			{
				var row = table.NewRow();
				row["Value"] = value;
				table.Rows.Add(row);
			}

			return table;
		}

		/// <summary>
		/// Extension method; will create a single column DataTable out of an enumerable list of ints with columnname Value (int).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="intList"></param>
		/// <param name="name">dbo.[IntArrayTableType]</param>
		internal static void AddIntTable(this DynamicParameters p, IEnumerable<int> intList, string name)
		{
			// Null and empty input both fall through to an empty table, so the parameter is never
			// omitted.
			if (intList != null && intList.Count() > 0)
			{
				// Select(value => value) is an identity projection; the list holds the same ints
				// as the input.
				var dt = Create(intList.Select(value => value).ToList());
				p.Add("@" + name, dt, System.Data.DbType.Object);
			}
			else
			{
				p.Add("@" + name, CreateEmpty(), System.Data.DbType.Object);
			}
		}


		/// <summary>
		/// Extension method; will create a single column DataTable out of an enumerable list of ints with columnname Value (int).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="intList"></param>
		/// <param name="name">dbo.[IntArrayTableType]</param>
		internal static void AddIntTable(this List<SqlParameter> p, IEnumerable<int> intList, string name)
		{
			if (intList != null && intList.Count() > 0)
			{
				p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(intList.Select(value => value).ToList()) });
			}
			else
			{
				// An empty structured table is sent rather than DBNull, which keeps the
				// procedure's table parameter present.
				p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
			}
		}

	}
}
