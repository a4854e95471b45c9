/*
 * Named colors; GraphController applies Green to each web service dataset.
 */
namespace Gallerel.Agent.WebServices.Models
{
	public enum DefaultColors
	{
		Blue,
		Gray,
		LightGray,
		Green,
		Yellow,
		Red
	}
}
