using System;

namespace Gallerel.Libraries.Models.Generic.Artifacts
{
	[Serializable]
	public enum ArtifactType
	{
		/// <summary>
		/// Stored by position, so new members go at the end.
		/// </summary>
		WindowsService,
		WebApplication,
		Database,
		MicrosoftSqlServerDatabase,
		Service,
		CONFIGURATION,
		Process,
		Webapi = 7,
		ParticipatingIntegrationEndPoint = 8,
		MonitoringAgent = 9
	}
}
