/*
 * Artifact details: its kind, a version text, and string-keyed maps of properties and errors.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Artifacts
{
	[System.Serializable]
	public class Information
	{
		public ArtifactType Type { get; set; }

		public string Version { get; set; }

		public Dictionary<string, string> Properties { get; set; }
		public Dictionary<string, string> Errors { get; set; }
	}
}
