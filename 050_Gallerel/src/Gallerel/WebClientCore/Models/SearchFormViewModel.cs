/*
 * Holds the search form options for a log view: filter groups, operators, databases and group
 * settings. Three group settings are nullable overrides. Each getter takes the override when it is
 * set, otherwise the log view's own value, and renders the result as lowercase true or false for
 * direct use in script or markup.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class SearchFormViewModel
{
    /// <summary>
    /// Gets or sets the log view
    /// </summary>
    public LogView? LogView { get; set; }

    public HtmlString GetGroupSortByDescending()
    {
        // The ?? operator picks the override. For example, GroupSortByDescending null with
        // LogView.GroupSortByDescending true gives true, while an override of false wins over the
        // log view.
        bool descending = GroupSortByDescending ?? LogView.GroupSortByDescending;

        // bool.ToString gives "True" or "False", so ToLower is needed to produce a JavaScript
        // literal.
        return new HtmlString(descending.ToString().ToLower());
    }

    public HtmlString GetGroupHeaderLastEvent()
    {
        // Same fallback: the override if set, otherwise the log view's GroupHeaderLastEvent.
        bool value = GroupHeaderLastEvent ?? LogView.GroupHeaderLastEvent;

        return new HtmlString(value.ToString().ToLower());
    }

    public HtmlString GetDisplayGroupSummary()
    {
        bool value;

        // Same fallback as the other two getters, written as an if/else. Its fallback field is
        // GroupDisplaySummary.
        if (DisplayGroupSummary != null)
        {
            value = DisplayGroupSummary.Value;
        }
        else
        {
            value = LogView.GroupDisplaySummary;
        }

        return new HtmlString(value.ToString().ToLower());
    }

    public List<FilterGroup>? Restrictions { get; set; }
    public List<FilterGroup>? SearchFields { get; set; }
    public List<SearchField>? GroupBySearchFields { get; set; }
    public List<MathematicalOperator>? MathematicalOperators { get; set; }
    public List<LogicalOperator>? LogicalOperators { get; set; }
    public bool CurrentUserIsAdministrator { get; set; }

    public List<LogDatabase>? LogDatabases { get; set; }

    /// <summary>
    /// Gets or sets if group summary should be displayed on the hit screen.
    /// Falls back to the group settings of the log view when not set.
    /// </summary>
    public bool? DisplayGroupSummary { get; set; }
    public GroupCountFilter? GroupCountFilter { get; set; }
    public List<FilterGroup>? PostGroupFilterGroups { get; set; }
    public bool? GroupSortByDescending { get; set; }
    public bool? GroupHeaderLastEvent { get; set; }
    /// <summary>
    /// False unless a caller marks the search as a BPM search.
    /// </summary>
    public bool IsBPMSearch { get; set; } = false;
}
