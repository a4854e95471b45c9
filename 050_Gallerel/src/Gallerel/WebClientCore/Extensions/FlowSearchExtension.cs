using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.FlowSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace Gallerel.WebClientCore.Extensions
{
    public static class FlowSearchExtension
    {
        /// <summary>
        /// Returns the artifact Re-naming if available OR falls back on the objects original name.
        /// </summary>
        /// <param name="displayField">The ui search field from config db.</param>
        /// <returns></returns>
        public static HtmlString ArtifactRenamingOrName(this DisplayField displayField)
        {
            string displayName = "";
            if (!string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
            {
                displayName = HttpUtility.HtmlEncode(displayField.ArtifactRenaming);
                return new HtmlString(displayName);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
            {
                displayName = HttpUtility.HtmlEncode(displayField.EventDetail.DisplayName);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.Repository)
            {
                displayName = HttpUtility.HtmlEncode(displayField.Repository.DisplayName);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.SearchField)
            {
                displayName = HttpUtility.HtmlEncode(displayField.SearchField.Name);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.EventComment)
            {
                displayName = HttpUtility.HtmlEncode(displayField.EventComment.DisplayName);
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.ResourceDetail)
            {
                displayName = HttpUtility.HtmlEncode(displayField.ResourceDetail.DisplayName);
            }

            return new HtmlString(displayName);
        }

        public static HtmlString GroupSummary_AverageSize(this List<FlowSearchResultGroupByEvent> flowSearchEvents)
        {
            int uniqueValuesCount = 0;
            long total = 0;
            long min = long.MaxValue;
            long max = long.MinValue;

            foreach (var logEvent in flowSearchEvents)
            {
                if (logEvent.Size.HasValue)
                {
                    uniqueValuesCount++;
                    total += logEvent.Size.Value;

                    if (logEvent.Size.Value < min)
                        min = logEvent.Size.Value;

                    if (logEvent.Size.Value > max)
                        max = logEvent.Size.Value;
                }
            }

            string html = "";

            if (uniqueValuesCount > 0)
            {
                html = $"<span class=\"informational-alt-title\" data-toggle=\"popover\" data-html=\"true\" title=\"Size\" data-content=\"Value exists for {uniqueValuesCount} of {flowSearchEvents.Count()}<br />Min: {min.SizeToTGMK(true).Replace("\"", "&quot;")}<br />Max: {max.SizeToTGMK(true).Replace("\"", "&quot;")}<br />Average: {(total / uniqueValuesCount).SizeToTGMK(true).Replace("\"", "&quot;")}<br />Total: {total.SizeToTGMK(true).Replace("\"", "&quot;")}\" data-trigger=\"hover\">{(total / uniqueValuesCount).SizeToTGMK(false)}</span>";
            }
            else
            {
                html = "<span class=\"text-black-20\">N/A</span>";
            }

            return new HtmlString(html);
        }

        public static HtmlString GroupSummary_AverageProcessingTime(this List<FlowSearchResultGroupByEvent> flowSearchEvents)
        {
            int uniqueValuesCount = 0;
            long total = 0;
            int min = int.MaxValue;
            int max = int.MinValue;

            foreach (var logEvent in flowSearchEvents)
            {
                if (logEvent.ProcessingTime.HasValue)
                {
                    uniqueValuesCount++;
                    total += logEvent.ProcessingTime.Value;

                    if (logEvent.ProcessingTime.Value < min)
                        min = logEvent.ProcessingTime.Value;

                    if (logEvent.ProcessingTime.Value > max)
                        max = logEvent.ProcessingTime.Value;
                }
            }

            string html = "";

            if (uniqueValuesCount > 0)
            {
                html = $"<span class=\"informational-alt-title\" data-toggle=\"popover\" data-html=\"true\" title=\"Processing Time\" data-content=\"Value exists for {uniqueValuesCount} of {flowSearchEvents.Count()}<br />Min: {min.MsToSec(true).Replace("\"", "&quot;")}<br />Max: {max.MsToSec(true).Replace("\"", "&quot;")}<br />Average: {((int)(total / uniqueValuesCount)).MsToSec(true).Replace("\"", "&quot;")}<br />Total: {((int)total).MsToSec(true).Replace("\"", "&quot;")}\" data-trigger=\"hover\">{((int)(total / uniqueValuesCount)).MsToSec(false)}</span>";
            }
            else
            {
                html = "<span class=\"text-black-20\">N/A</span>";
            }

            return new HtmlString(html);
        }

        public static HtmlString GroupSummary_Text(this IEnumerable<string> uniqueStrings)
        {
            string html = "<ul>";
            foreach (var item in uniqueStrings)
            {
                html += ($"<li>{HttpUtility.HtmlEncode(item)}</li>");
            }
            html += $"</ul>";

            return new HtmlString(html);
        }

        public static HtmlString GroupSummary_RepositoryItems(this IEnumerable<IRepositoryItem> uniqueRepositoryItems)
        {
            string html = "<ul>";
            foreach (var item in uniqueRepositoryItems)
            {
                html += ($"<li>{HttpUtility.HtmlEncode(item.ArtifactRenamingOrName())}</li>");
            }
            html += $"</ul>";

            return new HtmlString(html);
        }

        public static HtmlString GroupSummary_SearchFieldValues(this List<SearchFieldValue> uniqueSearchFieldValues)
        {
            string html = "<ul>";
            foreach (var item in uniqueSearchFieldValues)
            {
                html += ($"<li>{PopoverText(item.Value)}</li>");
            }
            html += $"</ul>";

            return new HtmlString(html);
        }

        public static HtmlString GroupSummary_UniqueValues(this IEnumerable<(string, int)> uniqueValues, int totalNumberOfUniqueValues)
        {
            string html = string.Join("", uniqueValues.Select(u => $"<li>{PopoverText(Shorten(u.Item1, 256))} <sup title='The number of times this value was found'><div class='badge badge-secondary'>{u.Item2}</div></sup></li>"));

            return new HtmlString($"<ul class='mb-0'>{html}</ul><small>Total number of different values: {totalNumberOfUniqueValues}</small>");
        }

        private static string PopoverText(string text)
        {
            return HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(text));
        }

        private static string Shorten(string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text ?? string.Empty;
            }

            var cutIndex = maxLength - 3;
            if (char.IsHighSurrogate(text[cutIndex - 1]))
            {
                cutIndex--;
            }

            return text.Substring(0, cutIndex) + "...";
        }

        public static List<SearchFieldValue> GroupSummary_UniqueSearchFieldValues(this List<FlowSearchResultGroupByEvent> flowSearchEvents, int searchFieldId, out bool isSubset)
        {
            isSubset = false;
            List<SearchFieldValue> uniqueSearchFieldValues = new List<SearchFieldValue>();

            foreach (var logEvent in flowSearchEvents)
            {
                var valuesCount = logEvent.SearchFieldValuesCount.SingleOrDefault(c => c.SearchFieldId == searchFieldId);

                if (valuesCount != null && valuesCount.TotalNumberOfValues > 0)
                {
                    var sfvParts = logEvent.SearchFieldValues.Where(sfv => sfv.SearchFieldId == searchFieldId);

                    if (valuesCount.TotalNumberOfValues != sfvParts.Count())
                        isSubset = true;

                    uniqueSearchFieldValues.AddRange(sfvParts);
                }
            }

            return uniqueSearchFieldValues.Distinct(new SearchFieldValueComparer()).ToList();
        }

        public static HtmlString GroupSummary_PrintSearchFieldValues(this List<SearchFieldValue> uniqueSearchFieldValues, int totalNumberOfValues, int maxStringLength, string valueDivider, bool isSubset)
        {
            if (totalNumberOfValues == 1)
            {
                return new HtmlString(NonBindable(HttpUtility.HtmlEncode(uniqueSearchFieldValues.First().Value)));
            }
            else if (totalNumberOfValues > 1)
            {
                var sfvValues = uniqueSearchFieldValues.Select(sfv => sfv.Value).OrderByDescending(value => value).ToArray();

                string searchFieldValuePart = HttpUtility.HtmlEncode(sfvValues[0]);

                for (int x = 1; x < sfvValues.Count(); x++)
                {
                    if ((searchFieldValuePart.Length + valueDivider.Length + sfvValues[x].Length <= maxStringLength || maxStringLength == -1))
                    {
                        searchFieldValuePart += HttpUtility.HtmlEncode(valueDivider) + HttpUtility.HtmlEncode(sfvValues[x]);
                    }
                    else
                    {
                        if (isSubset)
                            searchFieldValuePart += $"{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{totalNumberOfValues} <i class=\"fa fa-exclamation-triangle text-warning\"></i></sup>";
                        else
                            searchFieldValuePart += $"{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{totalNumberOfValues}</sup>";

                        break;

                    }
                }

                return new HtmlString(NonBindable(searchFieldValuePart));
            }
            else
            {
                return new HtmlString($"<span class=\"text-black-20\">N/A</span>");
            }
        }

        /// <summary>
        /// Determines the last page based on the given information.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <returns></returns>
        public static int GetLastPage(this FlowSearchResultViewModel viewModel)
        {
            var lastPage = (int)Math.Ceiling(((float)viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable / viewModel.NumberOfSearchResults.NumberOfItems));
            return Math.Max(1, lastPage);
        }

        /// <summary>
        /// Checks whether there are search results or if we did a request to a non-existing page.
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        public static bool PageNumberTooLarge(this FlowSearchResultViewModel viewModel)
        {
            int currentPage = viewModel.NumberOfSearchResults.Page;
            int lastPage = viewModel.GetLastPage();

            return currentPage > lastPage;
        }

        /// <summary>
        /// Print search results count made for _searchResultsCount_PartialView.cshtml 
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        public static HtmlString SearchResultsCount(this FlowSearchResultViewModel viewModel)
        {
            string eventText = viewModel.IsSearchResultGroupBy ? "group" : "event";
            eventText += viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable == 1 ? "" : "s";

            var returnString = "";

            if (viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable > 0)
            {
                var groupByMessage = string.Empty;
                if (viewModel.IsSearchResultGroupBy)
                {
                    groupByMessage = $", <span class=\"informational-alt-title\" title=\"Events are not necessary unique, if group by is selected for a field that have more than one occurrences in an event the same event will appear in each group.\">showing {viewModel.EventsCount} events of total {viewModel.TotalEventsCount}</span>";
                }

                returnString = $"<p class=\"description\">{viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable} {eventText} found. Showing {viewModel.Count} of {viewModel.NumberOfSearchResults.TotalNumberOfItemsAvailable} {eventText}, on page {viewModel.NumberOfSearchResults.Page} of {viewModel.GetLastPage()}{groupByMessage}</p>";
            }
            else
            {
                returnString = $"<p class=\"description\">0 {eventText} found</p>";
            }

            return new HtmlString(returnString);
        }

        /// <summary>
        /// Print search field values in format for Artifact Explorer.
        /// </summary>
        /// <param name="result">The current result containing the search field values.</param>
        /// <param name="searchField">The search field from the viewModel with data of configured search fields.</param>
        /// <param name="maxStringLength">The maximum length of returned characters from result.</param>
        /// <param name="valueDivider">The value(s) divider to use if more than one search field value is found.</param>
        /// <param name="includeSpan">Checks whether the result should be encapulated in a span or not</param>
        /// <param name="groupByValues">The values to be grouped by</param>
        /// <returns></returns>
        public static HtmlString PrintSearchFieldValues(this FlowSearchResultEvent result, SearchField searchField, int maxStringLength = 10, string valueDivider = " | ", bool includeSpan = true, List<FlowSearchGroupByWithValue> groupByValues = null)
        {
            // Check if there are any search field values.
            if (result.SearchFieldValues != null && result.SearchFieldValuesCount != null)
            {
                // Check if the values exist, i.e. there are any values from the search or select statement.
                var numberOfDisplayValues = result.SearchFieldValuesCount.SingleOrDefault(sfv => sfv.SearchFieldId == searchField.SearchFieldId);

                if (numberOfDisplayValues != null)
                {
                    int totalNumberOfValues = numberOfDisplayValues.TotalNumberOfValues;
                    List<SearchFieldValue> activeSearchFieldValues = result.SearchFieldValues.Where(sfv => sfv.SearchFieldId == searchField.SearchFieldId).ToList();

                    return PrintSearchFieldValues(searchField, activeSearchFieldValues, totalNumberOfValues, maxStringLength, valueDivider, includeSpan);
                }
            }

            return includeSpan ? new HtmlString($"<span class=\"text-black-20\">N/A</span>") : new HtmlString($"N/A");  //In case not found any result.       
        }

        public static HtmlString PrintSearchFieldValueNgRepeat(this FlowEventDetailsSearchField result, string variableName)
        {
            var links = new List<SearchFieldLink>();
            if (result.SearchFieldLinks != null)
            {
                foreach (var resultSearchFieldLink in result.SearchFieldLinks)
                {
                    links.Add(new SearchFieldLink { SearchFieldLinkId = resultSearchFieldLink.SearchFieldLinkId, SearchFieldId = resultSearchFieldLink.SearchFieldId, Name = resultSearchFieldLink.Name, Description = resultSearchFieldLink.Description, WebSite = resultSearchFieldLink.WebSite });
                }
            }

            if (links.Count > 0)
            {
                var ngLink = CreateLinkForNgRepeat(links, variableName);
                return new HtmlString($"<span{ngLink}>{variableName}</span>");
            }

            return new HtmlString("{{" + variableName + "}}");
        }

        public static HtmlString PrintEventComments(this FlowSearchResultEvent result, EventComment eventComment, int maxStringLength = 10, string valueDivider = " | ", bool includeSpan = true, List<FlowSearchGroupByWithValue> groupByValues = null)
        {
            // Check if there are any comments.
            if (result.Comments != null && result.Comments.Count > 0)
            {
                return PrintEventComments(result.Comments, eventComment, maxStringLength, valueDivider, includeSpan);
            }

            return includeSpan ? new HtmlString($"<span class=\"text-black-20\">N/A</span>") : new HtmlString($"N/A");  //In case not found any result.       
        }

        private static HtmlString PrintEventComments(List<Comment> comments, EventComment eventComment, int maxStringLength, string valueDivider, bool includeSpan)
        {
            if (comments.Count == 1 || (comments.Count > 0 && eventComment.Name == "TextLatest"))
            {
                return new HtmlString(HttpUtility.HtmlEncode(GetEventCommentValue(comments.First(), eventComment)));
            }
            else if (comments.Count > 1)
            {
                string commentPart = HttpUtility.HtmlEncode(GetEventCommentValue(comments.First(), eventComment));

                for (int x = 1; x < comments.Count; x++)
                {
                    string commentValue = GetEventCommentValue(comments[x], eventComment);

                    if ((commentPart.Length + valueDivider.Length + commentValue.Length <= maxStringLength || maxStringLength == -1))
                    {
                        commentPart += HttpUtility.HtmlEncode(valueDivider) + HttpUtility.HtmlEncode(commentValue);
                    }
                    else
                    {
                        if (includeSpan)
                            commentPart = $"<span title=\"The Event contains {comments.Count} comments, view details to see them all\">{commentPart}{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{comments.Count}</sup></span>";
                        else
                            commentPart = $"The Event contains {comments.Count} comments, view details to see them all {commentPart}{HttpUtility.HtmlEncode(valueDivider)}";

                        break;
                    }
                }

                return new HtmlString(commentPart ?? "");
            }

            return includeSpan ? new HtmlString($"<span class=\"text-black-20\">N/A</span>") : new HtmlString($"N/A");
        }

        private static string GetEventCommentValue(Comment comment, EventComment eventComment)
        {
            if (eventComment.Name == "Created")
            {
                return $"{comment.Created}";
            }

            if (eventComment.Name == "CreatedBy")
            {
                return comment.CreatedBy ?? "";
            }

            if (eventComment.Name == "Text")
            {
                return comment.Text ?? "";
            }

            if (eventComment.Name == "TextLatest")
            {
                return comment.Text ?? "";
            }

            return "N/A";
        }


        private static string CreateLinkForNgRepeat(List<SearchFieldLink> searchFieldLinks, string variableName)
        {
            string link = "";

            if (searchFieldLinks != null && searchFieldLinks.Count > 0)
            {
                var linksHtml = searchFieldLinks.Select(s => new CreateLink_Json(s).ToJson()).Aggregate((current, next) => current + "," + next);

                link = $" valrito-search-field-link='{{\"links\":[{linksHtml}],\"value\":null}}' valrito-search-field-link-value=\"{variableName}\"";
            }

            return link;
        }

        public static string JsonSafe(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "";
            }

            return text.Replace("\\", "\\\\")  // Escape backslashes
             .Replace("\r\n", " ")            // Replace CRLF with space
             .Replace("\r", " ")              // Replace CR with space
             .Replace("\n", " ")              // Replace LF with space
             .Replace("'", "\\'")             // Escape single quotes
             .Replace("\"", "&quot;")         // Encode double quotes as HTML entity
             .Replace("<", "&lt;")           // Encode less than as HTML entity
             .Replace(">", "&gt;");          // Encode greater than as HTML entity
        }

        private class CreateLink_Json
        {
            public CreateLink_Json(SearchFieldLink sfl)
            {
                name = sfl.Name;
                description = sfl.Description;
                link = sfl.WebSite;
            }

            public string name { get; set; }

            public string description { get; set; }

            public string link { get; set; }

            public string ToJson()
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeHtml });
            }
        }

        public static HtmlString PrintSearchFieldValueNgRepeat_FindRelated(this FlowEventDetailsSearchField result, string variableName)
        {
            return new HtmlString($"{{multi:true,checked:false,value:{variableName},searchFieldId:{result.SearchFieldId}}}");
        }

        public static HtmlString PrintFirstSearchFieldValue_FindRelated(this FlowEventDetailsSearchField result)
        {
            return new HtmlString($"{{multi:false,checked:false,value:'{Base64Encode(result.SearchFieldValues.First().Value) ?? "null"}',searchFieldId:{result.SearchFieldId}}}");
        }

        public static HtmlString PrintFirstSearchFieldValue(this FlowEventDetailsSearchField result)
        {
            if (result.SearchFieldValues.Count() == 0)
            {
                return new HtmlString("");
            }
            else
            {
                var links = new List<SearchFieldLink>();
                if (result.SearchFieldLinks != null)
                {
                    foreach (var resultSearchFieldLink in result.SearchFieldLinks)
                    {
                        links.Add(new SearchFieldLink { SearchFieldLinkId = resultSearchFieldLink.SearchFieldLinkId, SearchFieldId = resultSearchFieldLink.SearchFieldId, Name = resultSearchFieldLink.Name, Description = resultSearchFieldLink.Description, WebSite = resultSearchFieldLink.WebSite });
                    }
                }

                return new HtmlString(SearchFieldValueSpan(links, result.SearchFieldValues.First().Value));
            }
        }

        private static string Base64Encode(string plainText)
        {
            if (plainText == null)
                return null;

            // Convert the UTF-8 string to bytes
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // Convert the bytes to Base64 string
            return Convert.ToBase64String(plainTextBytes);
        }

        private static HtmlString PrintSearchFieldValues(SearchField searchField, IEnumerable<SearchFieldValue> activeSearchFieldValues, int totalNumberOfValues, int maxStringLength, string valueDivider, bool includeSpan)
        {
            if (totalNumberOfValues == 1)
            {
                if (includeSpan)
                    return new HtmlString(SearchFieldValueSpan(searchField.SearchFieldLinks, activeSearchFieldValues.First().Value));
                else
                    return new HtmlString(HttpUtility.HtmlEncode(activeSearchFieldValues.First().Value));

            }
            else if (totalNumberOfValues > 1)
            {
                var sfvValues = activeSearchFieldValues.Select(sfv => sfv.Value).ToList();

                string searchFieldValuePart = HttpUtility.HtmlEncode(sfvValues.First());
                string linkedValuePart = SearchFieldValueSpan(searchField.SearchFieldLinks, sfvValues.First());

                for (int x = 1; x < sfvValues.Count(); x++)
                {
                    if ((searchFieldValuePart.Length + valueDivider.Length + sfvValues[x].Length <= maxStringLength || maxStringLength == -1))
                    {
                        searchFieldValuePart += HttpUtility.HtmlEncode(valueDivider) + HttpUtility.HtmlEncode(sfvValues[x]);
                        linkedValuePart += HttpUtility.HtmlEncode(valueDivider) + SearchFieldValueSpan(searchField.SearchFieldLinks, sfvValues[x]);
                    }
                    else
                    {
                        if (includeSpan)
                        {
                            searchFieldValuePart = $"<span title=\"The Search Field contains {totalNumberOfValues} unique values, view details to see them all\">{searchFieldValuePart}{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{totalNumberOfValues}</sup></span>";
                            linkedValuePart = $"<span title=\"The Search Field contains {totalNumberOfValues} unique values, view details to see them all\">{linkedValuePart}{HttpUtility.HtmlEncode(valueDivider)}<sub><i class=\"fa fa-ellipsis-h\"></i></sub> <sup class=\"values-count\">{totalNumberOfValues}</sup></span>";
                        }
                        else
                        {
                            searchFieldValuePart = $"The Search Field contains {totalNumberOfValues} unique values, view details to see them all {searchFieldValuePart}{HttpUtility.HtmlEncode(valueDivider)}";
                            linkedValuePart = $"The Search Field contains {totalNumberOfValues} unique values, view details to see them all {linkedValuePart}{HttpUtility.HtmlEncode(valueDivider)}";
                        }

                        break;
                    }
                }

                if (includeSpan)
                    return new HtmlString(linkedValuePart ?? "");
                else
                    return new HtmlString(searchFieldValuePart ?? "");
            }

            return includeSpan ? new HtmlString($"<span class=\"text-black-20\">N/A</span>") : new HtmlString($"N/A");
        }

        private static string SearchFieldValueSpan(List<SearchFieldLink> searchFieldLinks, string value)
        {
            var nonBindable = NonBindable(HttpUtility.HtmlEncode(value));
            var link = CreateLinkForValue(searchFieldLinks, value);

            if (link.Length > 0)
            {
                return $"<span{link}>{nonBindable}</span>";
            }

            return nonBindable;
        }

        internal static string NonBindable(string html)
        {
            return "<span ng-non-bindable>" + html + "</span>";
        }

        public static string ToAngularAttributeJson(string json)
        {
            return HttpUtility.HtmlAttributeEncode(json.Replace("{{", "{\\u007b"));
        }

        private static string CreateLinkForValue(List<SearchFieldLink> searchFieldLinks, string value)
        {
            string link = "";

            if (searchFieldLinks != null && searchFieldLinks.Count > 0)
            {
                var linksHtml = searchFieldLinks.Select(s => new CreateLink_Json(s).ToJson()).Aggregate((current, next) => current + "," + next);

                link = $" valrito-search-field-link='{{\"links\":[{linksHtml}],\"value_b64\":\"{Base64Encode(value)}\"}}'";
            }

            return link;
        }

        public static HtmlString MessageTypeWithUrl(this FlowSearchResultEvent logEvent)
        {
            if (logEvent.MessageType == null)
                return new HtmlString(HttpUtility.HtmlEncode(logEvent.OriginalMessageTypeName));
            return logEvent.MessageType.ArtifactRenamingOrNameWithUrl();
        }

        public static HtmlString EndPointWithUrl(this FlowSearchResultEvent logEvent)
        {
            if (logEvent.EndPoint == null)
                return new HtmlString(HttpUtility.HtmlEncode(logEvent.EndpointName));
            return logEvent.EndPoint.ArtifactRenamingOrNameWithUrl();
        }

        public static HtmlString IntegrationsWithUrl(this FlowSearchResultEvent result)
        {
            return LinkedNameList(result.Integrations);
        }

        public static HtmlString ServicesWithUrl(this FlowSearchResultEvent result)
        {
            return LinkedNameList(result.Services);
        }

        public static HtmlString ContractsWithUrl(this FlowSearchResultEvent result)
        {
            return LinkedNameList(result.Contracts);
        }

        public static HtmlString SystemsWithUrl(this FlowSearchResultEvent result)
        {
            return LinkedNameList(result.Systems);
        }

        public static string MessageTypeText(this FlowSearchResultEvent logEvent)
        {
            if (logEvent.MessageType == null)
                return HttpUtility.HtmlEncode(logEvent.OriginalMessageTypeName);
            return logEvent.MessageType.ArtifactRenamingOrName().ToString();
        }

        public static string EndPointText(this FlowSearchResultEvent logEvent)
        {
            if (logEvent.EndPoint == null)
                return HttpUtility.HtmlEncode(logEvent.EndpointName);
            return logEvent.EndPoint.ArtifactRenamingOrName().ToString();
        }

        public static string IntegrationsText(this FlowSearchResultEvent result)
        {
            return LinkedNameTextList(result.Integrations);
        }

        public static string ServicesText(this FlowSearchResultEvent result)
        {
            return LinkedNameTextList(result.Services);
        }

        public static string ContractsText(this FlowSearchResultEvent result)
        {
            return LinkedNameTextList(result.Contracts);
        }

        public static string SystemsText(this FlowSearchResultEvent result)
        {
            return LinkedNameTextList(result.Systems);
        }

        private static string LinkedNameTextList(IEnumerable<IRepositoryItem> items)
        {
            var sb = new StringBuilder();
            if (items != null)
            {
                var isFirst = true;
                foreach (var item in items)
                {
                    if (!isFirst)
                    {
                        sb.Append(", ");
                    }
                    else
                    {
                        isFirst = false;
                    }

                    sb.Append(item.ArtifactRenamingOrName());
                }
            }

            return sb.ToString();
        }

        private static HtmlString LinkedNameList(IEnumerable<IRepositoryItem> items)
        {
            var sb = new StringBuilder();

            if (items != null)
            {
                var isFirst = true;
                foreach (var item in items)
                {
                    if (!isFirst)
                    {
                        sb.Append("<br />");
                    }
                    else
                    {
                        isFirst = false;
                    }

                    sb.Append(item.ArtifactRenamingOrNameWithUrl());
                }
            }

            return new HtmlString(sb.ToString());
        }
    }
}
