using System;
using System.Collections.Generic;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearch;

/// <summary>
/// DTO to hold Search properties used for <see cref="Service.Search"/>
/// Search class is the class used to query the log <see cref="LogDatabase"/>
/// <remarks>Since we need to query <see cref="LogDatabase"/> rows in both current and archive databases, you must provide From and To properties 
/// to determin how to run the Search properly..</remarks>
/// </summary>
public partial class FlowSearchJson
{
    /// <summary>
    /// From Datestamp
    /// </summary>
    public DateTimeOffset? From { get; set; }

    /// <summary>
    /// To DateStamp
    /// </summary>
    public DateTimeOffset? To { get; set; }


    /// <summary>
    /// Specify an optional TimeInterval to search in.
    /// Uses the end value of the time Interval.
    /// </summary>
    public int? TimeIntervalId { get; set; }


    /// <summary>
    /// Data Source / Data scope
    /// </summary>
    public FlowSeachDataSource DataSource { get; set; }

    /// <summary>
    /// Representation of the top filter group that holds <see cref="FilterGroup"/>
    /// </summary>
    public List<FlowSearchFilterGroup> FilterGroups { get; set; }

    /// <summary>
    /// Representation of the top post filter group that holds <see cref="FilterGroup"/> that are applied after the actual search.
    /// </summary>
    public List<FlowSearchFilterGroup> PostGroupFilterGroups { get; set; }

    /// <summary>
    /// Internal use only
    /// </summary>
    public List<int> OnlyServiceIdsByTransportContract { get; set; }

    /// <summary>
    /// Internal only
    /// </summary>
    public bool IsPartOfGroup { get; set; } = false;

    /// <summary>
    /// Only valid with Count and GroupBy set <see cref="GroupBy"/>
    /// Group By maybe set
    /// </summary>
    public List<FlowSearchGroupBy> GroupBy { get; set; }

    /// <summary>
    /// Order By fields
    /// </summary>
    public List<FlowSearchOrderBy> OrderBy { get; set; }

    /// <summary>
    /// Sort group by descending or ascendning.
    /// </summary>
    public bool GroupSortByDescending { get; set; } = false;

    /// <summary>
    /// Group Header will be representing Last vs First event in group.
    /// </summary>
    public bool GroupHeaderLastEvent { get; set; } = false;

    /// <summary>
    /// When true, a summary is returned for each group. Only matters when GroupBy is set.
    /// </summary>
    public bool DisplayGroupSummary { get; set; } = false;

    /// <summary>
    /// Limit the number of unique values per column.
    /// </summary>
    public int? NumberOfSearchFieldValues { get; set; } = null;

    /// <summary>
    /// Starts as a filter with From and To both 0, not null, so code reading GroupCountFilter.From
    /// or To works without a null check.
    /// </summary>
    public FlowSearchGroupCountFilter GroupCountFilter { get; set; } = new FlowSearchGroupCountFilter { From = 0, To = 0 };

    /// <summary>
    /// Page size. Used with Page to pick one slice of the results. For example, NumberOfItems 50
    /// and Page 3 would mean items 101 to 150 if pages start at 1.
    /// </summary>
    public int NumberOfItems { get; set; }

    /// <summary>
    /// Page number, read together with NumberOfItems.
    /// </summary>
    public int Page { get; set; }
}

/// <summary>
/// Polyfill class for Search <see cref="Search"/><see cref="OrderBy"/>
/// </summary>
public partial class FlowSearchOrderBy
{
    /// <summary>
    /// Id of the field to sort on. Read together with Type, because the same Id can mean different
    /// things for different FilterType values.
    /// </summary>
    public int Id { get; set; }
    public FilterType Type { get; set; }
    /// <summary>
    /// Ascending unless DESC is set explicitly.
    /// </summary>
    public FlowSearchSort Sort { get; set; } = FlowSearchSort.ASC; 
}
