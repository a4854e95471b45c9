/*
 * Parses an absolute API URL's query string into a view model. The searchJson parameter is parsed,
 * and its filter groups, post-group filters, grouping and data sources are rendered as text.
 * logViewId is kept apart and every other parameter is listed as it is. Field and operator ids are
 * named from the display fields passed in, and data source ids are named from the optional Log
 * View's lists. Hints collect on the model while the parameters are read; with a Log View the data
 * source hint compares the search against that view, and without one Describe adds a general hint
 * after the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Explains a Log View API URL so the user is not left reading raw JSON and GroupIds.
/// </summary>
public static class LogApiSearchDescriber
{
    // The Log View's own data sources, told apart by the filter each one adds to a search.
    private static readonly DataSourceKind[] DataSourceKinds =
    [
        new(
            "Integrations", "IntegrationIds", "LoadIntegrationIds",
            logView => logView.ShowIntegrations,
            logView => logView.Integrations?.Select(item => (item.IntegrationId, NameOf(item.ArtifactRenaming, item.Name))),
            TransportContracts),
        new(
            "Systems", "SystemIds", "LoadSystemIds",
            logView => logView.ShowSystems,
            logView => logView.Systems?.Select(item => (item.SystemId, NameOf(item.ArtifactRenaming, item.Name))),
            TransportContracts),
        new(
            "Services", "ServiceIds", "LoadServiceIds",
            logView => logView.ShowServices,
            logView => logView.Services?.Select(item => (item.ServiceId, NameOf(item.ArtifactRenaming, item.Name))),
            TransportContracts),
        new(
            "Contracts", "ContractIds", "LoadContractIds",
            logView => logView.ShowContracts,
            null),
        new(
            "Message Types", "MessageTypeIds", "LoadMessageTypeIds",
            logView => logView.ShowMessageTypes,
            logView => logView.MessageTypes?.Select(item => (item.MessageTypeId, NameOf(item.ArtifactRenaming, item.Name))),
            "Message Types"),
        new(
            "End Points", "EndPointIds", "LoadEndPointIds",
            logView => logView.ShowEndPoints,
            logView => logView.EndPoints?.Select(item => (item.EndPointId, NameOf(item.ArtifactRenaming, item.Name))),
            "End Points"),
        new(
            "Log Agents", "LogAgentIds", "LoadLogAgentIds",
            logView => logView.ShowLogAgents,
            logView => logView.LogAgents?.Select(item => (item.LogAgentId, NameOf(item.ArtifactRenaming, item.Name))),
            "Log Agents")
    ];

    /// <summary>
    /// {0} receives the labels from JoinLabels, for example 'Integrations and Systems', so the
    /// sentence is written for a plural.
    /// </summary>
    private const string DataSourceHint = "This search asks for none of the Log View's own {0} (the 'DataSource' in the searchJson). The Log View is restricted to some {0} and shows them in its search, so this search returns no events, without an error. Copy the API URI from the Log View again.";

    /// <summary>
    /// Used only when no Log View was passed in, because then the search cannot be compared with
    /// the view's own restrictions.
    /// </summary>
    private const string NoDataSourceHint = "This search asks for none of the Log View's data sources (the 'DataSource' in the searchJson). If it finds no events, click 'Look up names': the card then says whether the Log View restricts its data sources.";

    // The gate shared by the Integrations, Systems and Services data sources.
    private const string TransportContracts = "Transport Contracts";

    private const string LazyLoadingHint = "The 'lazyLoading' parameter only applies to a Web API older than Gallerel 7; later versions ignore it.";

    private const string InvalidSearchJsonHint = "The 'searchJson' parameter is not valid JSON, so the filters cannot be shown.";

    public static LogApiSearchViewModel Describe(
        string uri,
        IReadOnlyCollection<DisplayField> displayFields,
        LogView logView = null)
    {
        // A relative or malformed address gives null rather than an empty model, so callers must
        // check for null.
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var absoluteUri))
        {
            return null;
        }

        var viewModel = new LogApiSearchViewModel
        {
            LogViewName = logView?.Name ?? string.Empty,
            NamesShown = logView != null
        };

        var restrictedToNone = false;
        // ParseQueryString decodes names and values. A repeated key comes back once with its
        // values joined by commas, and a value without a name has a null key, which is why the key
        // is guarded below.
        var parameters = HttpUtility.ParseQueryString(absoluteUri.Query);

        foreach (string key in parameters.AllKeys)
        {
            var value = parameters[key] ?? string.Empty;

            if (string.Equals(key, "searchJson", StringComparison.OrdinalIgnoreCase))
            {
                // Only this branch can set restrictedToNone, and it is true only when no Log View
                // was given.
                restrictedToNone = DescribeSearchJson(value, displayFields, logView, viewModel);
                continue;
            }

            if (string.Equals(key, "logViewId", StringComparison.OrdinalIgnoreCase))
            {
                viewModel.LogViewId = value;
                continue;
            }

            // Every parameter other than searchJson and logViewId is listed, lazyLoading included,
            // so the lazyLoading hint adds to the listing rather than replacing it.
            viewModel.OtherParameters.Add(new LogApiSearchParameter { Name = key ?? string.Empty, Value = value });

            if (string.Equals(key, "lazyLoading", StringComparison.OrdinalIgnoreCase))
            {
                viewModel.Hints.Add(new LogApiSearchHint { Text = LazyLoadingHint });
            }
        }

        // Added after the loop so that it follows any hint the individual parameters produced.
        if (restrictedToNone && viewModel.CanShowNames)
        {
            viewModel.Hints.Add(new LogApiSearchHint { Text = NoDataSourceHint });
        }

        return viewModel;
    }

    /// <summary>
    /// Reports whether the search restricts the Log View to none of its data sources.
    /// On a full Log View the hint is left to <see cref="DescribeDataSourceHint"/>, which has the Log View to compare against.
    /// </summary>
    private static bool DescribeSearchJson(
        string searchJson,
        IReadOnlyCollection<DisplayField> displayFields,
        LogView logView,
        LogApiSearchViewModel viewModel)
    {
        JObject root;

        try
        {
            root = JObject.Parse(searchJson);
        }
        catch (JsonException)
        {
            // The raw text is kept so it can still be shown. The model gets no filters, and the
            // method returns false, so no data source hint follows a parse failure.
            viewModel.SearchJson = searchJson;
            viewModel.Hints.Add(new LogApiSearchHint { Text = InvalidSearchJsonHint });
            return false;
        }

        // Re-indented so the model shows the parsed JSON in a readable layout instead of the
        // single line taken from the URL.
        viewModel.SearchJson = root.ToString(Formatting.Indented);

        // Built once per search, so all filters and post-group filters share one operator lookup.
        var names = new FieldNames(displayFields);

        viewModel.Filters = DescribeFilterGroups(root["FilterGroups"], names);
        viewModel.PostGroupFilters = DescribePostGroupFilterGroups(root["PostGroupFilterGroups"], names);

        viewModel.GroupBy = string.Join(" | ", Items(root["GroupBy"], type: JTokenType.Integer)
            .Select(groupBy => names.FieldName(new JObject(new JProperty("Id", groupBy)))));

        // Data sources are listed with or without a Log View; only how their ids are named and the
        // hint below depend on it.
        viewModel.DataSources = DescribeDataSources(root["DataSource"], logView);

        if (logView != null)
        {
            var hint = DescribeDataSourceHint(root["DataSource"], logView);

            if (hint != null)
            {
                viewModel.Hints.Add(new LogApiSearchHint { Text = hint });
            }
        }

        // A search without a DataSource object gives false, so the general hint covers only
        // searches that include the object but ask for nothing in it.
        return logView == null && AsksForNoDataSource(root["DataSource"]);
    }

    /// <summary>
    /// Renders the group tree as parenthesised text by recursion: each group's filters become one
    /// bracketed clause, and its child groups become a further bracketed clause. No operator is
    /// written before the first clause. For example, group A with filters f1 and f2 (f2's Operator
    /// is OR) and a child group B (Operator AND) holding f3 gives '(f1 OR f2) AND ((f3))'.
    /// </summary>
    private static string DescribeFilterGroups(JToken filterGroups, FieldNames names)
    {
        var result = new StringBuilder();

        foreach (var group in Items(filterGroups))
        {
            var filters = Items(group["Filters"]).ToList();
            var nested = group["FilterGroups"];
            // Children are rendered first so that a group with no filters anywhere below it can be
            // detected and dropped.
            var nestedResult = DescribeFilterGroups(nested, names);

            if (filters.Count == 0 && nestedResult.Length == 0)
            {
                continue;
            }

            if (filters.Count > 0)
            {
                AppendGroup(result, group, filters, names);
            }

            if (nestedResult.Length > 0)
            {
                // First() cannot fail here, because a non-empty nested result needs at least one
                // object in that array. After the group's own filters the join uses the first
                // child's operator; otherwise it uses the group's own operator.
                var logicalOperator = filters.Count > 0
                    ? Items(nested).First()["Operator"]
                    : group["Operator"];

                AppendJoin(result, logicalOperator);
                result.Append('(').Append(nestedResult).Append(')');
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Flattens the post-group tree breadth first, with each level sorted by Order, into runs of
    /// filters joined by OR and runs joined by AND. A filter whose Operator is AND starts a new run
    /// before it is added, and a group whose Operator is AND closes the run after its filters. For
    /// example, f1, f2 and f3 with operators OR, OR and AND give '(f1 OR f2) AND (f3)'.
    /// </summary>
    private static string DescribePostGroupFilterGroups(JToken filterGroups, FieldNames names)
    {
        var series = new List<List<string>>();
        var current = new List<string>();

        // Closing an empty run does nothing, so consecutive AND operators never produce empty
        // brackets.
        void EndSeries()
        {
            if (current.Count > 0)
            {
                series.Add(current);
                current = [];
            }
        }

        var pending = new Queue<JToken>(Ordered(filterGroups));

        while (pending.TryDequeue(out var group))
        {
            // Children are queued before the Filters check so that a group without a filter array
            // still has its nested groups read.
            foreach (var nested in Ordered(group["FilterGroups"]))
            {
                pending.Enqueue(nested);
            }

            if (group["Filters"] is not JArray)
            {
                continue;
            }

            foreach (var filter in Ordered(group["Filters"]))
            {
                if (LogicalOperator(filter["Operator"]) == "AND")
                {
                    EndSeries();
                }

                current.Add(DescribeFilter(filter, names, postGroup: true));
            }

            if (LogicalOperator(group["Operator"]) == "AND")
            {
                EndSeries();
            }
        }

        // Flushes the last run, which no AND has closed. With no filters at all the result is an
        // empty string.
        EndSeries();

        return string.Join(" AND ", series.Select(filters => "(" + string.Join(" OR ", filters) + ")"));
    }

    /// <summary>
    /// The group's Operator joins it to earlier text. Between filters the operator comes from the
    /// later filter, so the first filter's Operator is never shown.
    /// </summary>
    private static void AppendGroup(StringBuilder result, JToken group, List<JToken> filters, FieldNames names)
    {
        AppendJoin(result, group["Operator"]);
        result.Append('(');

        for (var index = 0; index < filters.Count; index++)
        {
            if (index > 0)
            {
                result.Append(' ').Append(LogicalOperator(filters[index]["Operator"])).Append(' ');
            }

            result.Append(DescribeFilter(filters[index], names));
        }

        result.Append(')');
    }

    private static void AppendJoin(StringBuilder result, JToken logicalOperator)
    {
        if (result.Length > 0)
        {
            result.Append(' ').Append(LogicalOperator(logicalOperator)).Append(' ');
        }
    }

    private static string DescribeFilter(JToken filter, FieldNames names, bool postGroup = false)
    {
        var result = new StringBuilder();

        // A missing post-group operator id, or an id of 0, adds no prefix; outside post-group
        // filters the id is not read.
        if (postGroup && IntOf(filter["PostGroupOperatorId"]) is { } postGroupOperator && postGroupOperator != 0)
        {
            result.Append(names.OperatorName(postGroupOperator)).Append(' ');
        }

        var mathematicalOperator = IntOf(filter["MathematicalOperatorId"]) is { } operatorId
            ? names.OperatorName(operatorId)
            : "?";

        result.Append(names.FieldName(filter)).Append(' ').Append(mathematicalOperator);

        // Operators whose display name contains 'Empty' (ordinal, so case-sensitive) take no
        // value, so none is written. The fallbacks '?' and 'operator #n' never match.
        if (!mathematicalOperator.Contains("Empty", StringComparison.Ordinal))
        {
            // A string value is shown raw and anything else as compact JSON, for example 5 or
            // [1,2]. A missing or empty value shows as ''.
            var value = filter["Value"]?.Type == JTokenType.String ? (string)filter["Value"] : filter["Value"]?.ToString(Formatting.None);

            result.Append(' ').Append(string.IsNullOrEmpty(value) ? "''" : value);
        }

        return result.ToString();
    }

    /// <summary>
    /// The ids a search filters each data source on, named when the Log View offers a list to name them from.
    /// </summary>
    private static List<LogApiSearchDataSource> DescribeDataSources(JToken dataSource, LogView logView)
    {
        // A missing or non-object DataSource yields no rows.
        if (dataSource is not JObject root)
        {
            return [];
        }

        var result = new List<LogApiSearchDataSource>();

        foreach (var kind in DataSourceKinds)
        {
            // Kinds the search does not mention are left out, and rows follow the table's order
            // rather than the order in the JSON.
            if (root[kind.LoadFlag] is null && root[kind.Ids] is null)
            {
                continue;
            }

            // Non-integer ids are dropped here, so an array holding only such entries reads as
            // 'None'.
            var ids = Items(root[kind.Ids], type: JTokenType.Integer).Select(id => (int)id).ToList();
            var value = new LogApiSearchDataSource { Kind = kind.Label };

            // A true load flag wins over any ids listed beside it.
            if (root[kind.LoadFlag]?.Type == JTokenType.Boolean && (bool)root[kind.LoadFlag])
            {
                value.Values = ["All in the Log View"];
            }
            else if (ids.Count == 0)
            {
                value.Values = ["None"];
            }
            else
            {
                // CanBeNamed depends only on the kind, so it is true for a nameable kind even
                // without a Log View; Contracts never can be named.
                value.CanBeNamed = kind.NamesIn != null;
                // Just the ids, when the Log View is not loaded or offers no list to name them from.
                value.Values = logView != null && kind.NamesIn != null
                    ? NameIds(ids, kind.NamesIn(logView)).ToList()
                    : [string.Join(", ", ids.Select(id => "#" + id.ToString(CultureInfo.InvariantCulture)))];
            }

            result.Add(value);
        }

        return result;
    }

    /// <summary>
    /// Names ids in the search's order from the Log View's list, ignoring entries without an id or
    /// a name. If an id appears more than once in the list, its first name is used. A name shared
    /// by several entries gets its id appended: two systems called Orders with ids 3 and 7 give
    /// 'Orders (#3)' and 'Orders (#7)'.
    /// </summary>
    private static IEnumerable<string> NameIds(
        List<int> ids,
        IEnumerable<(int? Id, string Name)> listed)
    {
        var named = (listed ?? [])
            .Where(item => item.Id.HasValue && !string.IsNullOrEmpty(item.Name))
            .ToList();

        var names = named
            .GroupBy(item => item.Id!.Value)
            .ToDictionary(group => group.Key, group => group.First().Name);

        var repeated = named
            .GroupBy(item => item.Name, StringComparer.Ordinal)
            .Where(group => group.Count() > 1)
            .Select(group => group.Key)
            .ToHashSet(StringComparer.Ordinal);

        foreach (var id in ids)
        {
            var key = id.ToString(CultureInfo.InvariantCulture);

            if (!names.TryGetValue(id, out var name))
            {
                yield return "#" + key + " (not in the Log View's list)";
                continue;
            }

            yield return repeated.Contains(name)
                ? name + " (#" + key + ")"
                : name;
        }
    }

    /// <summary>
    /// Gives a hint when the search asks for none of a data source that the Log View
    /// shows and is restricted to, while nothing sharing its gate may search some.
    /// </summary>
    private static string DescribeDataSourceHint(JToken dataSource, LogView logView)
    {
        if (dataSource is not JObject source)
        {
            return null;
        }

        // A gate fails when one of its data sources is searched for none and none of them may search some.
        var failedGates = DataSourceKinds
            .Where(kind => kind.Gate != null)
            .GroupBy(kind => kind.Gate)
            .Where(gate => gate.Any(kind => IsSearchedForNone(kind, source, logView))
                && !gate.Any(kind => MaySearchSome(kind, source, logView)))
            .Select(gate => gate.Key)
            .ToHashSet(StringComparer.Ordinal);

        // Labels keep the table's order and include only the kinds searched for none. Take a view
        // that shows and is restricted to Integrations and Systems: a search asking for neither
        // gives 'Integrations and Systems'. Asking for one Integration id lets Integrations search
        // some, so the gate passes and no hint is given.
        var labels = DataSourceKinds
            .Where(kind => failedGates.Contains(kind.Gate) && IsSearchedForNone(kind, source, logView))
            .Select(kind => kind.Label)
            .ToList();

        return labels.Count == 0
            ? null
            : string.Format(CultureInfo.InvariantCulture, DataSourceHint, JoinLabels(labels));
    }

    /// <summary>
    /// True only for a DataSource object in which no kind has a true load flag or a non-empty id
    /// array.
    /// </summary>
    private static bool AsksForNoDataSource(JToken dataSource) =>
        dataSource is JObject source
        && !DataSourceKinds.Any(kind => IsAskedFor(kind, source));

    /// <summary>
    /// A data source the Log View shows while the search asks for none of it.
    /// </summary>
    private static bool IsSearchedForNone(DataSourceKind kind, JObject source, LogView logView)
    {
        // A kind with no list, such as Contracts, is never restricted, so it never counts here.
        return kind.Shown(logView) && IsRestricted(kind, logView) && !IsAskedFor(kind, source);
    }

    /// <summary>
    /// A data source the Log View is restricted to, which the Log View does not show or the search asks for.
    /// </summary>
    private static bool MaySearchSome(DataSourceKind kind, JObject source, LogView logView)
    {
        // A restricted kind that the view does not show counts as able to search some, which keeps
        // its gate from failing.
        return IsRestricted(kind, logView) && (!kind.Shown(logView) || IsAskedFor(kind, source));
    }

    private static bool IsRestricted(DataSourceKind kind, LogView logView)
    {
        // Any list entry counts, even one without an id or a name, and a kind without a list is
        // never restricted.
        return kind.NamesIn?.Invoke(logView)?.Any() == true;
    }

    private static bool IsAskedFor(DataSourceKind kind, JObject source)
    {
        // && binds tighter than ||, so this is a true boolean load flag, or an id array with at
        // least one item of any type.
        return source[kind.LoadFlag] is { Type: JTokenType.Boolean } && (bool)source[kind.LoadFlag]
            || source[kind.Ids] is JArray { Count: > 0 };
    }

    private static string JoinLabels(List<string> labels)
    {
        // One label stays as it is, two are joined by 'and', and three give 'A, B and C'.
        return labels.Count > 2
            ? string.Join(", ", labels.Take(labels.Count - 1)) + " and " + labels[^1]
            : string.Join(" and ", labels);
    }

    /// <summary>
    /// A Log View's own data source.
    /// </summary>
    private sealed record DataSourceKind(
        string Label,
        string Ids,
        string LoadFlag,
        Func<LogView, bool> Shown,
        Func<LogView, IEnumerable<(int? Id, string Name)>> NamesIn,
        string Gate = null);

    /// <summary>
    /// Resolves field and operator ids against the display fields given for one search; the
    /// operator names are collected once, at construction.
    /// </summary>
    private sealed class FieldNames(IReadOnlyCollection<DisplayField> displayFields)
    {
        /// <summary>
        /// Operators from every display field share one map. For duplicate ids the first non-empty
        /// display name wins, and unnamed operators are left to the fallback.
        /// </summary>
        private readonly Dictionary<int, string> _operators = displayFields
            .SelectMany(OperatorsOf)
            .Where(op => !string.IsNullOrEmpty(op.DisplayName))
            .GroupBy(op => op.MathematicalOperatorId)
            .ToDictionary(group => group.Key, group => group.First().DisplayName);

        public string OperatorName(int id)
        {
            return _operators.TryGetValue(id, out var name) ? name : $"operator #{id}";
        }

        public string FieldName(JToken clause)
        {
            // A missing or unparsable Id reads as 0. An unparsable Type leaves filterType null, so
            // only the generic fallback applies.
            var id = IntOf(clause["Id"]) ?? 0;
            // Any integer is cast, including values FilterType does not define; those reach the
            // '_' arms below.
            var filterType = IntOf(clause["Type"]).HasValue ? (FilterType)IntOf(clause["Type"])!.Value : (FilterType?)null;

            if (filterType.HasValue)
            {
                var field = DisplayFieldLookup.Find(displayFields, filterType.Value, id);

                if (field is not null)
                {
                    // A renaming on the display field takes precedence over every other name.
                    if (!string.IsNullOrEmpty(field.ArtifactRenaming))
                    {
                        return field.ArtifactRenaming;
                    }

                    var name = filterType.Value switch
                    {
                        FilterType.EventDetail => NameOf(field.EventDetail?.DisplayName, field.EventDetail?.Name),
                        FilterType.SearchField => field.SearchField?.Name,
                        FilterType.EventComment => NameOf(field.EventComment?.DisplayName, field.EventComment?.Name),
                        _ => null
                    };

                    if (!string.IsNullOrEmpty(name))
                    {
                        return name;
                    }
                }
            }

            // Without a usable name the label still carries the kind and id, for example 'Search
            // field #12'. An unknown type shows its raw number, and a missing one shows '?'.
            return filterType switch
            {
                FilterType.EventDetail => $"Event detail #{id}",
                FilterType.SearchField => $"Search field #{id}",
                FilterType.EventComment => $"Event comment #{id}",
                _ => $"Field #{id} (type {IntOf(clause["Type"])?.ToString(CultureInfo.InvariantCulture) ?? "?"})"
            };
        }

        private static IEnumerable<MathematicalOperator> OperatorsOf(DisplayField field)
        {
            var items = (field.EventDetail?.MathematicalOperators ?? [])
                .Concat(field.SearchField?.MathematicalOperators ?? [])
                .Concat(field.EventComment?.MathematicalOperators ?? []);

            return [.. items];
        }
    }

    private static string LogicalOperator(JToken token)
    {
        // Integer 1 means AND and any other integer means OR. A string is matched to 'AND'
        // ignoring case, and a missing operator reads as OR.
        return token?.Type is JTokenType.Integer
            ? (int)token == 1 ? "AND" : "OR"
            : string.Equals((string)token, "AND", StringComparison.OrdinalIgnoreCase)
                ? "AND"
                : "OR";
    }

    private static IEnumerable<JToken> Items(JToken array, JTokenType type = JTokenType.Object)
    {
        // Items of other types, and anything that is not an array, are dropped silently.
        return array is not JArray items ? [] : items.Where(item => item.Type == type);
    }

    private static string NameOf(string preferred, string name)
    {
        return string.IsNullOrEmpty(preferred) ? name : preferred;
    }

    private static IEnumerable<JToken> Ordered(JToken array)
    {
        // A missing Order sorts as 0, and OrderBy is stable, so ties keep their array order.
        return Items(array).OrderBy(item => IntOf(item["Order"]) ?? 0);
    }

    private static int? IntOf(JToken token)
    {
        // Accepts integers and numeric strings, for example 12 or "12". Floats, other token types
        // and values outside the int range give null.
        return token?.Type is JTokenType.Integer or JTokenType.String
               && int.TryParse(token.ToString(), out var value)
            ? value
            : null;
    }
}
