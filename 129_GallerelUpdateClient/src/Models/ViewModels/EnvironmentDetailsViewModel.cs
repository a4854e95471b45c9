/*
 * Data shown on an environment's details page: artifact information, customer and environment,
 * installation, update service state, available versions and the highest one, and recovery mode.
 */
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using Gallerel.UpdateClient.Models.Settings;
using System;
using System.Collections.Generic;

namespace Gallerel.UpdateClient.Models.ViewModels
{
	public class EnvironmentDetailsViewModel
	{
		public List<ArtifactInformation> ArtifactInformations { get; set; }

		public string CustomerName { get; set; }

		public string Environment { get; set; }

		public Version HighestVersionAvailable { get; set; }

		public Installation Installation { get; set; }

		public bool UpdateServiceIsAlive { get; set; }

		public List<TypeVersion> Versions { get; set; }

		public string RecoveryMode { get; set; }
	}
}
