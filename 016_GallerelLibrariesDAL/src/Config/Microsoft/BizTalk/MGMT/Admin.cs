using System.Transactions;

using Dapper;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.DAL.Config.Microsoft.BizTalk.MGMT;

/// <summary>
/// Contains methods for retrieving information from the BizTalk MGMT database related to send and receive ports and Orchestrations.
/// </summary>
public class Admin(string connectionString) : Base.DataAccess(connectionString, string.Empty)
{
	/// <summary>
	/// Get Message Type from database for a specific URI and Direction and Agent Key.
	/// </summary>
	public string? GetMessageTypeNameFromURI(Event @event, long logAgentValueId)
	{
		try
		{
			string? messageTypeName = null;
			var p = new DynamicParameters();
			p.Add("@endpointUri", @event.EndpointUri);
			p.Add("@endpointDirection", @event.EndpointDirection);
			p.Add("@logAgentValueId", logAgentValueId);

			// Suppress runs this lookup outside any ambient transaction the caller holds, so the
			// query on this database does not join or escalate it.
			using (TransactionScope scope = new(TransactionScopeOption.Suppress))
			{
				using (var connection = CreateConnection())
				{
					messageTypeName = connection.Query<string>("Log_MGMTGetMessageTypeNameForURI", p, commandType: System.Data.CommandType.StoredProcedure).FirstOrDefault();
				}

				scope.Complete();
			}

			return messageTypeName;
		}
		catch (Exception e)
		{
			// The failure is logged here and rethrown wrapped with the original as inner
			// exception; the message text is joined without a separator.
			GallerelLoggerFactory.CreateLogger(typeof(Admin)).LogError(e, "Failed to retrieve Message Type from BizTalk");
			throw new Exception("Failed to retrieve Message Type from BizTalk" + e.Message, e);
		}
	}
}
