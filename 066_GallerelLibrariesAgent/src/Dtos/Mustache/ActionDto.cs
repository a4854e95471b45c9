/*
 * Describes one action by id, names, description and method, along with its FieldDto list, which
 * starts null.
 */
namespace Gallerel.Libraries.Agent.Dtos.Mustache;

[Serializable]
public class ActionDto
{
	public Guid ActionId { get; set; }
	public string Name { get; set; }
	public string DisplayName { get; set; }
	public string Description { get; set; }
	public string Method { get; set; }

	public List<FieldDto> Fields { get; set; }
}
