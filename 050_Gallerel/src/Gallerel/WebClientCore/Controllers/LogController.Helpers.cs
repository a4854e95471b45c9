using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Loader;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Markdig;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Api.v4.MessageControl;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.ServiceDefaults.Constants;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Authorization.Model;

namespace Gallerel.WebClientCore.Controllers
{
    [Authorize(Policy = "LogViews")]
    [ViewBagActionFilter(Order = int.MinValue)]
    public partial class LogController : Controller
    {
        internal static string RoutePrefix = "Log";
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings()
        {
            DateParseHandling = DateParseHandling.None,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Local,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        private class PrintInfo
        {
            public Gallerel.Libraries.Model.Api.v4.FlowSearch.FlowSearchJson FlowSearchJson { get; set; }
            public int PageSize { get; set; }
            public long MaxNumberOfItemsToDownload { get; set; }
            public int logViewId { get; set; }
            public long? groupNumber { get; set; }
            public string groupByValuesJson { get; set; }
        }

        private void ApplyArtifactRenamingTo(List<DisplayField> displayFields, LogView logView)
        {
            var availableFields = ((Gallerel.Libraries.Model.Config.Interfaces.MessageView)logView).CustomizedColumns
                .Where(i => i.DisplayFieldId.HasValue)
                .Union(logView.AvailableDisplayFields.Where(i => i.DisplayFieldId.HasValue), new DisplayField_Id_Comparer())
                .ToDictionary(i => i.DisplayFieldId.Value, i => i);

            foreach (var displayField in displayFields)
            {
                if (string.IsNullOrEmpty(displayField.ArtifactRenaming))
                {
                    if (displayField.DisplayFieldId.HasValue)
                    {
                        if (availableFields.ContainsKey(displayField.DisplayFieldId.Value))
                        {
                            displayField.ArtifactRenaming = availableFields[displayField.DisplayFieldId.Value].ArtifactRenaming;
                        }
                    }
                }
            }
        }

        #region Search Format

        private Microsoft.AspNetCore.Html.HtmlString CreateSearchFieldsInit(LogView logView, List<FilterGroup> filterGroups, List<DisplayField> displayFields, string nameOfField = "searchParameters")
        {
            int totalNumberOfFilters = 0;
            if (filterGroups != null && filterGroups.Count > 0)
            {
                string filterGroupsJson = MakeFilterGroupsJson(filterGroups);

                if (totalNumberOfFilters > 0)
                {
                    return new Microsoft.AspNetCore.Html.HtmlString($"ng-init=\"{nameOfField}.filterGroups={filterGroupsJson}\"");
                }
            }

            filterGroups = new List<FilterGroup>()
            {
                new FilterGroup()
                {
                    LogicalOperatorId = 2,
                    Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                LogicalOperatorId = 1
                            }
                        }
                }
            };

            return new Microsoft.AspNetCore.Html.HtmlString($"ng-init=\"{nameOfField}.filterGroups={MakeFilterGroupsJson(filterGroups)}\"");

            string MakeFilterGroupsJson(List<FilterGroup> fgs)
            {
                var fgJsons = fgs
                    .OrderBy(fg => fg.DisplayOrder)
                    .Select(fg =>
                    {
                        if (fg.FilterGroups == null || fg.FilterGroups.Count == 0)
                        {
                            if (fg.Filters == null || fg.Filters.Count == 0)
                            {
                                return null;
                            }
                        }

                        string fgJson = $"{{FilterGroupId:null,DisplayOrder:{fg.DisplayOrder},{StringLogicalOperator(fg.LogicalOperatorId)}";

                        if (fg.FilterGroups != null && fg.FilterGroups.Count > 0)
                        {
                            fgJson += $",FilterGroups:{MakeFilterGroupsJson(fg.FilterGroups)}";
                        }

                        if (fg.Filters != null && fg.Filters.Count > 0)
                        {
                            fgJson += $",Filters:{MakeFiltersJson(fg.Filters)}";
                        }

                        return fgJson + "}";
                    })
                    .Where(s => !string.IsNullOrEmpty(s))
                    .ToList();

                return "[" + string.Join(",", fgJsons) + "]";
            }

