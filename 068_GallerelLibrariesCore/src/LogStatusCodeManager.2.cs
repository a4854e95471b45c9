/*
 * Looks up and creates log status codes, each identified by a log agent id and a status value.
 * CreateIfNotExists overwrites type and description on an existing row and reactivates it, whereas
 * CreateMissingOnly leaves an existing row untouched.
 */
using System;
using System.Collections.Generic;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Interfaces.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
	public class LogStatusCodeManager : BaseManager
	{
		private readonly LogStatusCodes logStatusContext;

		public LogStatusCodeManager(string connectionString, string domainUser) : base(connectionString, domainUser)
		{
			this.logStatusContext = new LogStatusCodes(connectionString, domainUser);
		}

		public LogStatusCode GetById(int logStatusCodeId)
		{
			return this.logStatusContext.SelectById(logStatusCodeId);
		}

		public List<LogStatusCode> GetByLogAgent(int logAgentId)
		{
			return this.logStatusContext.SelectByLogAgent(logAgentId);
		}

		public LogStatusCode GetByLogAgentAndLogStatus(int logAgentId, long logStatus)
		{
			return this.logStatusContext.SelectByLogAgentIdAndLogStatus(logAgentId, logStatus);
		}

		public LogStatusCode CreateIfNotExists(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
		{
			// Resolved once so Update and Insert receive the same value.
			correlationId = GetGuid(correlationId);

			// Kolla om finns i db med samma id se om vi ska uppdatera
			var existingLogStatus = this.logStatusContext.SelectByLogAgentIdAndLogStatus(logAgentId, logStatusCode.LogStatus);

			if (existingLogStatus != null)
			{
				// An update happens only when something differs. Example: an existing active row
				// whose type and description equal the input is returned as is with no write,
				// while the same row with IsActive false is rewritten and set active.
				if (existingLogStatus.LogStatusCodeType != logStatusCode.LogStatusCodeType || existingLogStatus.Description != logStatusCode.Description || !existingLogStatus.IsActive)
				{
					existingLogStatus.LogStatusCodeType = logStatusCode.LogStatusCodeType;
					existingLogStatus.Description = logStatusCode.Description;
					existingLogStatus.IsActive = true;

					return this.logStatusContext.Update(logAgentId, existingLogStatus, correlationId);
				}

				return existingLogStatus;
			}

			// Inserts the caller's object when no row matches the agent and status pair.
			return this.logStatusContext.Insert(logAgentId, logStatusCode, correlationId);
		}

		/// <summary>
		/// Returns the existing LogStatusCode row if the
		/// (LogAgentId, LogStatus) pair is already present (preserving any user-set
		/// CodeType and Description); otherwise inserts a new row using the provided
		/// values.
		/// </summary>
		public LogStatusCode CreateMissingOnly(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
		{
			correlationId = GetGuid(correlationId);

			var existing = this.logStatusContext.SelectByLogAgentIdAndLogStatus(logAgentId, logStatusCode.LogStatus);

			// Unlike CreateIfNotExists, an inactive existing row stays inactive here.
			return existing ?? this.logStatusContext.Insert(logAgentId, logStatusCode, correlationId);
		}
	}
}
