using Gallerel.Libraries.DAL.Log;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Class MessageContextManager.
/// </summary>
public class MessageContextManager
{
	/// <summary>
	///     The _message context DAO
	/// </summary>
	private readonly MessageContexts _messageContexts;

	/// <summary>
	///     Initializes a new instance of the <see cref="MessageContextManager" /> class.
	/// </summary>
	/// <param name="connectionString">The connection string.</param>
	/// <param name="domainUser">The domain user.</param>
	public MessageContextManager(string connectionString, string domainUser)
	{
		// The manager keeps no state of its own; each save goes straight to a single insert.
		_messageContexts = new MessageContexts(connectionString, domainUser);
	}

	/// <summary>
	///     Saves the specified message guid.
	/// </summary>
	/// <param name="messageGuid">The message guid.</param>
	/// <param name="logDateTime">The log date time.</param>
	/// <param name="messageContext">The message context.</param>
	/// <param name="logAgentSourceId">The log agent source identifier.</param>
	public void Save(Guid messageGuid, DateTimeOffset logDateTime, byte[] messageContext, long logAgentSourceId)
	{
		// Nothing is checked here, so an empty or duplicate message guid is passed to the data
		// layer as is.
		_messageContexts.Insert(messageGuid, logDateTime, messageContext, logAgentSourceId);
	}
}
