using Gallerel.Libraries.Model.Log;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.DAL.TableTypes;

/// <summary>
/// dbo.[MessageDataPartsTableType]
///
/// One row per chunk.
/// </summary>
static class MessageDataPartsTableType
{
	/// <summary>
	/// Will return an empty DataTable.
	///
	/// Column order is EXACT to <c>dbo.[MessageDataPartsTableType]</c>. Do not reorder.
	/// </summary>
	/// <returns></returns>
	internal static DataTable CreateEmpty()
	{
		// These eight columns are bound by position; adding or reordering one without changing the
		// SQL type misaligns every value.
		return new DataTable()
		{
			Columns = {
					new DataColumn("MessageGUID", typeof(System.Guid)),
					new DataColumn("BodyId", typeof(int)),
					new DataColumn("PartIndex", typeof(int)),
					new DataColumn("MessageBody", typeof(byte[])),
					new DataColumn("Size", typeof(long)),
					new DataColumn("LogDateTime", typeof(System.DateTimeOffset)),
					new DataColumn("IsFragmented", typeof(bool)),
					new DataColumn("LogAgentSourceId", typeof(long))
				}
		};
	}

	/// <summary>
	/// Creates DataTable with columns MessageGUID, BodyId, PartIndex, MessageBody, Size, LogDateTime,
	/// IsFragmented and LogAgentSourceId.
	/// </summary>
	/// <param name="mdp"></param>
	/// <returns></returns>
	internal static DataTable Create(List<MessageDataPart> mdp)
	{
		DataTable table = CreateEmpty();

		foreach (var m in mdp)
		{
			var row = table.NewRow();
			row["MessageGUID"] = m.MessageGUID;
			row["BodyId"] = m.BodyId;
			row["PartIndex"] = m.PartIndex;
			// Each row holds one chunk; a message split into several chunks is told apart by
			// PartIndex under the same MessageGUID and BodyId.
			row["MessageBody"] = m.MessageBody;
			// A missing Size is written as 0, not NULL, because the column does not allow nulls.
			row["Size"] = m.Size.GetValueOrDefault();
			// DateTimeOffset keeps the UTC offset, so the stored time does not depend on the
			// server's local zone.
			row["LogDateTime"] = m.LogDateTime;
			row["IsFragmented"] = m.IsFragmented;
			row["LogAgentSourceId"] = m.LogAgentSourceId;
			table.Rows.Add(row);
		}

		return table;
	}


	/// <summary>
	/// Extension method; will create a single 8-column DataTable with columnname MessageGUID, BodyId, PartIndex, MessageBody,
	/// Size, LogDateTime, IsFragmented, LogAgentSourceId.
	/// </summary>
	/// <param name="p"></param>
	/// <param name="mdp"></param>
	/// <param name="name">dbo.[MessageDataPartsTableType]</param>
	internal static void AddMessageDataPartsTable(this DynamicParameters p, IEnumerable<MessageDataPart> mdp, string name)
	{
		// Null or empty input sends a zero-row table, so the procedure always receives the
		// parameter.
		if (mdp is not null && mdp.Count() > 0)
		{
			p.Add("@" + name, Create(mdp.ToList()), System.Data.DbType.Object);
		}
		else
		{
			p.Add("@" + name, CreateEmpty(), System.Data.DbType.Object);
		}
	}

	/// <summary>
	/// Extension method; will create a single 8-column DataTable with columnname MessageGUID, BodyId, PartIndex, MessageBody,
	/// Size, LogDateTime, IsFragmented, LogAgentSourceId.
	/// </summary>
	/// <param name="p"></param>
	/// <param name="mdp"></param>
	/// <param name="name">dbo.[MessageDataPartsTableType]</param>
	internal static void AddMessageDataPartsTable(this List<SqlParameter> p, IEnumerable<MessageDataPart> mdp, string name)
	{
		if (mdp is not null && mdp.Count() > 0)
		{
			p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = Create(mdp.ToList()) });
		}
		else
		{
			p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = CreateEmpty() });
		}
	}
}
