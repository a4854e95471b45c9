/*
 * Writes the HTML for one table row of a flow search result, covering a single logged event, and
 * appends it to the page output in document order. ExecuteAsync first works out the grouping and
 * timeline attributes from the view model. It then writes an optional selection checkbox cell, one
 * cell per configured column and, outside print mode, an action cell whose menu items depend on
 * the log view's permissions and on whether a message body is stored. The markup carries AngularJS
 * directives that refer to client scope objects such as tableControl, tableControlGroupBy, groupBy
 * and toggled, so the keys written here must match what the client script uses. Identifiers built
 * from the group, the log database id and the sequence number link the row, its details button and
 * its expand icons.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using Gallerel.WebClientCore.Extensions;

    // Razor page typed to FlowSearchResultRowViewModel, so Model, Html and Url are available to
    // ExecuteAsync, which holds all of the rendering logic. The identifier metadata ties the class
    // to the Row.cshtml view path, which is how the view engine finds it.
    // CreateNewOnMetadataUpdate tells the runtime to build a fresh type instead of patching this
    // one when metadata is updated while the application runs.
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Log/FlowSearchResult/Row.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Log_FlowSearchResult_Row : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.FlowSearchResultRowViewModel>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the row by appending markup to the page writer, so the order of the Write calls
        /// is the order of the HTML. The method never awaits, which is why warning 1998 is turned
        /// off around it. Model, Model.Event, Model.LogView and Model.Columns are dereferenced
        /// without null checks, so they must be set. Non-literal values passed to Write or
        /// WriteAttributeValue are HTML-encoded unless they are already IHtmlContent. The
        /// HtmlString values built below are IHtmlContent and go out verbatim.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // groupByShow and groupByClass stay empty unless the row belongs to a collapsible
            // group. DisplayCollapsed null means no grouping, true starts the row hidden, and
            // false starts it visible. HtmlString is used so that the Angular attribute becomes
            // part of the tag's markup instead of encoded text.
            var groupByShow = global::Microsoft.AspNetCore.Html.HtmlString.Empty;
            var groupByClass = "";
            if (Model.DisplayCollapsed.HasValue)
            {
                // With FlowSearchGroup 3 this gives ng-show="groupBy.show[3]", so every row of
                // group 3 is shown or hidden through one scope flag. When DisplayCollapsed is true
                // the row also gets ng-hide up front, which keeps it hidden before Angular
                // evaluates the expression. animate-show-hide is present in both states so the
                // transition can animate either way.
                groupByShow = new global::Microsoft.AspNetCore.Html.HtmlString(string.Format("ng-show=\"groupBy.show[{0}]\"", Model.FlowSearchGroup));
                if (Model.DisplayCollapsed.Value)
                    groupByClass = "animate-show-hide ng-hide";
                else
                    groupByClass = "animate-show-hide";
            }

            // Timeline hooks are added only when the row has a visualization. Mouse enter calls
            // timelineSelection(group, visualizationId) and mouse leave calls it with the same
            // group and null, which clears the selection. The class suffix gives the timeline a
            // selector for matching rows: group 3 with visualization 12 yields
            // visualization_timeline_hover_3_12.
            var timelineMouseEvents = global::Microsoft.AspNetCore.Html.HtmlString.Empty;
            var timelineClass = global::Microsoft.AspNetCore.Html.HtmlString.Empty;
            if (Model.Visualization != null)
            {
                timelineMouseEvents = new global::Microsoft.AspNetCore.Html.HtmlString(string.Format("ng-mouseenter=\"timelineSelection({0}, {1})\" ng-mouseleave=\"timelineSelection({0}, null)\"", Model.FlowSearchGroup, Model.Visualization.Id));
                timelineClass = new global::Microsoft.AspNetCore.Html.HtmlString(string.Format("visualization-timeline-hover visualization_timeline_hover_{0}_{1}", Model.FlowSearchGroup, Model.Visualization.Id));
            }

            // Computed once because the row background class, the processing state icon and the
            // event direction icon all take this same status type.
            var logStatusCodeType = Model.Event.GetLogStatusCodeType();

            WriteLiteral("<tr");
            // The row id is additionalInfo_ followed by group, log database id and sequence number
            // joined by underscores; group 2, database 1 and sequence 15 give
            // additionalInfo_2_1_15. The same group_database_sequence key is passed to
            // showAdditionalInfo and used for toggled[...] in the action cell. All three must be
            // built from the same parts, or the details toggle no longer matches its row.
            BeginWriteAttribute("id", " id=\"", 1073, "\"", 1172, 6);
            WriteAttributeValue("", 1078, "additionalInfo_", 1078, 15, true);
            WriteAttributeValue("", 1093, Model.FlowSearchGroup, 1093, 24, false);
            WriteAttributeValue("", 1117, "_", 1117, 1, true);
            WriteAttributeValue("", 1118, Model.Event.LogDatabaseId, 1118, 28, false);
            WriteAttributeValue("", 1146, "_", 1146, 1, true);
            WriteAttributeValue("", 1147, Model.Event.SequenceNo, 1147, 25, false);
            EndWriteAttribute();
            // Each class value after the first is written with a leading space. An empty
            // groupByClass or timelineClass therefore only adds an extra space. float-thead-row is
            // always present, and the background class is derived from the status type computed
            // above.
            BeginWriteAttribute("class", " class=\"", 1173, "\"", 1277, 4);
            WriteAttributeValue("", 1181, "float-thead-row", 1181, 15, true);
            WriteAttributeValue(" ", 1196, Html.LogStatusCodeTypeBackgroundClass(logStatusCodeType), 1197, 57, false);
            WriteAttributeValue(" ", 1254, groupByClass, 1255, 7, false);
            WriteAttributeValue(" ", 1262, timelineClass, 1263, 14, false);
            EndWriteAttribute();
            // The grouping and timeline attributes follow the class attribute as raw markup. When
            // they are empty only separating spaces are written, so the tag stays well formed.
            WriteLiteral(" ");
            Write(groupByShow);
            WriteLiteral(" ");
            Write(timelineMouseEvents);
            WriteLiteral(">\r\n\r\n");

            // checkboxVisible only decides whether the event column cells further down get extra
            // left padding. Whether the checkbox cell itself is written is decided separately by
            // the permission test that follows.
            var checkboxVisible = Html.IsCheckboxVisible(Model.LogView, Model.IsPrintMode);
            WriteLiteral("\r\n");

            // The selection cell is written only outside print mode, and only if the log view
            // grants raw message viewing or resending. When the cell is left out, the row starts
            // directly with the column cells.
            if (!Model.IsPrintMode && (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.FlowSearchViewRawMessage, null) || Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.FlowSearchResendMessage, null)))
            {
                WriteLiteral("            <td class=\"table-col-checkbox align-middle\">\r\n\r\n");

                // Rows loaded lazily inside a group register in tableControlGroupBy[group], so
                // each group keeps its own item list. A null GroupByLazyLoading counts as false
                // and selects the flat tableControl list instead.
                if (Model.GroupByLazyLoading.GetValueOrDefault(false))
                {
                    WriteLiteral("                    <div class=\"custom-control custom-checkbox\"");
                    // When Angular links the element, ng-init creates the client item at
                    // items[index] with checked set to false and a data object holding event id,
                    // log database id, message id, log view id and size. Group 2 and index 5 give
                    // tableControlGroupBy[2].items[5] = { checked: false, data: {...} }. Index
                    // must be unique within a group, otherwise two rows write the same item.
                    BeginWriteAttribute("ng-init", "\r\n                         ng-init=\"", 1916, "\"", 2479, 28);
                    WriteAttributeValue("", 1952, "tableControlGroupBy[", 1952, 20, true);
                    WriteAttributeValue("", 1972, Model.FlowSearchGroup, 1972, 24, false);
                    WriteAttributeValue("", 1996, "].items[", 1996, 8, true);
                    WriteAttributeValue("", 2004, Model.Index, 2004, 14, false);
                    WriteAttributeValue("", 2018, "]", 2018, 1, true);
                    WriteAttributeValue(" ", 2019, "=", 2020, 2, true);
                    WriteAttributeValue(" ", 2021, "{", 2022, 2, true);
                    WriteAttributeValue("\r\n                       ", 2023, "checked:", 2048, 33, true);
                    WriteAttributeValue(" ", 2056, "false,", 2057, 7, true);
                    WriteAttributeValue("\r\n                       ", 2063, "data:", 2088, 30, true);
                    WriteAttributeValue(" ", 2093, "{", 2094, 2, true);
                    WriteAttributeValue("\r\n                         ", 2095, "eventId:", 2122, 35, true);
                    WriteAttributeValue(" ", 2130, "'", 2131, 2, true);
                    // eventId is wrapped in single quotes so the client receives it as a string.
                    // logDatabaseId and logViewId are written bare, so they are evaluated as plain
                    // expression values.
                    WriteAttributeValue("", 2132, Model.Event.EventId, 2132, 22, false);
                    WriteAttributeValue("", 2154, "',", 2154, 2, true);
                    WriteAttributeValue("\r\n                         ", 2156, "logDatabaseId:", 2183, 41, true);
                    WriteAttributeValue("", 2197, Model.Event.LogDatabaseId, 2197, 28, false);
                    WriteAttributeValue("", 2225, ",", 2225, 1, true);
                    WriteAttributeValue("\r\n                         ", 2226, "messageId:'", 2253, 38, true);
                    WriteAttributeValue("", 2264, Model.Event.MessageGuid, 2264, 24, false);
                    WriteAttributeValue("", 2288, "',", 2288, 2, true);
                    WriteAttributeValue("\r\n                         ", 2290, "logViewId:", 2317, 37, true);
                    WriteAttributeValue("", 2327, Model.LogView.LogViewId, 2327, 24, false);
                    WriteAttributeValue("", 2351, ",", 2351, 1, true);
                    WriteAttributeValue("\r\n                         ", 2352, "size:", 2379, 32, true);
                    // Size is written as a bare number, or as the word null when it has no value,
                    // so the ng-init text remains a valid expression in both cases.
                    WriteAttributeValue("", 2384, Model.Event.Size.HasValue ? Model.Event.Size.ToString() : "null", 2384, 67, false);
                    WriteAttributeValue("\r\n                       ", 2451, "}", 2476, 26, true);
                    WriteAttributeValue(" ", 2477, "}", 2478, 2, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                        <input class=\"custom-control-input\"");
                    // The input id and name carry both group and index, for example
                    // SearchResultChecked_2_5, so checkboxes in different groups never share an
                    // id. The label's for attribute repeats the same id, which makes clicking the
                    // label toggle the box.
                    BeginWriteAttribute("id", "\r\n                               id=\"", 2542, "\"", 2638, 4);
                    WriteAttributeValue("", 2579, "SearchResultChecked_", 2579, 20, true);
                    WriteAttributeValue("", 2599, Model.FlowSearchGroup, 2599, 24, false);
                    WriteAttributeValue("", 2623, "_", 2623, 1, true);
                    WriteAttributeValue("", 2624, Model.Index, 2624, 14, false);
                    EndWriteAttribute();
                    BeginWriteAttribute("name", "\r\n                               name=\"", 2639, "\"", 2737, 4);
                    WriteAttributeValue("", 2678, "SearchResultChecked_", 2678, 20, true);
                    WriteAttributeValue("", 2698, Model.FlowSearchGroup, 2698, 24, false);
                    WriteAttributeValue("", 2722, "_", 2722, 1, true);
                    WriteAttributeValue("", 2723, Model.Index, 2723, 14, false);
                    EndWriteAttribute();
                    // ng-model binds the box to the checked flag of the item that ng-init created.
                    // ng-change then passes that same item to the group's checkboxChange, so the
                    // handler receives the item with its new checked state.
                    BeginWriteAttribute("ng-model", "\r\n                               ng-model=\"", 2738, "\"", 2856, 5);
                    WriteAttributeValue("", 2781, "tableControlGroupBy[", 2781, 20, true);
                    WriteAttributeValue("", 2801, Model.FlowSearchGroup, 2801, 24, false);
                    WriteAttributeValue("", 2825, "].items[", 2825, 8, true);
                    WriteAttributeValue("", 2833, Model.Index, 2833, 14, false);
                    WriteAttributeValue("", 2847, "].checked", 2847, 9, true);
                    EndWriteAttribute();
                    WriteLiteral("\r\n                               type=\"checkbox\"");
                    BeginWriteAttribute("ng-change", "\r\n                               ng-change=\"", 2905, "\"", 3078, 7);
                    WriteAttributeValue("", 2949, "tableControlGroupBy[", 2949, 20, true);
                    WriteAttributeValue("", 2969, Model.FlowSearchGroup, 2969, 24, false);
                    WriteAttributeValue("", 2993, "].checkboxChange(tableControlGroupBy[", 2993, 37, true);
                    WriteAttributeValue("", 3030, Model.FlowSearchGroup, 3030, 24, false);
                    WriteAttributeValue("", 3054, "].items[", 3054, 8, true);
                    WriteAttributeValue("", 3062, Model.Index, 3062, 14, false);
                    WriteAttributeValue("", 3076, "])", 3076, 2, true);
                    EndWriteAttribute();
                    WriteLiteral(" />\r\n                        <label class=\"custom-control-label\"");
                    BeginWriteAttribute("for", " for=\"", 3143, "\"", 3208, 4);
                    WriteAttributeValue("", 3149, "SearchResultChecked_", 3149, 20, true);
                    WriteAttributeValue("", 3169, Model.FlowSearchGroup, 3169, 24, false);
                    WriteAttributeValue("", 3193, "_", 3193, 1, true);
                    WriteAttributeValue("", 3194, Model.Index, 3194, 14, false);
                    EndWriteAttribute();
                    WriteLiteral("></label>\r\n                    </div>\r\n");
                }
                else
                {
                    // The ungrouped variant keys its item as tableControl.items[index]. It also
                    // adds logDateTime, taken from LocalLogDateTime, to the item data. The other
                    // data fields match the grouped branch.
                    WriteLiteral("                    <div class=\"custom-control custom-checkbox\"");
                    BeginWriteAttribute("ng-init", "\r\n                         ng-init=\"", 3371, "\"", 3959, 31);
                    WriteAttributeValue("", 3407, "tableControl.items[", 3407, 19, true);
                    WriteAttributeValue("", 3426, Model.Index, 3426, 14, false);
                    WriteAttributeValue("", 3440, "]", 3440, 1, true);
                    WriteAttributeValue(" ", 3441, "=", 3442, 2, true);
                    WriteAttributeValue(" ", 3443, "{", 3444, 2, true);
                    WriteAttributeValue("\r\n                       ", 3445, "checked:", 3470, 33, true);
                    WriteAttributeValue(" ", 3478, "false,", 3479, 7, true);
                    WriteAttributeValue("\r\n                       ", 3485, "data:", 3510, 30, true);
                    WriteAttributeValue(" ", 3515, "{", 3516, 2, true);
                    WriteAttributeValue("\r\n                         ", 3517, "eventId:", 3544, 35, true);
                    WriteAttributeValue(" ", 3552, "'", 3553, 2, true);
                    WriteAttributeValue("", 3554, Model.Event.EventId, 3554, 22, false);
                    WriteAttributeValue("", 3576, "',", 3576, 2, true);
                    WriteAttributeValue("\r\n                         ", 3578, "logDatabaseId:", 3605, 41, true);
                    WriteAttributeValue("", 3619, Model.Event.LogDatabaseId, 3619, 28, false);
                    WriteAttributeValue("", 3647, ",", 3647, 1, true);
                    WriteAttributeValue("\r\n                         ", 3648, "messageId:'", 3675, 38, true);
                    WriteAttributeValue("", 3686, Model.Event.MessageGuid, 3686, 24, false);
                    WriteAttributeValue("", 3710, "',", 3710, 2, true);
                    WriteAttributeValue("\r\n                         ", 3712, "logViewId:", 3739, 37, true);
                    WriteAttributeValue("", 3749, Model.LogView.LogViewId, 3749, 24, false);
                    WriteAttributeValue("", 3773, ",", 3773, 1, true);
                    WriteAttributeValue("\r\n                         ", 3774, "size:", 3801, 32, true);
                    WriteAttributeValue("", 3806, Model.Event.Size.HasValue ? Model.Event.Size.ToString() : "null", 3806, 67, false);
                    WriteAttributeValue("", 3873, ",", 3873, 1, true);
                    WriteAttributeValue("\r\n\t\t\t\t\t\t ", 3874, "logDateTime:", 3883, 21, true);
                    WriteAttributeValue(" ", 3895, "'", 3896, 2, true);
                    WriteAttributeValue("", 3897, Model.Event.LocalLogDateTime(), 3897, 33, false);
                    WriteAttributeValue("", 3930, "'", 3930, 1, true);
                    WriteAttributeValue("\r\n                       ", 3931, "}", 3956, 26, true);
                    WriteAttributeValue(" ", 3957, "}", 3958, 2, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                        <input class=\"custom-control-input\"");
                    // Ids here contain only the index, for example SearchResultChecked_5, because
                    // all ungrouped rows share a single list and the index alone distinguishes
                    // them.
                    BeginWriteAttribute("id", "\r\n                               id=\"", 4022, "\"", 4093, 2);
                    WriteAttributeValue("", 4059, "SearchResultChecked_", 4059, 20, true);
                    WriteAttributeValue("", 4079, Model.Index, 4079, 14, false);
                    EndWriteAttribute();
                    BeginWriteAttribute("name", "\r\n                               name=\"", 4094, "\"", 4167, 2);
                    WriteAttributeValue("", 4133, "SearchResultChecked_", 4133, 20, true);
                    WriteAttributeValue("", 4153, Model.Index, 4153, 14, false);
                    EndWriteAttribute();
                    BeginWriteAttribute("ng-model", "\r\n                               ng-model=\"", 4168, "\"", 4253, 3);
                    WriteAttributeValue("", 4211, "tableControl.items[", 4211, 19, true);
                    WriteAttributeValue("", 4230, Model.Index, 4230, 14, false);
                    WriteAttributeValue("", 4244, "].checked", 4244, 9, true);
                    EndWriteAttribute();
                    WriteLiteral("\r\n                               type=\"checkbox\"");
                    BeginWriteAttribute("ng-change", "\r\n                               ng-change=\"", 4302, "\"", 4409, 3);
                    WriteAttributeValue("", 4346, "tableControl.checkboxChange(tableControl.items[", 4346, 47, true);
                    WriteAttributeValue("", 4393, Model.Index, 4393, 14, false);
                    WriteAttributeValue("", 4407, "])", 4407, 2, true);
                    EndWriteAttribute();
                    WriteLiteral(" />\r\n                        <label class=\"custom-control-label\"");
                    BeginWriteAttribute("for", " for=\"", 4474, "\"", 4514, 2);
                    WriteAttributeValue("", 4480, "SearchResultChecked_", 4480, 20, true);
                    WriteAttributeValue("", 4500, Model.Index, 4500, 14, false);
                    EndWriteAttribute();
                    WriteLiteral("></label>\r\n                    </div>\r\n");
                }

                // Closes the selection cell opened before the lazy-loading branch, so both
                // checkbox variants share the same td.
                WriteLiteral("            </td>\r\n");
            }

            // Writes one cell per configured column, in the order of Model.Columns, choosing the
            // rendering by DisplayFieldType. A column whose type matches none of the four branches
            // writes no cell at all.
            foreach (var t in Model.Columns)
            {
                // Schema/Event
                if (t.DisplayFieldType == Gallerel.Libraries.Model.Config.DisplayFieldType.Event)
                {
                    // A few event fields get a width or wrapping class, and every other name keeps
                    // an empty class. When the checkbox is not visible, pl-2 is appended.
                    // LogDateTime then becomes "table-col-log-date-time pl-2", and an unlisted
                    // field becomes " pl-2" with a leading space.
                    var cssClass = "";
                    if (t.EventDetail.Name == "LogDateTime")
                        cssClass = "table-col-log-date-time";
                    else if (t.EventDetail.Name == "ProcessingState")
                        cssClass = "table-col-processing-state";
                    else if (t.EventDetail.Name == "EndPointDirection" ||
                             t.EventDetail.Name == "EventDirection")
                        cssClass = "table-col-direction";
                    else if (t.EventDetail.Name == "ProcessingModuleType")
                        cssClass = "force-wrap";

                    if (!checkboxVisible)
                        cssClass += " pl-2";

                    WriteLiteral("            <td");
                    BeginWriteAttribute("class", " class=\"", 5869, "\"", 5910, 2);
                    WriteAttributeValue("", 5877, "table-log-search-row", 5877, 20, true);
                    WriteAttributeValue(" ", 5897, cssClass, 5898, 12, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n");

                    // Chooses the cell content by event detail name, and each case writes only
                    // content. break leaves the switch, not the column loop. The closing td after
                    // the switch is therefore always written, even when a case writes nothing, as
                    // AgentSourceId does without an endpoint.
                    switch (t.EventDetail.Name)
                    {
                        case "LogDateTime":
                            WriteLiteral("                        <span");
                            // The tooltip shows the time with its UTC offset. Once Angular runs,
                            // ng-bind replaces the span text with
                            // nCommon.fromOffsetToLocalFormatted applied to the ISO value. Until
                            // then, and wherever Angular does not run, the server-formatted text
                            // without offset is what appears.
                            BeginWriteAttribute("title", " title=\"", 6109, "\"", 6160, 1);
                            WriteAttributeValue("", 6117, Model.Event.LogDateTimeWithUtcOffset(true), 6117, 43, false);
                            EndWriteAttribute();
                            BeginWriteAttribute("ng-bind", " \r\n                              ng-bind=\"", 6161, "\"", 6270, 3);
                            WriteAttributeValue("", 6203, "nCommon.fromOffsetToLocalFormatted('", 6203, 36, true);
                            WriteAttributeValue("", 6239, Model.Event.LogDateTimeISO(), 6239, 29, false);
                            WriteAttributeValue("", 6268, "')", 6268, 2, true);
                            EndWriteAttribute();
                            WriteLiteral(" >\r\n                            ");
                            Write(Model.Event.LogDateTimeWithUtcOffset(false));
                            WriteLiteral("\r\n                        </span>\r\n");
                            break;
                        // With a known status code the cell shows the code's description and uses
                        // the status id as its tooltip. When the code has a URL, the description
                        // links to that URL in a new tab.
                        case "LogStatusId":
                            if (Model.Event.LogStatusCode != null)
                            {
                                if (!string.IsNullOrEmpty(Model.Event.LogStatusCode.URL))
                                {
                                    WriteLiteral("                                <a");
                                    BeginWriteAttribute("href", " href=\"", 6747, "\"", 6811, 1);
                                    // The URL and the description pass through the AngularSafe
                                    // helpers, as the other free-text values written in this row
                                    // do.
                                    WriteAttributeValue("", 6754, Html.AngularSafeAttribute(Model.Event.LogStatusCode.URL), 6754, 57, false);
                                    EndWriteAttribute();
                                    WriteLiteral(" target=\"_blank\"");
                                    BeginWriteAttribute("title", " title=\"", 6828, "\"", 6860, 1);
                                    WriteAttributeValue("", 6836, Model.Event.LogStatusId, 6836, 24, false);
                                    EndWriteAttribute();
                                    WriteLiteral(">\r\n                                    ");
                                    Write(Html.AngularSafe(Model.Event.LogStatusCode.Description));
                                    WriteLiteral(" <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                </a>\r\n");
                                }
                                else
                                {
                                    WriteLiteral("\t\t\t\t\t\t\t\t<span");
                                    BeginWriteAttribute("title", " title=\"", 7108, "\"", 7140, 1);
                                    WriteAttributeValue("", 7116, Model.Event.LogStatusId, 7116, 24, false);
                                    EndWriteAttribute();
                                    WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t");
                                    Write(Html.AngularSafe(Model.Event.LogStatusCode.Description));
                                    WriteLiteral("\r\n\t\t\t\t\t\t\t\t</span>\r\n");
                                }
                            }
                            else
                            {
                                // When LogStatusCode is null, the HTML comment is sent to the
                                // browser and the bare status id is shown with a tooltip saying
                                // the details could not be retrieved.
                                WriteLiteral("\t\t\t\t\t\t\t<!-- Log Status Code description and other details are not available -->\r\n\t\t\t\t\t\t\t<span title=\"An error occurred while retrieving the Log Status Code details\">\r\n\t\t\t\t\t\t\t\t");
                                Write(Model.Event.LogStatusId);
                                WriteLiteral("\r\n\t\t\t\t\t\t\t</span>\r\n");
                            }
                            break;
                        case "ProcessingState":
                            // Processing state and both direction cells are written entirely by
                            // helpers. All three take print mode, and the state and event
                            // direction icons also receive the status type computed at the start.
                            Write(Model.Event.ProcessingStateIcon(logStatusCodeType, Model.IsPrintMode));
                            break;
                        case "EndPointDirection":
                            Write(Html.AddDirectionIcon(Model.Event.EndpointDirection, Model.IsPrintMode));
                            break;
                        case "EventDirection":
                            Write(Model.Event.EventDirectionIcon(logStatusCodeType, Model.IsPrintMode));
                            break;
                        case "LocalInterchangeId":
                            // A missing interchange id shows a greyed N/A instead of an empty
                            // cell. MessageGuid below follows the same pattern.
                            if (Model.Event.LocalInterchangeId.HasValue)
                            {
                                WriteLiteral("                            <span>\r\n                                ");
                                Write(Model.Event.LocalInterchangeId.Value);
                                WriteLiteral("\r\n                            </span>\r\n");
                            }
                            else
                            {
                                WriteLiteral("                            <span class=\"text-black-20\">N/A</span>\r\n");
                            }
                            break;
                        case "AgentSourceId":
                            // Without an endpoint the cell stays empty. Otherwise the agent name
                            // links to its web site in a new tab when one is set, and is plain
                            // text when not.
                            if (Model.Event.EndPoint == null)
                                break;

                            if (!string.IsNullOrEmpty(Model.Event.EndPoint.LogAgent.WebSite))
                            {
                                WriteLiteral("                                <a");
                                BeginWriteAttribute("href", " href=\"", 7771, "\"", 7811, 1);
                                WriteAttributeValue("", 7778, Html.AngularSafeAttribute(Model.Event.EndPoint.LogAgent.WebSite), 7778, 33, false);
                                EndWriteAttribute();
                                WriteLiteral(" target=\"_blank\">\r\n                                    ");
                                Write(Html.AngularSafe(Model.Event.EndPoint.LogAgent.Name));
                                WriteLiteral("<sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                </a>\r\n");
                            }
                            else
                            {
                                WriteLiteral("                                <span>\r\n                                    ");
                                Write(Html.AngularSafe(Model.Event.EndPoint.LogAgent.Name));
                                WriteLiteral("\r\n                                </span>\r\n");
                            }
                            break;
                        case "LogText":
                            if (!string.IsNullOrWhiteSpace(Model.Event.LogText))
                            {
                                // Non-blank log text is wrapped in the valrito-read-more directive
                                // with limit 40 and line limit 1. The inner ng-non-bindable stops
                                // Angular from treating the text as a template. Text that is null,
                                // empty or whitespace only leaves the cell empty.
                                WriteLiteral("                            <div valrito-read-more valrito-limit=\"40\" valrito-line-limit=\"1\"><div ng-non-bindable>");
                                Write(Html.AngularSafe(Model.Event.LogText));
                                WriteLiteral("</div></div>\r\n");
                            }
                            break;
                        case "ProcessingTime":
                            // ProcessingTime and Size are formatted by SearchResultExtension.
                            // ProcessingTime receives Model.Event cast to the log Event model
                            // type, while Size takes Model.Event as it is.
                            Write(SearchResultExtension.ProcessingTime((Gallerel.Libraries.Model.Log.Event)Model.Event));
                            break;
                        case "Size":
                            Write(SearchResultExtension.Size(Model.Event));
                            break;
                        case "MessageGuid":
                            if (Model.Event.MessageGuid.HasValue)
                            {
                                WriteLiteral("                            <span>");
                                Write(Model.Event.MessageGuid);
                                WriteLiteral("</span>\r\n");
                            }
                            else
                            {
                                WriteLiteral("                            <span class=\"text-black-20\">N/A</span>\r\n");
                            }
                            break;
                        case "EndPointURI":
                            // Endpoint URI and endpoint name are written as plain text through
                            // AngularSafe, without links.
                            Write(Html.AngularSafe(Model.Event.EndpointUri));
                            break;
                        case "EndPointName":
                            Write(Html.AngularSafe(Model.Event.EndpointName));
                            break;
                        // These names have no special rendering and fall through to default, which
                        // looks the value up by name. A found value is written through ToString. A
                        // found but null value becomes a null string that is handed to
                        // AngularSafe.
                        case "SequenceNo":
                        case "OriginalMessageTypeName":
                        case "ProcessingMachineName":
                        case "ProcessingModuleName":
                        case "ProcessingModuleType":
                        case "ApplicationInterchangeId":
                        case "ServiceInstanceActivityId":
                        case "ServiceInstanceSequenceNo":
                        default:
                            if (Model.Event.TryGetEventDetailValue(t.EventDetail.Name, out var value))
                            {
                                Write(Html.AngularSafe(value?.ToString()));
                            }
                            else
                            {
                                // A name that TryGetEventDetailValue does not know shows a greyed
                                // N/A. Its tooltip names the missing detail and advises contacting
                                // an administrator, and the text is written word by word, each
                                // word after the first with a leading space.
                                WriteLiteral("                            <span class=\"text-black-20\"");
                                BeginWriteAttribute("title", " title=\"", 13093, "\"", 13234, 20);
                                WriteAttributeValue("", 13101, "Event", 13101, 5, true);
                                WriteAttributeValue(" ", 13106, "Detail", 13107, 7, true);
                                WriteAttributeValue(" ", 13113, "'", 13114, 2, true);
                                WriteAttributeValue("", 13115, t.EventDetail.Name, 13115, 30, false);
                                WriteAttributeValue("", 13145, "'", 13145, 1, true);
                                WriteAttributeValue(" ", 13146, "is", 13147, 3, true);
                                WriteAttributeValue(" ", 13149, "not", 13150, 4, true);
                                WriteAttributeValue(" ", 13153, "available", 13154, 10, true);
                                WriteAttributeValue(" ", 13163, "in", 13164, 3, true);
                                WriteAttributeValue(" ", 13166, "this", 13167, 5, true);
                                WriteAttributeValue(" ", 13171, "version", 13172, 8, true);
                                WriteAttributeValue(" ", 13179, "of", 13180, 3, true);
                                WriteAttributeValue(" ", 13182, "Gallerel", 13183, 9, true);
                                WriteAttributeValue(" ", 13191, "-", 13192, 2, true);
                                WriteAttributeValue(" ", 13193, "contact", 13194, 8, true);
                                WriteAttributeValue(" ", 13201, "an", 13202, 3, true);
                                WriteAttributeValue(" ", 13204, "administrator", 13205, 14, true);
                                WriteAttributeValue(" ", 13218, "for", 13219, 4, true);
                                WriteAttributeValue(" ", 13222, "an", 13223, 3, true);
                                WriteAttributeValue(" ", 13225, "upgrade.", 13226, 9, true);
                                EndWriteAttribute();
                                WriteLiteral(">N/A</span>\r\n");
                            }
                            break;
                    }

                    WriteLiteral("            </td>\r\n");
                }
                else if (t.DisplayFieldType == Gallerel.Libraries.Model.Config.DisplayFieldType.SearchField)
                {
                    WriteLiteral("            <td class=\"table-log-search-row\">");
                    // A search field cell passes the column's field, 10, " | ", true and the row's
                    // group-by values to PrintSearchFieldValues. The event comment branch below
                    // passes the same arguments to PrintEventComments, so both kinds of column are
                    // printed the same way.
                    Write(Model.Event.PrintSearchFieldValues(t.SearchField, 10, " | ", true, Model.GroupByValues));
                    WriteLiteral("</td>\r\n");
                }
                else if (t.DisplayFieldType == Gallerel.Libraries.Model.Config.DisplayFieldType.EventComment)
                {
                    WriteLiteral("            <td class=\"table-log-search-row\">");
                    Write(Model.Event.PrintEventComments(t.EventComment, 10, " | ", true, Model.GroupByValues));
                    WriteLiteral("</td>\r\n");
                }
                else if (t.DisplayFieldType == Gallerel.Libraries.Model.Config.DisplayFieldType.ConfigItem)
                {
                    // For a configuration item cell, the repository name picks a helper that
                    // writes the event's linked items of that kind. An unrecognised name writes no
                    // content, but the td is still written, so the cells stay in column order.
                    WriteLiteral("            <td class=\"table-log-search-row\">\r\n");

                    if (t.Repository.Name == "EndPoint")
                    {
                        Write(Model.Event.EndPointWithUrl());
                    }
                    else if (t.Repository.Name == "MessageType")
                    {
                        Write(Model.Event.MessageTypeWithUrl());
                    }
                    else if (t.Repository.Name == "Integrations")
                    {
                        Write(Model.Event.IntegrationsWithUrl());
                    }
                    else if (t.Repository.Name == "Services")
                    {
                        Write(Model.Event.ServicesWithUrl());
                    }
                    else if (t.Repository.Name == "Contracts")
                    {
                        Write(Model.Event.ContractsWithUrl());
                    }
                    else if (t.Repository.Name == "Systems")
                    {
                        Write(Model.Event.SystemsWithUrl());
                    }

                    WriteLiteral("\r\n            </td>\r\n");
                }
            }

            // The action cell is left out in print mode, as the checkbox cell is, so a printed row
            // holds only data columns.
            if (!Model.IsPrintMode)
            {
                WriteLiteral("        <td class=\"table-col-action text-right align-middle\">\r\n            <button class=\"btn btn-primary btn-xs my-1 my-md-0\"");
                // Show Details calls showAdditionalInfo with the row key, the group and the log
                // time from SearchResultExtension.LogDateTime. The row key is the same
                // group_database_sequence key used in the row id. Group 2, database 1 and sequence
                // 15 give showAdditionalInfo('2_1_15', '2', followed by the log time).
                BeginWriteAttribute("ng-click", "\r\n                    ng-click=\"", 15550, "\"", 15743, 13);
                WriteAttributeValue("", 15582, "showAdditionalInfo('", 15582, 20, true);
                WriteAttributeValue("", 15602, Model.FlowSearchGroup, 15602, 24, false);
                WriteAttributeValue("", 15626, "_", 15626, 1, true);
                WriteAttributeValue("", 15627, Model.Event.LogDatabaseId, 15627, 28, false);
                WriteAttributeValue("", 15655, "_", 15655, 1, true);
                WriteAttributeValue("", 15656, Model.Event.SequenceNo, 15656, 25, false);
                WriteAttributeValue("", 15681, "',", 15681, 2, true);
                WriteAttributeValue(" ", 15683, "'", 15684, 2, true);
                WriteAttributeValue("", 15685, Model.FlowSearchGroup, 15685, 24, false);
                WriteAttributeValue("", 15709, "',", 15709, 2, true);
                WriteAttributeValue(" ", 15711, "'", 15712, 2, true);
                WriteAttributeValue("", 15713, SearchResultExtension.LogDateTime((Gallerel.Libraries.Model.Log.Event)Model.Event), 15713, 28, false);
                WriteAttributeValue("", 15741, "')", 15741, 2, true);
                EndWriteAttribute();
                WriteLiteral("\r\n                    title=\"Show Details\">\r\n                <span");
                // Both caret icons read toggled[key], with the key built from the same parts as
                // the showAdditionalInfo argument. The up caret shows while the value is truthy
                // and the down caret while it is falsy, so exactly one is visible at a time.
                BeginWriteAttribute("ng-show", " ng-show=\"", 15810, "\"", 15910, 7);
                WriteAttributeValue("", 15820, "toggled['", 15820, 9, true);
                WriteAttributeValue("", 15829, Model.FlowSearchGroup, 15829, 24, false);
                WriteAttributeValue("", 15853, "_", 15853, 1, true);
                WriteAttributeValue("", 15854, Model.Event.LogDatabaseId, 15854, 28, false);
                WriteAttributeValue("", 15882, "_", 15882, 1, true);
                WriteAttributeValue("", 15883, Model.Event.SequenceNo, 15883, 25, false);
                WriteAttributeValue("", 15908, "']", 15908, 2, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                    <i class=\"far fa-square-caret-up\"></i>\r\n                </span>\r\n                <span");
                BeginWriteAttribute("ng-hide", " ng-hide=\"", 16020, "\"", 16121, 8);
                WriteAttributeValue("", 16030, "toggled['", 16030, 9, true);
                WriteAttributeValue("", 16039, Model.FlowSearchGroup, 16039, 24, false);
                WriteAttributeValue("", 16063, "_", 16063, 1, true);
                WriteAttributeValue("", 16064, Model.Event.LogDatabaseId, 16064, 28, false);
                WriteAttributeValue("", 16092, "_", 16092, 1, true);
                WriteAttributeValue("", 16093, Model.Event.SequenceNo, 16093, 25, false);
                WriteAttributeValue("", 16118, "']", 16118, 2, true);
                WriteAttributeValue(" ", 16120, "", 16121, 1, true);
                EndWriteAttribute();
                // The Action button opens a dropdown menu. data-boundary set to window lets the
                // menu position itself against the window instead of the table. No permission test
                // guards View details, so the link is offered on every non-print row.
                WriteLiteral(">\r\n                    <i class=\"far fa-square-caret-down\"></i>\r\n                </span>\r\n            </button>\r\n            <button class=\"btn btn-primary btn-xs dropdown-toggle highlight-after-click\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                <a class=\"dropdown-item\" target=\"_blank\"");
                BeginWriteAttribute("href", " \r\n\t\t\t\t   href=\"", 16504, "\"", 16731, 2);
                // ViewDetails receives the event id, the log view id and the log database id as
                // route values. LogViewId is read with .Value here, so the model must supply it.
                // The text &searchJson={{lastSearchJson}} is appended literally, and Angular
                // interpolates lastSearchJson from scope into the href.
                WriteAttributeValue("", 16520, Url.Action("ViewDetails", "Log", new {
                    eventId = Model.Event.EventId,
                    logViewId = Model.LogView.LogViewId.Value,
                    logDatabaseId = Model.Event.LogDatabaseId}), 16520, 181, false);
                WriteAttributeValue("", 16701, "&searchJson={{lastSearchJson}}", 16701, 30, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n\t\t\t\t\t<i class=\"far fa-fw fa-envelope-open-text\"></i> View details <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n\t\t\t\t</a>\r\n");

                // Raw message viewing adds one menu entry per stored body, or a single disabled
                // entry when no body is stored.
                if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.FlowSearchViewRawMessage, null))
                {   // View Message Body
                    if (Model.Event.HasStoredMessageBody())
                    {
                        // messageType becomes a JavaScript object literal, or the word null when
                        // the event has no message type. Doubled braces in the format string
                        // produce literal braces, and unset day counts become null. Message type
                        // id 7 with DaysToKeepBodies 30 and the other two counts unset starts as
                        // {MessageTypeId: 7,DaysToKeepBodies: 30,DaysToKeepContext:
                        // null,DaysToKeepEvents: null, and continues with the name and IsDeleted.
                        string messageType = "null";
                        if (Model.Event.MessageType != null)
                            messageType = string.Format("{{MessageTypeId: {0},DaysToKeepBodies: {1},DaysToKeepContext: {2},DaysToKeepEvents: {3}, Name: '{4}', IsDeleted: {5}}}",
                                Model.Event.MessageType.MessageTypeId,
                                Model.Event.MessageType.DaysToKeepBodies.HasValue ? Model.Event.MessageType.DaysToKeepBodies.ToString() : "null",
                                Model.Event.MessageType.DaysToKeepContext.HasValue ? Model.Event.MessageType.DaysToKeepContext.ToString() : "null",
                                Model.Event.MessageType.DaysToKeepEvents.HasValue ? Model.Event.MessageType.DaysToKeepEvents.ToString() : "null",
                                Html.JsonSafe(Model.Event.MessageType.Name),
                                Html.JsonTrueFalse(Model.Event.MessageType.IsDeleted));

                        // bodyId runs from 0 to NumberOfMessageBodies minus 1, one entry each. The
                        // first entry has no suffix and later ones get #n, so three bodies give
                        // "View message body", then "#1" and "#2". NumberOfMessageBodies is read
                        // with .Value, so it must be set whenever a body is stored.
                        for (var bodyId = 0; bodyId < Model.Event.NumberOfMessageBodies.Value; bodyId++)
                        {
                            WriteLiteral("                            <a class=\"dropdown-item dropdown-item-link\"");
                            // One ng-click runs two statements in order. First setEvent hands the
                            // event, its message type and the body id to
                            // eventToSearchFieldManager. Then openViewRawMessage opens the viewer
                            // for the same event and body. messageType is passed through Html.Raw,
                            // so the object literal is written unencoded.
                            BeginWriteAttribute("ng-click", " ng-click=\"", 18334, "\"", 19364, 38);
                            WriteAttributeValue("", 18345, "eventToSearchFieldManager.setEvent({", 18345, 36, true);
                            WriteAttributeValue("\r\n                             ", 18381, "eventId:'", 18412, 40, true);
                            WriteAttributeValue("", 18421, Model.Event.EventId, 18421, 20, false);
                            WriteAttributeValue("", 18441, "',", 18441, 2, true);
                            WriteAttributeValue("\r\n                             ", 18443, "messageId:", 18474, 41, true);
                            // messageId is quoted when the event has a message GUID, and written
                            // as the word null when it has none.
                            WriteAttributeValue(" ", 18484, Model.Event.MessageGuid.HasValue ? string.Format("'{0}'", Model.Event.MessageGuid.Value) : "null", 18485, 98, false);
                            WriteAttributeValue("", 18583, ",", 18583, 1, true);
                            WriteAttributeValue("\r\n                             ", 18584, "logViewId:", 18615, 41, true);
                            WriteAttributeValue("", 18625, Model.LogView.LogViewId, 18625, 24, false);
                            WriteAttributeValue("", 18649, ",", 18649, 1, true);
                            WriteAttributeValue("\r\n                             ", 18650, "logDatabaseId:", 18681, 45, true);
                            WriteAttributeValue("", 18695, Model.Event.LogDatabaseId, 18695, 26, false);
                            WriteAttributeValue("", 18721, ",", 18721, 1, true);
                            WriteAttributeValue("\r\n                             ", 18722, "messageType:", 18753, 43, true);
                            WriteAttributeValue("", 18765, Html.Raw(messageType), 18765, 30, false);
                            WriteAttributeValue("", 18795, ",", 18795, 1, true);
                            WriteAttributeValue("\r\n                             ", 18796, "bodyId:", 18827, 38, true);
                            WriteAttributeValue("", 18834, bodyId, 18834, 2, false);
                            WriteAttributeValue("\r\n                            ", 18836, "});", 18866, 33, true);
                            WriteAttributeValue("\r\n                            ", 18869, "openViewRawMessage({", 18899, 50, true);
                            WriteAttributeValue("\r\n                             ", 18919, "eventId:'", 18950, 40, true);
                            WriteAttributeValue("", 18959, Model.Event.EventId, 18959, 20, false);
                            WriteAttributeValue("", 18979, "',", 18979, 2, true);
                            WriteAttributeValue("\r\n                             ", 18981, "messageId:'", 19012, 42, true);
                            WriteAttributeValue("", 19023, Model.Event.MessageGuid, 19023, 24, false);
                            WriteAttributeValue("", 19047, "',", 19047, 2, true);
                            WriteAttributeValue("\r\n                             ", 19049, "logViewId:", 19080, 41, true);
                            WriteAttributeValue("", 19090, Model.LogView.LogViewId, 19090, 24, false);
                            WriteAttributeValue("", 19114, ",", 19114, 1, true);
                            WriteAttributeValue("\r\n                             ", 19115, "logDatabaseId:", 19146, 45, true);
                            WriteAttributeValue("", 19160, Model.Event.LogDatabaseId, 19160, 26, false);
                            WriteAttributeValue("", 19186, ",", 19186, 1, true);
                            WriteAttributeValue("\r\n                             ", 19187, "size:", 19218, 36, true);
                            WriteAttributeValue("", 19223, Model.Event.Size.HasValue ? Model.Event.Size.ToString() : "null", 19223, 67, false);
                            WriteAttributeValue("", 19290, ",", 19290, 1, true);
                            WriteAttributeValue("\r\n                             ", 19291, "bodyId:", 19322, 38, true);
                            WriteAttributeValue("", 19329, bodyId, 19329, 2, false);
                            WriteAttributeValue("\r\n                            ", 19331, "});", 19361, 33, true);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-file-code\"></i> View message body ");
                            if (bodyId > 0)
                            {
                                WriteLiteral(" <span title=\"bodyId\">#");
                                Write(bodyId);
                                WriteLiteral("</span>");
                            }
                            WriteLiteral("                            </a>\r\n");
                        }
                    }
                    else
                    {
                        // Without a stored body the entry is still listed but disabled, with a ban
                        // icon and a tooltip that gives the reason. Resend and Download below use
                        // the same pattern.
                        WriteLiteral("                        <a class=\"dropdown-item disabled\" style=\"cursor:no-drop\"><i class=\"fas fa-fw fa-ban text-danger\" title=\"No message body found\"></i> View message body</a>\r\n");
                    }
                }

                // View Formatted message in a certain Stylesheet
                if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.FlowSearchRenderMessage, null) &&
                    Model.Event.MessageType != null &&
                    Model.Event.MessageType.Stylesheets != null &&
                    Model.Event.MessageType.Stylesheets.Count > 0 &&
                    Model.Event.HasStoredMessageBody())
                {
                    // Rendering entries need the render permission, a message type with at least
                    // one stylesheet, and a stored body. Deleted stylesheets are skipped, so a
                    // message type whose stylesheets are all deleted adds no entries.
                    foreach (var customFormat in Model.Event.MessageType.Stylesheets)
                    {
                        if (customFormat.IsDeleted)
                            continue;

                        WriteLiteral("                            <button class=\"dropdown-item dropdown-item-link\"");
                        BeginWriteAttribute("ng-click", "\r\n                                    ng-click=\"", 20455, "\"", 20793, 5);
                        WriteAttributeValue("", 20503, "openViewMessageModal('", 20503, 22, true);
                        // openViewMessageModal receives the stylesheet name and a Message/View URL
                        // built from the log view, message, stylesheet, log database and event
                        // ids. The name goes through JsonSafe because it sits between single
                        // quotes in the expression. StylesheetId is read with .Value, so every
                        // non-deleted stylesheet must have one.
                        WriteAttributeValue("", 20525, Html.JsonSafe(customFormat.Name), 20525, 31, false);
                        WriteAttributeValue("", 20556, "','", 20556, 3, true);
                        WriteAttributeValue("", 20559, Url.Action("View", "Message", new { logViewId = Model.LogView.LogViewId, messageId = Model.Event.MessageGuid, stylesheetId = customFormat.StylesheetId.Value, logDatabaseId = Model.Event.LogDatabaseId, eventId = Model.Event.EventId }), 20559, 232, false);
                        WriteAttributeValue("", 20791, "')", 20791, 2, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-file-lines\"></i> View message formatted as '");
                        Write(Html.AngularSafe(customFormat.Name));
                        WriteLiteral("' <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                            </button>\r\n");
                    }
                }

                // Resend needs its own permission and a stored body. The expression passes the log
                // view id with a one-element events list holding EventId and LogDatabaseId, and
                // true as the second argument.
                if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.FlowSearchResendMessage, null))
                {
                    if (Model.Event.HasStoredMessageBody())
                    { // Resend
                        WriteLiteral("                        <a class=\"dropdown-item dropdown-item-link\"");
                        BeginWriteAttribute("ng-click", " ng-click=\"", 21405, "\"", 21563, 11);
                        WriteAttributeValue("", 21416, "openResendMessage({logViewId:", 21416, 29, true);
                        WriteAttributeValue("", 21445, Model.LogView.LogViewId, 21445, 24, false);
                        WriteAttributeValue("", 21469, ",", 21469, 1, true);
                        WriteAttributeValue(" ", 21470, "events:", 21471, 8, true);
                        WriteAttributeValue(" ", 21478, "[{EventId:'", 21479, 12, true);
                        WriteAttributeValue("", 21490, Model.Event.EventId, 21490, 20, false);
                        WriteAttributeValue("", 21510, "',", 21510, 2, true);
                        WriteAttributeValue(" ", 21512, "LogDatabaseId:", 21513, 15, true);
                        WriteAttributeValue("", 21527, Model.Event.LogDatabaseId, 21527, 26, false);
                        WriteAttributeValue("", 21553, "}]},", 21553, 4, true);
                        WriteAttributeValue(" ", 21557, "true)", 21558, 6, true);
                        EndWriteAttribute();
                        WriteLiteral("><i class=\"far fa-fw fa-arrow-rotate-left\"></i> Resend</a>\r\n");
                    }
                    else
                    {
                        WriteLiteral("                        <a class=\"dropdown-item disabled\" style=\"cursor:no-drop\"><i class=\"fas fa-fw fa-ban text-danger\" title=\"No message body found\"></i> Resend</a>\r\n");
                    }
                }

                WriteLiteral("\r\n");

                // Download is gated by the raw message permission, the same one used for viewing
                // the body. It links directly to Message/Download with the log view, event and log
                // database ids.
                if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.FlowSearchViewRawMessage, null))
                { // Download Message body
                    if (Model.Event.HasStoredMessageBody())
                    {
                        WriteLiteral("                        <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 22194, "\"", 22354, 1);
                        WriteAttributeValue("", 22201, Url.Action("Download", "Message", new { logViewId = Model.LogView.LogViewId, eventId = Model.Event.EventId, logDatabaseId = Model.Event.LogDatabaseId }), 22201, 153, false);
                        EndWriteAttribute();
                        WriteLiteral("><i class=\"far fa-fw fa-download\"></i> Download</a>\r\n");
                    }
                    else
                    {
                        WriteLiteral("                        <a class=\"dropdown-item disabled\" style=\"cursor:no-drop\"><i class=\"fas fa-fw fa-ban text-danger\" title=\"No message body found\"></i> Download</a>\r\n");
                    }
                }

                // Closes the dropdown menu and the action cell, whichever menu entries were
                // written.
                WriteLiteral("            </div>\r\n        </td>\r\n");
            }

            // Closes the row opened at the start. Every branch above writes balanced elements, so
            // the row is complete whichever cells were skipped.
            WriteLiteral("</tr>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The properties below are filled in when the page is activated, before ExecuteAsync runs.
        /// default! only silences the nullable warning until then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Builds the ViewDetails, View and Download links from action, controller and route
        /// values.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to the row model. Every Html call in this row goes through it, including the
        /// background class, checkbox visibility, direction icon, AngularSafe, JsonSafe and
        /// JsonTrueFalse helpers.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.FlowSearchResultRowViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
