/*
 * Holds the search options; a property the client omits keeps its initializer, so names are
 * searched, icons, images and files are included, and defaults are excluded unless turned off.
 */
namespace Gallerel.WebApiCore.ApiControllers.Dtos;

public sealed class GallerelSearchRequestDto
{
	public string Q { get; set; }
	public bool Regex { get; set; }
	public bool MatchCase { get; set; }
	public bool WholeWord { get; set; }
	public bool SearchNames { get; set; } = true;
	public bool SearchDescriptions { get; set; }
	public bool SearchContent { get; set; }
	public bool SearchMetadata { get; set; }
	public bool SearchTags { get; set; }
	public bool IncludeDeleted { get; set; }
	public bool IncludeIcons { get; set; } = true;
	public bool IncludeImages { get; set; } = true;
	public bool IncludeFiles { get; set; } = true;
	public bool ExcludeDefaults { get; set; } = true;
	public string ExcludedKinds { get; set; }
	public bool ShowDescriptions { get; set; }
	public bool ShowTags { get; set; }
	/// <summary>
	/// Page defaults to 1 and PageSize to 25, and no range is enforced on either here.
	/// </summary>
	public int Page { get; set; } = 1;
	public int PageSize { get; set; } = 25;
}
