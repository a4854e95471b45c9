/*
 * Gathers the log view, filter groups, fields, operators and databases that a search form needs,
 * plus optional group settings that override the log view's own. Each Get method takes the
 * override when it is set, otherwise the log view's value, and renders it as the lowercase literal
 * true or false.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class SearchFormViewModel
{
   public LogView LogView { get; set; } = null!;
   public List<FilterGroup> Restrictions { get; set; } = null!;
   public List<FilterGroup> SearchFields { get; set; } = null!;
   public List<SearchField> GroupBySearchFields { get; set; } = null!;
   public List<MathematicalOperator> MathematicalOperators { get; set; } = null!;
   public List<LogicalOperator> LogicalOperators { get; set; } = null!;
   public bool CurrentUserIsAdministrator { get; set; } = false;
   public List<LogDatabase> LogDatabases { get; set; } = null!;
   public bool? DisplayGroupSummary { get; set; } = null;
   public GroupCountFilter GroupCountFilter { get; set; } = null!;
   public List<FilterGroup> PostGroupFilterGroups { get; set; } = null!;
   public bool? GroupSortByDescending { get; set; } = null;
   public bool? GroupHeaderLastEvent { get; set; } = null;
   public bool IsBPMSearch { get; set; } = false;

   /// <summary>
   /// LogView is read only when the override is null, and must be set in that case; e.g. a null
   /// override with LogView.GroupSortByDescending true yields true.
   /// </summary>
   public HtmlString GetGroupSortByDescending()
   {
      var value = GroupSortByDescending == null ? LogView.GroupSortByDescending : (bool)GroupSortByDescending;
      return new HtmlString(value.ToString().ToLower());
   }

   public HtmlString GetGroupHeaderLastEvent()
   {
      var value = GroupHeaderLastEvent == null ? LogView.GroupHeaderLastEvent : (bool)GroupHeaderLastEvent;
      return new HtmlString(value.ToString().ToLower());
   }

   public HtmlString GetDisplayGroupSummary()
   {
      var value = DisplayGroupSummary == null ? LogView.GroupDisplaySummary : (bool)DisplayGroupSummary;
      return new HtmlString(value.ToString().ToLower());
   }
}
