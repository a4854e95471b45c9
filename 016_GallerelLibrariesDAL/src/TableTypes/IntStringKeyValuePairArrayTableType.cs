using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Linq;
using Dapper;

namespace Gallerel.Libraries.DAL.TableTypes
{
	/// <summary>
	/// dbo.[IntStringKeyValuePairArrayTableType]
	/// </summary>
	static class IntStringKeyValuePairArrayTableType
	{
		/// <summary>
		/// Will return an empty DataTable with columns Key (int) and Value (string).
		/// </summary>
		/// <returns></returns>
		internal static DataTable CreateEmpty()
		{
			// Key comes first and Value second, matching the positional layout of
			// dbo.[IntStringKeyValuePairArrayTableType].
			return new DataTable()
			{
				Columns = {
						new DataColumn("Key", typeof(int)),
						new DataColumn("Value", typeof(string))
					}
			};
		}

		/// <summary>
		/// Creates a DataTable with columns Key (int) and Value (string).
		/// </summary>
		/// <param name="keyValues"></param>
		/// <returns></returns>
		internal static DataTable Create(IEnumerable<KeyValuePair<int, string>> keyValues)
		{
			DataTable table = CreateEmpty();

			foreach (var value in keyValues)
			{
				var row = table.NewRow();
				row["Key"] = value.Key;
				// A null string assigned to a DataRow column is rejected by DataTable, so every
				// pair must carry a non-null value.
				row["Value"] = value.Value;
				table.Rows.Add(row);
			}

			return table;
		}


 
		/// <summary>
		/// Extension method; will create a two column DataTable out of an enumerable list of KeyValuePairs with columnname Key (int) and Value (string).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="keyValues"></param>
		/// <param name="name">dbo.[IntStringKeyValuePairArrayTableType]</param>
		internal static void AddIntStringKeyValuePairTable(this DynamicParameters p, IEnumerable<KeyValuePair<int,string>> keyValues, string name)
		{
			// Null and empty inputs both produce an empty table, so callers need not guard before
			// calling.
			if (keyValues != null && keyValues.Count() > 0)
			{
				p.Add("@" + name, Create(keyValues.ToList()), System.Data.DbType.Object);
			}
			else
			{
				p.Add("@" + name, CreateEmpty(), System.Data.DbType.Object);
			}
		}


		/// <summary>
		/// Extension method; will create a two column DataTable out of an enumerable list of KeyValuePairs with columnname Key (int) and Value (string).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="keyValues"></param>
		/// <param name="name">dbo.[IntStringKeyValuePairArrayTableType]</param>
		internal static void AddIntStringKeyValuePairTable(this List<SqlParameter> p, IEnumerable<KeyValuePair<int,string>> keyValues, string name)
		{
			if (keyValues != null && keyValues.Count() > 0)
			{
				p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(keyValues.ToList()) });
			}
			else
			{
				// No TypeName is set; the server resolves the table type from the target
				// procedure's parameter.
				p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
			}
		}

	}
}
