using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Search configuration used to explore maps and relations, including pagination and filtering options.
/// </summary>
[Serializable]
public class SearchMapRelationsParameters : ISearchMapRelationsParameters
{
    public SearchMapRelationsParameters()
    {
        // Collections start empty, never null, so callers can add map types, relations and filter
        // groups without null checks.
        this.SelectedMapTypes = new List<MapType>();
        this.SelectedRelations = new List<(MapType, MapType)>();
        this.FilterGroups = new List<FilterGroup>();
        // Depth defaults to one level. NumberOfItems (5000) and Page (1) take their defaults from
        // property initializers instead.
        this.SearchDepth = 1;
    }

    /// <summary>
    /// Gets or sets the default number of items.
    /// </summary>
    public static readonly int DefaultNumberOfItems = 5000;


    /// <summary>
    /// Gets or sets the number of items.
    /// </summary>
    public int NumberOfItems { get; set; } = DefaultNumberOfItems;

    /// <summary>
    /// Gets or sets the page.
    /// </summary>
    public int Page { get; set; } = 1;
    /// <summary>
    /// Gets or sets the configuration types.
    /// </summary>
    public List<MapType> SelectedMapTypes { get; set; }

	/// <summary>
	/// Gets or sets the selected relations.
	/// </summary>
	public List<(MapType, MapType)> SelectedRelations { get; set; }

	/// <summary>
	/// Gets or sets the filter groups.
	/// </summary>
	public List<FilterGroup> FilterGroups { get; set; }
	/// <summary>
	/// Gets or sets a value indicating whether include deleted.
	/// </summary>
	public bool IncludeDeleted { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether include related.
	/// </summary>
	public bool IncludeRelated { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether only with relations.
	/// </summary>
	public bool OnlyWithRelations { get; set; }

	/// <summary>
	/// Gets or sets the search depth.
	/// </summary>
	public int SearchDepth { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether allow backwards traversal.
    /// </summary>
    public bool AllowBackwardsTraversal { get; set; }
}
