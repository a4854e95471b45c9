/*
 * Chart kinds a graph can take: line, bar or pie.
 */
namespace Gallerel.Agent.WebServices.Models
{
	public enum GraphType
	{
		Line,
		Bar,
		Pie,
	}
}
