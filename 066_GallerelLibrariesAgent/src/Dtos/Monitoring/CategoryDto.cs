/*
 * Identifies one category by required id and name, with an optional description.
 */
namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

public class CategoryDto
{
	public required int CategoryId { get; set; }
	public required string Name { get; set; }
	public string? Description { get; set; }
}
