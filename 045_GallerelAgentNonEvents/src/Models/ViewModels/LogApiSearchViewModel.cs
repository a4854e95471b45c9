/*
 * Describes the log search behind a view so the page can show it: filters, grouping, data sources,
 * extra parameters, hints and the raw SearchJson. The Has flags only test for an empty string or
 * list, so a template can hide empty sections without logic of its own.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class LogApiSearchViewModel
    {
        public string LogViewId { get; set; } = string.Empty;
        public string LogViewName { get; set; } = string.Empty;
        public string Filters { get; set; } = string.Empty;
        public string PostGroupFilters { get; set; } = string.Empty;
        public string GroupBy { get; set; } = string.Empty;
        public List<LogApiSearchDataSource> DataSources { get; set; } = new List<LogApiSearchDataSource>();
        public string DetailsAction { get; set; } = string.Empty;
        public List<LogApiSearchParameter> OtherParameters { get; set; } = new List<LogApiSearchParameter>();
        public List<LogApiSearchHint> Hints { get; set; } = new List<LogApiSearchHint>();
        public string SearchJson { get; set; } = string.Empty;

        public bool HasLogViewName => LogViewName.Length > 0;
        public bool HasFilters => Filters.Length > 0;
        public bool HasPostGroupFilters => PostGroupFilters.Length > 0;
        public bool HasGroupBy => GroupBy.Length > 0;
        public bool HasDataSources => DataSources.Count > 0;
        /// <summary>
        /// Set by the caller, unlike the computed Has flags around it.
        /// </summary>
        public bool NamesShown { get; set; }
        public bool Expanded { get; set; }
        /// <summary>
        /// True when the view has an id or at least one data source can be named. For example, an
        /// empty LogViewId with one source whose CanBeNamed is false gives false.
        /// </summary>
        public bool CanShowNames => LogViewId.Length > 0 || DataSources.Exists((LogApiSearchDataSource dataSource) => dataSource.CanBeNamed);
        public bool HasOtherParameters => OtherParameters.Count > 0;
        public bool HasHints => Hints.Count > 0;
    }

    public class LogApiSearchParameter
    {
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    public class LogApiSearchDataSource
    {
        public string Kind { get; set; } = string.Empty;
        public List<string> Values { get; set; } = new List<string>();
        public bool CanBeNamed { get; set; }
    }

    public class LogApiSearchHint
    {
        public string Text { get; set; } = string.Empty;
    }
}
