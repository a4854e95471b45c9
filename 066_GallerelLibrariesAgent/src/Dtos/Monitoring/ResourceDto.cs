/*
 * Reports one resource's state, tied by id to its category and application, with a status code,
 * log text and error code. ToString writes out every field, showing the status by its enum name.
 */
namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

public class ResourceDto
{
	public required string Name { get; set; }
	public string? Description { get; set; }
	public int CategoryId { get; set; }
	public int ApplicationId { get; set; }
	public required ResourceStatusCodeDto StatusCode { get; set; }
	public string? LogText { get; set; }
	public int ErrorCode { get; set; }

	public override string ToString()
	{
		return $"Name='{Name}', Description=='{Description}', ApplicationId=='{ApplicationId}', CategoryId=='{CategoryId}', StatusCode=='{Enum.GetName(typeof(ResourceStatusCodeDto), this.StatusCode)}', LogText=='{LogText}', ErrorCode=='{ErrorCode}'";
	}
}
