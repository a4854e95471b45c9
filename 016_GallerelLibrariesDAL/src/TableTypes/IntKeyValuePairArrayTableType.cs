using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Linq;
using Dapper;

namespace Gallerel.Libraries.DAL.TableTypes
{
	/// <summary>
	/// dbo.[IntKeyValuePairArrayTableType]
	/// </summary>
	static class IntKeyValuePairArrayTableType
	{
		/// <summary>
		/// Will return an empty DataTable with columns Key (int) and Value (int).
		/// </summary>
		/// <returns></returns>
		internal static DataTable CreateEmpty()
		{
			// Key is listed before Value; the table type binds by column position, so this order
			// must not change.
			return new DataTable()
			{
				Columns = {
						new DataColumn("Key", typeof(int)),
						new DataColumn("Value", typeof(int))
					}
			};
		}



		/// <summary>
		/// Creates a DataTable with columns Key (int) and Value (int).
		/// </summary>
		/// <param name="keyValues"></param>
		/// <returns></returns>
		internal static DataTable Create(IEnumerable<KeyValuePair<int,int>> keyValues)
		{
			DataTable table = CreateEmpty();

			// Duplicate keys are kept as separate rows; any uniqueness must be enforced by the
			// table type or the procedure.
			foreach (var value in keyValues)
			{
				var row = table.NewRow();
				row["Key"] = value.Key;
				row["Value"] = value.Value;
				table.Rows.Add(row);
			}

			return table;
		}


		/// <summary>
		/// Extension method; will create a two column DataTable out of an enumerable list of KeyValuePairs with columnname Key and Value (int).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="keyValues"></param>
		/// <param name="name">dbo.[IntKeyValuePairArrayTableType]</param>
		internal static void AddIntKeyValuePairTable(this DynamicParameters p, IEnumerable<KeyValuePair<int,int>> keyValues, string name)
		{
			// The pairs are copied with ToList before Create, so the enumeration Count() began is
			// restarted rather than resumed.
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
		/// Extension method; will create a two column DataTable out of an enumerable list of KeyValuePairs with columnname Key and Value (int).
		/// </summary>
		/// <param name="p"></param>
		/// <param name="keyValues"></param>
		/// <param name="name">dbo.[IntKeyValuePairArrayTableType]</param>
		internal static void AddIntKeyValuePairTable(this List<SqlParameter> p, IEnumerable<KeyValuePair<int,int>> keyValues, string name)
		{
			if (keyValues != null && keyValues.Count() > 0)
			{
				p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(keyValues.ToList()) });
			}
			else
			{
				// With no pairs the procedure still receives a two-column table with zero rows.
				p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
			}
		}

	}
}