            string MakeFiltersJson(List<Filter> fs)
            {
                var filterJsons = fs
                    .OrderBy(f => f.DisplayOrder)
                    .Select(f =>
                    {
                        var json = $"{{FilterId:null,FilterGroupId:null,{StringLogicalOperator(f.LogicalOperatorId)}," +
                            $"Field:{StringField(logView, f, displayFields, out var operatorString, out var postGroupOperatorString, failSilently: f.SearchFieldId == null && f.EventDetailId == null && f.EventCommentId == null)}," +
                            $"MathematicalOperator:{(operatorString)}," +
                            $"PostGroupOperator:{(postGroupOperatorString)}," +
                            $"Value:'{JsonSafe(f.Value ?? "")}',DisplayOrder:{f.DisplayOrder},ShowSelect2:true," + 
                            $"Placeholder:{(f.Placeholder != null ? $"'{JsonSafe(f.Placeholder)}'" : "null")}}}";

                        totalNumberOfFilters++;

                        return json;
                    })
                    .Where(s => !string.IsNullOrEmpty(s))
                    .ToList();

                return "[" + string.Join(",", filterJsons) + "]";
            }
        }

        #endregion

        private static string ConvertMessageWrapperToJson(MessageDestination defaultMessageDestination
            , MessageDestination defaultMessageDestinationAlternative)
        {
            if (defaultMessageDestination == null)
            {
                defaultMessageDestination = new MessageDestination()
                {
                    DestinationType = (MessageDestinationType)(-1)
                };
            }

            var json = new System.Text.StringBuilder();

            json.Append("{'AllowAnyDestination':true");

            if (defaultMessageDestination.DestinationType != (MessageDestinationType)(-1))
            {
                json.Append($",DefaultDestinationType:{(int)defaultMessageDestination.DestinationType}");
            }

            json.Append(",'Destinations':[");

            if (defaultMessageDestination.DestinationType == MessageDestinationType.File)
            {
                json.Append($"{{'DestinationType':{(int)MessageDestinationType.File}, File: {{" +
                 $"'Filename': '{JsonSafe(defaultMessageDestination.File.Filename)}', Path: '{JsonSafe(defaultMessageDestination.File.Path)}', 'Encoding': 'utf-8', Body:'', Overwrite:{(defaultMessageDestination.File.Overwrite ? "true" : "false")}}}}}");

                if (defaultMessageDestinationAlternative != null && defaultMessageDestinationAlternative.DestinationType == MessageDestinationType.File)
                {
                    if (!Strings.Compare(defaultMessageDestination.File.Path, defaultMessageDestinationAlternative.File.Path))
                    {
                        json.Append($",{{'DestinationType':{(int)MessageDestinationType.File}, File: {{" +
                         $"'Filename': '{JsonSafe(defaultMessageDestinationAlternative.File.Filename)}', Path: '{JsonSafe(defaultMessageDestinationAlternative.File.Path)}', 'Encoding': 'utf-8', Body:'', Overwrite:{(defaultMessageDestinationAlternative.File.Overwrite ? "true" : "false")}}}}}");
                    }
                }
            }
            else
            {
                json.Append($"{{'DestinationType':{(int)MessageDestinationType.File}, File: {{" +
                 $"'Filename': '', Path: '', 'Encoding': 'utf-8', Body:'', Overwrite: false}}}}");
            }

            json.Append(",");

            if (defaultMessageDestination.DestinationType == MessageDestinationType.MSMQ)
            {
                json.Append($"{{'DestinationType':{(int)MessageDestinationType.MSMQ}, Msmq: {{" +
                 $"Label: '{JsonSafe(defaultMessageDestination.Msmq.Label)}', Destination: '{JsonSafe(defaultMessageDestination.Msmq.Destination)}', Transactional: {defaultMessageDestination.Msmq.Transactional.ToString().ToLower()}, 'Encoding': 'utf-8', Body:''}}}}");
            }
            else
            {
                json.Append($"{{'DestinationType':{(int)MessageDestinationType.MSMQ}, Msmq: {{" +
                 $"Label: '', Destination: '', Transactional: false, 'Encoding': 'utf-8', Body:''}}}}");

            }

            json.Append(",");

            string contextJson = "";

            if (defaultMessageDestination.DestinationType == MessageDestinationType.ActiveMq)
            {
                if (defaultMessageDestination.ActiveMq.Context != null && defaultMessageDestination.ActiveMq.Context.Count > 0)
                {
                    var contextStrings = defaultMessageDestination.ActiveMq.Context.Select(c => $"{{Key:'{JsonSafe(c.Key?.ToString())}',Value:'{JsonSafe(c.Value?.ToString())}'}}").ToList();

                    contextJson = string.Join(",", contextStrings);
                }

                json.Append($"{{'DestinationType':{(int)MessageDestinationType.ActiveMq}, ActiveMq: {{" +
                 $"ConnectionString: '{JsonSafe(defaultMessageDestination.ActiveMq.ConnectionString)}', Destination: '{JsonSafe(defaultMessageDestination.ActiveMq.Destination)}', DestinationType: {(int)defaultMessageDestination.ActiveMq.DestinationType}, CorrelationId: '{JsonSafe(defaultMessageDestination.ActiveMq.CorrelationId)}', EnabledBasicAuthentication: {defaultMessageDestination.ActiveMq.EnabledBasicAuthentication.ToString().ToLower()}, Username: '{JsonSafe(defaultMessageDestination.ActiveMq.Username ?? "")}', Password: '{JsonSafe(defaultMessageDestination.ActiveMq.Password ?? "")}', 'Encoding': 'utf-8', Body:'', Context:[{contextJson}] }}}}");
            }
            else
            {
                json.Append($"{{'DestinationType':{(int)MessageDestinationType.ActiveMq}, ActiveMq: {{" +
                 $"ConnectionString: '', Destination: '', DestinationType: 0, EnabledBasicAuthentication: false, Username: '', " +
                 $"Password: '', 'Encoding': 'utf-8', Body: '', Context:[]}}}}");

            }

            json.Append(",");

            json.Append($"{{'DestinationType':{(int)MessageDestinationType.Webhook}, Webhook: {{Uri: '");

            if (defaultMessageDestination.DestinationType == MessageDestinationType.Webhook)
            {
                json.Append(JsonSafe(defaultMessageDestination.Webhook.Uri));
            }

            contextJson = "";

            if (defaultMessageDestination.Webhook != null && defaultMessageDestination.Webhook.Context != null && defaultMessageDestination.Webhook.Context.Count > 0)
            {
                var contextStrings = defaultMessageDestination.Webhook.Context.Select(c => $"{{Key:'{JsonSafe(c.Key?.ToString())}',Value:'{JsonSafe(c.Value?.ToString())}'}}").ToList();

                contextJson = string.Join(",", contextStrings);
            }

            json.Append($"', Body:'', Context:[{contextJson}] }}}}");

            json.Append("]}");
            return json.ToString();
        }

