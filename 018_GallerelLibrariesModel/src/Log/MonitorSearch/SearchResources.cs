/*
 * One resource to search, with its monitor agent and optional category and application ids.
 */
namespace Gallerel.Libraries.Model.Log.MonitorSearch;

public class SearchResources
{
	public int ResourceId { get; set; }
	public int MonitorAgentId { get; set; }
	public int? CategoryId { get; set; }
	public int? ApplicationId { get; set; }
}
