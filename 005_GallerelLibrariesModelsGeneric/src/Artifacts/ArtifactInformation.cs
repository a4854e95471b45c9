/*
 * Pairs an artifact with whether it is alive and with its type, version, properties and errors.
 */
using Gallerel.Libraries.Models.Generic.Windows.Services;
using System;

namespace Gallerel.Libraries.Models.Generic.Artifacts
{
	[System.Serializable]
	public class ArtifactInformation
	{
		public Artifact Artifact { get; set; }

		public bool IsAlive { get; set; }

		public Information Information { get; set; }
	}
}