        private async Task<List<Stylesheet>> GetStylesheetsForMessageTypeAsync(int? messageTypeId, CancellationToken cancellationToken)
        {
            if (messageTypeId.HasValue)
            {
                var cacheKey = $"StylesheetsForMessageType_{messageTypeId.Value}";
                var cache = new Gallerel.Libraries.AspNetCore.Api.Cache();
                var result = (List<Gallerel.Libraries.Model.Config.Stylesheet>)cache.Get(cacheKey);

                if (result == null)
                {
                    var apiCollection = await _getDataService.GetDataInApiCollection($"api/Stylesheets/ByMessageType?messageTypeId={messageTypeId.Value}&includeNameLinks=true", _jsonSerializerSettings, null, cancellationToken);
                    result = apiCollection.ToObject<List<Gallerel.Libraries.Model.Config.Stylesheet>>();

                    cache.Add(cacheKey, result, CachePriority.Default, 15);
                }

                if (result != null)
                {
                    if (result.Count > 0)
                    {
                        return result.ToList();
                    }
                }
            }

            return null;
        }

        private async Task<List<LogDatabase>> LogDatabasesAsync()
        {
            var cacheKey = "LogDatabases";
            var cache = new Gallerel.Libraries.AspNetCore.Api.Cache();
            var result = (List<Gallerel.Libraries.Model.Config.LogDatabase>)cache.Get(cacheKey);

            if (result == null)
            {
                var apiCollection = await _getDataService.GetDataInApiCollection("api/LogDatabases/Dates");

                result = apiCollection.ToObject<List<Gallerel.Libraries.Model.Config.LogDatabase>>();

                if (result != null)
                {
                    cache.Add(cacheKey, result, CachePriority.Default, 3600);
                }
                else
                {
                    result = new List<LogDatabase>();
                    cache.Add(cacheKey, new List<LogDatabase>(), CachePriority.Default, 60);
                }
            }

            return result;
        }

        private string GetWebApiUri(string apiCall)
        {
            return $"{ProjectConstants.WebApiCore.BaseAddressUri}/{apiCall}";
        }

    }
}
