/*
 * Backup age limits for one database, written as TimeSpan strings. IsValid adds an Error to the
 * caller's shared list for each limit that cannot be parsed and for an ApplicationId not found in
 * the given Applications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
  public class SpecificBackup
  {
    public int ApplicationId { get; set; }

    public string DatabaseName { get; set; }

    public string WarningTimeSpan { get; set; }

    public string ErrorTimeSpan { get; set; }

    public string Description { get; set; }

	/// <summary>
	/// Returns true only if the shared list is still empty afterwards, so an error the caller added
	/// earlier also makes this return false. TimeSpan.TryParse fails on null, empty or unreadable
	/// text. The connection is used only for its Name in the mismatch message.
	/// </summary>
	public bool IsValid(List<Error> errors, List<Application> applications, Connection connection)
	{
		TimeSpan parsedTimeSpan;

		if (!TimeSpan.TryParse(this.WarningTimeSpan, out parsedTimeSpan))
		{
			errors.Add(new Error { Code = "SBKUPTSWARN01", Title = "Invalid configuration", Message = "Invalid backup Warning Time Span: " + this.WarningTimeSpan });
		}

		if (!TimeSpan.TryParse(this.ErrorTimeSpan, out parsedTimeSpan))
		{
			errors.Add(new Error { Code = "SBKUPTSERR01", Title = "Invalid configuration", Message = "Invalid backup Error Time Span: " + this.ErrorTimeSpan });
		}

		if (!applications.Any(cus => cus.ApplicationId == this.ApplicationId))
		{
			errors.Add(new Error { Code = "SBKUPAPP-ERR01", Title = "Mismatch", Message = string.Format("Specific database backup '{0}'  configuration for '{1}' is configured to use ApplicationId '{2}' which does not exists in the Applications collection", this.DatabaseName, connection.Name, this.ApplicationId) });
		}

		return errors.Count == 0;
	}
	}
}
