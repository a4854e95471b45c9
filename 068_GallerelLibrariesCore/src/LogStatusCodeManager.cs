/*
 * Maintains per-agent log status codes through a LogStatusCodes context, offering lookups by agent
 * and two create paths. Both create paths first look up the row for the agent and status value.
 * CreateIfNotExists overwrites type and description and reactivates an existing row when any of
 * them differ. CreateMissingOnly leaves any existing row untouched.
 */
using System;
using System.Collections.Generic;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;

namespace Gallerel.Libraries.Core;

public class LogStatusCodeManager : BaseManager
{
	private readonly LogStatusCodes logStatusContext;

	public LogStatusCodeManager(string connectionString, string domainUser):base(connectionString, domainUser)
	{
		// Uses the constructor arguments directly, the same values handed to the base class.
		logStatusContext = new LogStatusCodes(connectionString, domainUser);
	}

	/// <summary>
	/// Gets all LogStatusCode for a specific LogAgent.
	/// </summary>
	/// <param name="logAgentId">LogAgentId.</param>
	/// <returns>List of LogStatusCode.</returns>
	public List<LogStatusCode> GetByLogAgent(int logAgentId)
	{
		return logStatusContext.SelectByLogAgent(logAgentId);
	}

	/// <summary>
	/// Gets a LogStatusCode by LogAgentId and LogStatus.
	/// </summary>
	/// <param name="logAgentId">LogAgentId.</param>
	/// <param name="logStatus">LogStatus.</param>
	/// <returns>LogStatusCode or null.</returns>
	public LogStatusCode GetByLogAgentAndLogStatus(int logAgentId, long logStatus)
	{
		return logStatusContext.SelectByLogAgentIdAndLogStatus(logAgentId, logStatus);
	}

	/// <summary>
	/// Creates a LogStatusCode if it doesn't already exist for the given LogAgent.
	/// </summary>
	/// <param name="logAgentId">LogAgentId.</param>
	/// <param name="logStatusCode">LogStatusCode to create.</param>
	/// <param name="correlationId">CorrelationId for auditing.</param>
	/// <returns>Created or existing LogStatusCode.</returns>
	public LogStatusCode CreateIfNotExists(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
	{
		// The correlation id passes through the base class's GetGuid before any write uses it.
		correlationId = GetGuid(correlationId);

		// Reads logStatusCode.LogStatus before anything else, so a null logStatusCode throws
		// NullReferenceException here.
		var existing = logStatusContext.SelectByLogAgentIdAndLogStatus(logAgentId, logStatusCode.LogStatus);

		if (existing != null)
		{
			// Writes only when something differs. For example, an inactive row with the same type
			// and description is still updated so that IsActive becomes true, while an active
			// identical row causes no write.
			if (existing.LogStatusCodeType != logStatusCode.LogStatusCodeType ||
				existing.Description != logStatusCode.Description ||
				!existing.IsActive)
			{
				existing.LogStatusCodeType = logStatusCode.LogStatusCodeType;
				existing.Description = logStatusCode.Description;
				existing.IsActive = true;

				// Returns what Update returns, not the modified existing object.
				return logStatusContext.Update(logAgentId, existing, correlationId);
			}

			return existing;
		}

		// No row exists for this agent and status, so the caller's object is inserted as supplied.
		return logStatusContext.Insert(logAgentId, logStatusCode, correlationId);
	}

	/// <summary>
	/// Creates a LogStatusCode only if no row exists for the given LogAgent and LogStatus.
	/// Never updates existing rows - respects user customization for state transitions.
	/// </summary>
	/// <param name="logAgentId">LogAgentId.</param>
	/// <param name="logStatusCode">LogStatusCode to create if missing.</param>
	/// <param name="correlationId">CorrelationId for auditing.</param>
	/// <returns>Existing or newly created LogStatusCode.</returns>
	public LogStatusCode CreateMissingOnly(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
	{
		correlationId = GetGuid(correlationId);

		var existing = logStatusContext.SelectByLogAgentIdAndLogStatus(logAgentId, logStatusCode.LogStatus);

		if (existing != null)
		{
			// Returned as found, even if inactive or different from logStatusCode.
			return existing;
		}

		return logStatusContext.Insert(logAgentId, logStatusCode, correlationId);
	}
}
