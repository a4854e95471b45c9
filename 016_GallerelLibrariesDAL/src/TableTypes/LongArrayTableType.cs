using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Linq;
using Dapper;

namespace Gallerel.Libraries.DAL.TableTypes
{
	/// <summary>
	/// dbo.[LongArrayTableType]
	/// </summary>
	static class LongArrayTableType
	{
		/// <summary>
		/// Will return an empty DataTable with columns Value (long).
		/// </summary>
		/// <returns></returns>
		internal static DataTable CreateEmpty()
		{
			// Column type long must match the bigint column of dbo.[LongArrayTableType].
			return new DataTable()
			{
				Columns = {
						new DataColumn("Value", typeof(long))
					}
			};
		}

		/// <summary>
		/// Creates DataTable with columns Value (long).
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		internal static DataTable Create(List<long> values)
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
		/// Extension method; will create a single column DataTable out of an enumerable list of longs with columnname Value (long).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="longList"></param>
		/// <param name="name">dbo.[LongArrayTableType]</param>
		internal static void AddLongTable(this DynamicParameters p, IEnumerable<long> longList, string name)
		{
			if (longList != null && longList.Count() > 0)
			{
				p.Add("@" + name, Create(longList.ToList()), System.Data.DbType.Object);
			}
			else
			{
				p.Add("@" + name, CreateEmpty(), System.Data.DbType.Object);
			}
		}


		/// <summary>
		/// Extension method; will create a single column DataTable out of an enumerable list of longs with columnname Value (long).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="longList"></param>
		/// <param name="name">dbo.[LongArrayTableType]</param>
		internal static void AddLongTable(this List<SqlParameter> p, IEnumerable<long> longList, string name)
		{
			// An empty table still supplies the parameter, so the procedure gets zero rows rather
			// than a missing argument.
			DataTable dt = longList != null && longList.Count() > 0 ? Create(longList.ToList()) : CreateEmpty();
			// TypeName is set explicitly here, unlike the other List<SqlParameter> helpers, so the
			// server does not have to infer the table type.
			p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { TypeName = "dbo.LongArrayTableType", Value = dt });
		}

		/// <summary>
		/// Extension method for Dapper parameters. Sets TypeName to dbo.LongArrayTableType.
		/// </summary>
		/// <param name="p"></param>
		/// <param name="longList"></param>
		/// <param name="name">dbo.[LongArrayTableType]</param>
		internal static void AddLongTableValuedParameter(this DynamicParameters p, IEnumerable<long> longList, string name)
		{
			DataTable dt = longList != null && longList.Count() > 0 ? Create(longList.ToList()) : CreateEmpty();

			// This variant is the Dapper counterpart of AddLongTable for List<SqlParameter>,
			// binding through AsTableValuedParameter with the same type name.
			p.Add("@" + name, dt.AsTableValuedParameter("[dbo].[LongArrayTableType]"));
		}
	}
}
