using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.StaticLoggerFactory;
using Gallerel.Libraries.Utils.Helpers;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Class MessageDataManager.
/// </summary>
public class MessageDataManager : BaseManager
{
	/// <summary>
	/// The audit manager
	/// </summary>
	private readonly AuditManager _auditManager;

	/// <summary>
	///     The _message data DAL
	/// </summary>
	private readonly MessageData _messageDataDal;

	/// <summary>
	///     Initializes a new instance of the <see cref="MessageDataManager" /> class.
	/// </summary>
	/// <param name="connectionString">The connection string.</param>
	/// <param name="domainUser">The domain user.</param>
	public MessageDataManager(string connectionString, string domainUser)
		: base(connectionString, domainUser)
	{
		_messageDataDal = new MessageData(connectionString, domainUser);
		_auditManager = new AuditManager(connectionString, domainUser);
	}

	/// <summary>
	///     Copies the tracked data.
	/// </summary>
	/// <param name="maxNumberOfCopiedDataRows">The maximum number of copied data rows.</param>
	/// <param name="logAgentValueId">The log agent value identifier.</param>
	/// <param name="lastTrackedData">The last tracked data.</param>
	/// <param name="continueOnMissingParts">if set to <c>true</c> [continue on missing parts].</param>
	/// <returns>DTACopyTrackedData.</returns>
	public DTACopyTrackedData CopyTrackedData(int maxNumberOfCopiedDataRows, int logAgentValueId,
		DTACopyTrackedData lastTrackedData, bool continueOnMissingParts, Guid correlationId)
	{
		// The correlation id goes through GetGuid here but not on the retry path, which passes it
		// unchanged.
		return _messageDataDal.CopyTrackedData(maxNumberOfCopiedDataRows, logAgentValueId, lastTrackedData,
			continueOnMissingParts, GetGuid(correlationId));
	}

	/// <summary>
	/// Retries the copy tracked data.
	/// </summary>
	/// <param name="maxNumberOfCopiedDataRows">The maximum number of copied data rows.</param>
	/// <param name="logAgentValueId">The log agent value identifier.</param>
	/// <param name="lastTrackedData">The last tracked data.</param>
	/// <param name="continueOnMissingParts">if set to <c>true</c> [continue on missing parts].</param>
	/// <param name="correlationId">The correlation identifier.</param>
	/// <returns>DTACopyTrackedData.</returns>
	public DTACopyTrackedData RetryCopyTrackedData(int maxNumberOfCopiedDataRows, int logAgentValueId,
		DTACopyTrackedData lastTrackedData, bool continueOnMissingParts, Guid correlationId)
	{
		return _messageDataDal.RetryCopyTrackedData(maxNumberOfCopiedDataRows, logAgentValueId, lastTrackedData,
			continueOnMissingParts, correlationId);
	}

	/// <summary>
	///     Gets date from Databasename.MessageData in BizTalkMgmtDb
	/// </summary>
	public DateTimeOffset GetLastFromBizTalk(int logAgentValueId)
	{
		DateTimeOffset lastTrackedData = _messageDataDal.SelectLastFromBizTalk(logAgentValueId);
		return lastTrackedData;
	}

	/// <summary>
	/// Deletes the message data for missing events.
	/// </summary>
	/// <param name="logDatabase">The log database.</param>
	/// <param name="logAgents">The log agents.</param>
	/// <param name="days">The days.</param>
	/// <param name="logAuditHelper">The log audit helper.</param>
	public void DeleteMessageDataForMissingEvents(LogDatabase logDatabase, List<LogAgent> logAgents, int days,
		LogAuditHelper logAuditHelper)
	{
		try
		{
			DateTime utcNow = DateTime.UtcNow;

			//Run delete old message_data rows during unsafe_archive periods.
			if (logDatabase.StartDate.AddDays(days) < utcNow)
				if (logDatabase.EndDate == DateTime.MinValue || logDatabase.EndDate > utcNow.Subtract(TimeSpan.FromDays(days + 7)))
				{
					var logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
					// Unavailable or read-only databases are skipped silently, with no audit
					// entry.
					if (logDatabasesManager.IsAvailable(logDatabase) && !logDatabase.IsReadOnly)
						_messageDataDal.DeleteMessageDataRowsForMissingEvents(days, logAgents, logDatabase.Server,
							logDatabase.Database, logAuditHelper.CorrelationId.Value);
				}
		}
		catch (Exception e)
		{
			string errorMessage =
				$"Problem to Delete message data for missing events older than {days} days in log {logDatabase.DatabaseOnServerToString()}";
			GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(e,errorMessage);
			_auditManager.Save(logAuditHelper.CreateLog(errorMessage, LogAuditStatus.Warning, LogAuditLevel.Error));
		}
	}

