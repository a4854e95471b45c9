/*
 * Identifies one application by required id and name, with an optional description.
 */
namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

public class ApplicationDto
{
	public required int ApplicationId { get; set; }
	public required string Name { get; set; }
	public string? Description { get; set; }
}
