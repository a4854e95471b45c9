/*
 * Describes the reporting agent by environment, server, version and type, and carries the
 * applications, categories and resources it sends, plus flags for optional extensions. The three
 * lists start empty rather than null.
 */
namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

public class SourceDto
{
	public required string Environment { get; set; }
	public required string Server { get; set; }
	public required string Version { get; set; }
	public string? AgentType { get; set; }

	public SourceDtoExtensions Extensions { get; set; }
	public List<ApplicationDto> Applications { get; set; } = [];
	public List<CategoryDto> Categories { get; set; } = [];
	public List<ResourceDto> Resources { get; set; } = [];

	public override string ToString()
	{
		var extensions = "Extensions=[";

		// Each set flag appends its own "Name=Yes, " entry. With no flags the result is
		// "Extensions=[]"; with both it is "Extensions=[Metrics=Yes, DynamicValues=Yes, ]".
		if (this.Extensions.HasFlag(SourceDtoExtensions.Metrics))
		{
			extensions += "Metrics=Yes, ";
		}

		if (this.Extensions.HasFlag(SourceDtoExtensions.DynamicValues))
		{
			extensions += "DynamicValues=Yes, ";
		}

		extensions += "]";
		// Include info that is helpful for Error/debugging.

		return $"Source information Agent Type='{this.AgentType}', Server='{this.Server}', Environment='{this.Environment}', Version='{this.Version}', {extensions}";
	}
}
