/*
 * Paging values for log views: Page, StartPeekFrom and Tab bind from the query string, and
 * defaults of page 1, 25 items and start position 1 apply when values are absent.
 */
using Microsoft.AspNetCore.Mvc;

namespace Gallerel.Agent.Database.Templates.AdditionalParameters;

public class PaginationParametersBase
{
	/// <summary>
	/// The current page number for pagination.
	/// </summary>
	[FromQuery]
	public int Page { get; set; } = 1;

	/// <summary>
	/// The number of items per page.
	/// </summary>
	public int NumberOfItems { get; set; } = 25; // Default value

	/// <summary>
	/// The position to start peeking from.
	/// </summary>
	[FromQuery]
	public long StartPeekFrom { get; set; } = 1;

	[FromQuery]
	public string Tab { get; set; } = string.Empty;
}
