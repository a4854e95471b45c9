/*
 * Artifact plus a description and a polling interval that may be null.
 */
namespace Gallerel.Libraries.Models.Generic.Artifacts;

public class ArtifactQuickConnect : Artifact
{
	public string Description { get; set; }
	public int? PollingInterval { get; set; }
}