	/// <summary>
	/// Deletes the log audits.
	/// </summary>
	/// <param name="logDatabase">The log database.</param>
	/// <param name="days">The days.</param>
	/// <param name="logAuditHelper">The log audit helper.</param>
	/// <param name="correlationId">The correlation identifier.</param>
	/// <returns>System.Int32.</returns>
	public int DeleteLogAudits(LogDatabase logDatabase, int days, LogAuditHelper logAuditHelper, Guid correlationId)
	{
		var logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);

		// Stays 0 when the database is skipped or the delete fails, so callers cannot tell these
		// cases from a run that removed nothing.
		int rows = 0;
		var logAuditsManager = new LogAudits(_connectionString, _currentUser);
		try
		{
			//Delete log audits
			if (logDatabasesManager.IsAvailable(logDatabase) && !logDatabase.IsReadOnly)
				rows = logAuditsManager.DeleteByDays(days, logDatabase.Server, logDatabase.Database, GetGuid(correlationId));
		}
		catch (Exception e)
		{
			string errorMessage =
				$"There is a problem to Delete log audits older than {days} days in the database {logDatabase.Database} on server {logDatabase.Server}";
			GallerelLoggerFactory.CreateLogger(typeof(EventManager)).LogError(e,errorMessage);
			_auditManager.Save(logAuditHelper.CreateLog(errorMessage, LogAuditStatus.Warning, LogAuditLevel.Error));
		}

		return rows;
	}

	/// <summary>
	///     Saves the tracked data.
	/// </summary>
	/// <param name="messageGuid">The message unique identifier.</param>
	/// <param name="logDateTime">The log date time.</param>
	/// <param name="messageBody">The message body.</param>
	/// <param name="logAgentSourceId">The log agent source identifier.</param>
	[Obsolete("Use Insert instead")]
	public void SaveTrackedData(Guid messageGuid, DateTimeOffset logDateTime, byte[] messageBody, long logAgentSourceId)
	{
		// Always writes body id 0 and no size.
		_messageDataDal.Insert(messageGuid, 0, logDateTime, messageBody, null, logAgentSourceId);
	}

	/// <summary>
	///     Inserts the tracked data.
	/// </summary>
	/// <param name="messageGuid">The message unique identifier.</param>
	/// <param name="logDateTime">The log date time.</param>
	/// <param name="messageBody">The message body.</param>
	/// <param name="size">The Size.</param>
	/// <param name="logAgentSourceId">The log agent source identifier.</param>
	public void Insert(Guid messageGuid, int bodyId, DateTimeOffset logDateTime, byte[] messageBody, long? size,
		long logAgentSourceId)
	{
		_messageDataDal.Insert(messageGuid, bodyId, logDateTime, messageBody, size, logAgentSourceId);
	}

	/// <summary>
	///     Updates the message body.
	/// </summary>
	/// <param name="logDatabase">The LogDatabase.</param>
	/// <param name="messageGuid">The message unique identifier.</param>
	/// <param name="bodyId">The body identifier.</param>
	/// <param name="size">The Size.</param>
	public void Update(LogDatabase logDatabase, Guid messageGuid,
		int bodyId,
		long size
	)
	{
		// The update runs under the base class retry policy, so transient failures may cause it to
		// run more than once for the same message and body id.
		policy.Execute(() => { _messageDataDal.Update(logDatabase, messageGuid, bodyId, size); });
	}
}
