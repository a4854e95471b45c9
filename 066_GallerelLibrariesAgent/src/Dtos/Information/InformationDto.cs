/*
 * Carries agent information for the Information endpoint: artifact type, version, and named
 * properties and errors, both as string key-value pairs.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.Dtos.Information;

[ExcludeFromCodeCoverage]
[Serializable]
public class InformationDto
{
    public ArtifactType Type { get; set; }

    public string Version { get; set; }

    public Dictionary<string, string> Properties { get; set; }

    public Dictionary<string, string> Errors { get; set; }
}
