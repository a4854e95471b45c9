/*
 * Artifact record: a typed name, an address as text, and a typed API key.
 */
namespace Gallerel.Libraries.Models.Generic.Artifacts
{
	[System.Serializable]
	public class Artifact
	{
		public ArtifactName Name { get; set; }

		public string Uri { get; set; }

		public ApiKey XApiKey { get; set; }
	}
}
