/*
 * Renders the statistics panel for one end point as static HTML that an AngularJS controller,
 * endPointStatisticsController, fills in at runtime. The server decides only a few things: whether
 * the information card appears, whether message type names become links, and the element ids and
 * scope name taken from the model. The controller receives that scope name through ng-init. It
 * must supply the endPoint, statistics, filters and tableParams objects, along with the date and
 * retention formatting functions that the markup calls. Filters, the chart canvas and the paged
 * table all read the same filters object, so a change to any filter affects the whole panel.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Razor;
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Gallerel.WebClientCore.Extensions;

    /// <summary>
    /// The Identifier metadata ties this page class to its view path, which is how a PartialAsync
    /// call by that name reaches it. The page is typed to EndPointStatisticsPart.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute(@"Identifier", @"/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Repository_EndPoints_EndPointStatisticsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.EndPointStatisticsPart>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the panel strictly in document order, awaiting each nested partial before it
        /// continues. The closing literals therefore have to match the elements opened earlier,
        /// including those opened inside the ShowInformation branch.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (1,2)-(3,1) 1 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"

     // Evaluated once, before any output. It selects one of three forms for every Name cell in the
     // table: a link that opens a modal, a link to another page, or plain text. The check uses the
     // injected scoped settings for the MessageType permission object.
     var linkMessageTypes = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.MessageType, _scopedSettings.Settings);

#line default
#line hidden
#nullable disable
            WriteLiteral("<div ng-controller=\"endPointStatisticsController\"");
            // Builds ng-init from three pieces: the literal init(', the model's NgModel, and ').
            // For example, an NgModel of vm.endPoint yields ng-init="init('vm.endPoint')". The
            // controller therefore receives the scope name as a string, not the object itself.
            BeginWriteAttribute("ng-init", " ng-init=\"", 284, "\"", 316, 3);
            WriteAttributeValue("", 294, "init(\'", 294, 6, true);
#nullable restore
#line (3,61)-(3,75) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
// The false flag HTML-encodes the model value before it goes into the attribute.
WriteAttributeValue("", 300, Model.NgModel, 300, 14, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 314, "\')", 314, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n\t<div class=\"d-flex\" style=\"flex-direction: column;\">\r\n");
#nullable restore
#line (6,3)-(30,4) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
        // When ShowInformation is false, the whole collapsible information card is skipped. The
        // filter bar, chart and table that follow are always written.
        if (Model.ShowInformation)
        {

#line default
#line hidden
#nullable disable
            // Each date is shown through formatEventDate, which also receives EventCount, and its
            // tooltip shows the UTC form of the same value. The card body starts collapsed and
            // opens through the header link, whose href targets its id.
            WriteLiteral(@"		<div class=""card mb-3"">
			<div class=""card-header"">
				<a data-toggle=""collapse"" href=""#endPointStatisticsInformation"">
					<i class=""fas fa-fw fa-info""></i> Information
					<div class=""accordion-icon""><i class=""accordion-close fas fa-fw fa-chevron-right""></i><i class=""accordion-open fas fa-fw fa-chevron-down""></i></div>
				</a>
			</div>
			<div class=""collapse"" id=""endPointStatisticsInformation"">
			<div class=""card-body"">
				<div class=""row"">
					<div class=""col-12 col-md-6 col-xl-4 mb-3 mb-xl-0"">
						<div class=""text-black-50"">
							<i class=""far fa-fw fa-calendar-star""></i>
							<span class=""informational-alt-title"" title=""First time of an Event on this End Point"">First Event</span>
						</div>
						<div class=""repository-item-other"">
							<strong class=""informational-alt-title"" ng-attr-title=""UTC: {{logDateTimeFormatUtc(endPoint.EventFirstSeen)}}"">{{formatEventDate(endPoint.EventFirstSeen, endPoint.EventCount)}}</strong>
						</div>
					</div>
					<div class=""col");
            // If EventCount is missing, the "|| 0" makes the count column show 0 instead of an
            // empty cell.
            WriteLiteral(@"-12 col-md-6 col-xl-4 mb-3 mb-xl-0"">
						<div class=""text-black-50"">
							<i class=""far fa-fw fa-calendar-check""></i>
							<span class=""informational-alt-title"" title=""Last time of an Event on this End Point"">Last Event</span>
						</div>
						<div class=""repository-item-other"">
							<strong class=""informational-alt-title"" ng-attr-title=""UTC: {{logDateTimeFormatUtc(endPoint.EventLastSeen)}}"">{{formatEventDate(endPoint.EventLastSeen, endPoint.EventCount)}}</strong>
						</div>
					</div>
					<div class=""col-12 col-md-6 col-xl-4"">
						<div class=""text-black-50"">
							<i class=""far fa-fw fa-envelope-open-text""></i>
							<span class=""informational-alt-title"" title=""Number of Events with this End Point since the first Event"">Event Count</span>
						</div>
						<div class=""repository-item-other"">
							<strong>{{endPoint.EventCount || 0}}</strong>
						</div>
					</div>
				</div>
			</div>
			</div>
		</div>
");
#nullable restore
#line (30,11)-(32,4) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
        }

#line default
#line hidden
#nullable disable
            // The form name statisticsFilterForm is used again by the date validation message
            // further down. Renaming it in one place only would leave that message never showing.
            WriteLiteral(@"
		<div class=""card"">
			<div class=""card-header"">Recorded Message Types on this End Point</div>
			<div class=""n-filter-container bg-dark"" ng-form=""statisticsFilterForm"">
				<div class=""n-filter-bar"">
					<div class=""n-filter-grid"">
					<div class=""n-filter-item n-filter-text"">
						");
            // Binds the text filter to the scope object "filters", the same object that holds
            // dateFromTo and includeDeleted.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "filters" }));
            WriteLiteral(@"
					</div>
					<div class=""n-filter-item"">
						<div class=""flowSearchDateTimeContainer"">
							<div class=""input-group"">
								<div class=""input-group-prepend""><button class=""btn btn-secondary"" ng-click=""showDatePicker()""><i class=""far fa-calendar-days""></i></button></div>
								<input type=""text""");
            // The picker input's id comes from DateRangePickerId. HTML ids must be unique within
            // the page, so each panel rendered on one page needs its own value.
            BeginWriteAttribute("id", " id=\"", 3149, "\"", 3178, 1);
#nullable restore
#line (57,55)-(57,86) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
WriteAttributeValue("", 3154, Model.DateRangePickerId, 3154, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The im-date-valid 'range' validator sets $error.imDateValid. The message below
            // appears only once the field is also $dirty, so an untouched field never shows it.
            WriteLiteral(" class=\"form-control\" name=\"dateFromTo\" ng-model=\"filters.dateFromTo\" placeholder=\"From Date Time - To Date Time\" im-date-valid=\"\'range\'\"");
            BeginWriteAttribute("value", " value=\"", 3316, "\"", 3324, 0);
            EndWriteAttribute();
            WriteLiteral(" autocomplete=\"off\">\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div class=\"small text-white-50\">Example: ");
#nullable restore
#line (59,64)-(59,83) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
// The hint uses the server's current year. With year Y it reads "Y-05-17 10:10:00 - Y-05-17
// 13:37:00".
Write(DateTime.Now.Year);

#line default
#line hidden
#nullable disable
            WriteLiteral("-05-17 10:10:00 - ");
#nullable restore
#line (59,102)-(59,121) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
Write(DateTime.Now.Year);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"-05-17 13:37:00</div>
							<div class=""invalid-feedback d-block ng-hide"" ng-show=""statisticsFilterForm.dateFromTo.$dirty && statisticsFilterForm.dateFromTo.$error.imDateValid"">
								Date From and To is not valid
							</div>
						</div>
					</div>
					<div class=""n-filter-item n-filter-auto"">
						");
            // Stores includeDeleted on the shared filters object. When it is true, the table's
            // ng-if adds the Deleted/Available badge column.
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart() { NgModel = "filters", DisplayName = "Message Types" }));
            // The 300px area shows one of four states. When statistics.noId is set, only the
            // "saved" notice appears. When the end point has an id but statistics are not yet
            // loaded, the loading notice appears. Once loaded with a total of 0, the warning
            // appears. With a total such as 5, only the canvas appears. The loading block alone
            // lacks ng-hide, so it is visible before Angular starts.
            WriteLiteral(@"
					</div>
					</div>
				</div>
			</div>

			<div class=""card-header"">
				The Number of Events per Message Type
			</div>
			<div class=""card-body p-1"">
				<div style=""height:300px;"">
					<div class=""ng-hide h-100 d-flex align-items-center justify-content-center"" ng-show=""statistics.noId"">
						<div class=""text-center alert alert-info mb-2"">
							<span class=""n-no-result-icon my-1""><i class=""far fa-fw fa-chart-bar fa-2x""></i></span>
							<h5 class=""alert-heading"">Statistics are available once the End Point has been saved</h5>
						</div>
					</div>
					<div class=""ng-hide h-100 d-flex align-items-center justify-content-center"" ng-show=""!statistics.noId && statistics.loaded && statistics.total === 0"">
						<div class=""text-center alert alert-warning mb-2"">
							<span class=""n-no-result-icon my-1""><i class=""fad fa-fw");
            WriteLiteral(@" fa-telescope fa-2x"" style=""--fa-secondary-color: #f39655;--fa-secondary-opacity: 1;""></i></span>
							<h5 class=""alert-heading"">No Message Types found with current filters</h5>
						</div>
					</div>
					<div class=""h-100 d-flex align-items-center justify-content-center"" ng-show=""!statistics.noId && !statistics.loaded"">
						<div class=""text-center alert alert-info mb-2"">
							<span class=""n-no-result-icon my-1""><i class=""far fa-fw fa-code-commit fa-spin fa-2x""></i></span>
							<h5 class=""alert-heading"">Loading...</h5>
						</div>
					</div>
					<canvas class=""ng-hide"" ng-show=""statistics.total > 0""");
            // The canvas id comes from ChartId, so each rendered panel has its own chart target.
            BeginWriteAttribute("id", " id=\"", 5460, "\"", 5479, 1);
#nullable restore
#line (99,24)-(99,36) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
WriteAttributeValue("", 5465, Model.ChartId, 5465, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The ng-table tbody shows only when the current page of $data has rows. Each sortable
            // value is a field path on the row item, such as MessageType.Name or Count.
            WriteLiteral(@" name=""MetricsChart""></canvas>
				</div>
			</div>

			<div class=""table-responsive"">
				<table ng-table=""tableParams"" class=""table table-hover table-sm table-sm-header-light m-0"" template-pagination=""custom-ng-table/pager.html"">
					<tbody class=""ng-hide"" ng-show=""$data.length>0"">
						<tr ng-repeat=""logPoint in $data"">
							<td data-title=""''"" ng-if=""filters.includeDeleted"" sortable=""'MessageType.IsDeleted'"" class=""table-col-deleted"">
								<span class=""badge badge-danger"" ng-show=""logPoint.MessageType.IsDeleted"" title=""This Message Type is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
								<span class=""badge badge-success"" ng-show=""!logPoint.MessageType.IsDeleted"" title=""This Message Type is available""><i class=""far fa-fw fa-check""></i> Available</span>
							</td>
							<td data-title=""'Name'"" sortable=""'MessageType.Name'"" class=""table-col-break-all"">
");
#nullable restore
#line (109,9)-(113,11) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
 // A modal link requires both the permission and OpenLinksInViewModal. The permission alone
 // produces an ordinary page link, and without the permission the name is plain text.
 if (linkMessageTypes && Model.OpenLinksInViewModal)
							{
								

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\t\t\t\t<a");
            // The href is written empty. AngularJS's anchor directive stops navigation for an
            // empty href, so only the ng-click to vm.navigate takes effect, passing the map type,
            // id and name.
            BeginWriteAttribute("href", " href=\"", 6463, "\"", 6470, 0);
            EndWriteAttribute();
            WriteLiteral(" ng-click=\"vm.navigate(MapTypeEnum.MessageType, logPoint.MessageType.MessageTypeId, logPoint.MessageType.Name)\">{{logPoint.MessageType.Name}}</a>\r\n");
#nullable restore
#line (112,13)-(116,11) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
							}
							else if (linkMessageTypes)
							{

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\t\t\t\t<a");
            // The href combines the encoded Url.Action result with a literal
            // "/{{...MessageTypeId}}" that Angular interpolates in the browser. For example, if
            // Url.Action yields /Repository/MessageType and the id is 42, the link becomes
            // /Repository/MessageType/42.
            BeginWriteAttribute("href", " href=\"", 6678, "\"", 6764, 2);
            WriteAttributeValue("", 6685, Url.Action("MessageType", "Repository"), 6685, 40, false);
#nullable restore
#line (115,96)-(115,141) 1 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
// The true flag writes this piece unencoded, so the braces reach Angular intact.
WriteAttributeValue("", 6725, "/{{logPoint.MessageType.MessageTypeId}}", 6725, 39, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">{{logPoint.MessageType.Name}}</a>\r\n");
#nullable restore
#line (116,13)-(120,11) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
							}
							else
							{

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\t\t\t\t<span>{{logPoint.MessageType.Name}}</span>\r\n");
#nullable restore
#line (119,13)-(122,11) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
							}

#line default
#line hidden
#nullable disable
            // All three retention columns pass their raw day count through the controller's
            // daysToKeep. The date columns show logDateTimeFormat, and their tooltips repeat the
            // value with its UTC offset.
            WriteLiteral(@"							</td>
							<td style=""max-width:120px; text-align:center;"" header-class=""'text-center'"" data-title=""'Days to Keep Events'"" sortable=""'MessageType.DaysToKeepEvents'"">
								{{daysToKeep(logPoint.MessageType.DaysToKeepEvents)}}
							</td>
							<td style=""max-width:120px; text-align:center;"" header-class=""'text-center'"" data-title=""'Days to Keep Context'"" sortable=""'MessageType.DaysToKeepContext'"">
								{{daysToKeep(logPoint.MessageType.DaysToKeepContext)}}
							</td>
							<td style=""max-width:120px; text-align:center;"" header-class=""'text-center'"" data-title=""'Days to Keep Bodies'"" sortable=""'MessageType.DaysToKeepBodies'"">
								{{daysToKeep(logPoint.MessageType.DaysToKeepBodies)}}
							</td>
							<td data-title=""'First Event'"" sortable=""'FirstSeen'"">
								<span ng-attr-title=""First time of an Event with this End Point for this Message Type: {{logDateTimeFormatWithUtcOffset(logPoint.FirstSeen)}}"">{{logDateTimeFormat(l");
            // The count tooltip names FirstSeen as the start of the counted period, the same value
            // shown in the First Event column.
            WriteLiteral(@"ogPoint.FirstSeen)}}</span>
							</td>
							<td data-title=""'Last Event'"" sortable=""'LastSeen'"">
								<span ng-attr-title=""Last time of an Event with this End Point for this Message Type: {{logDateTimeFormatWithUtcOffset(logPoint.LastSeen)}}"">{{logDateTimeFormat(logPoint.LastSeen)}}</span>
							</td>
							<td data-title=""'Number of Events'"" sortable=""'Count'"">
								<span ng-attr-title=""Number of Events on this End Point for this Message Type since: {{logDateTimeFormatWithUtcOffset(logPoint.FirstSeen)}}"">{{logPoint.Count}}</span>
							</td>
						</tr>
					</tbody>
				</table>
                <div class=""ng-hide p-2"" ng-show=""!statistics.noId && statistics.loaded && statistics.total === 0"">No Message Types found with current filters</div>
                <div class=""ng-hide"" ng-show=""statistics.total > 0"">
                    ");
#nullable restore
#line (139,21)-(139,137) 3 "WebClientCore/Views/Shared/Repository/EndPoints/EndPointStatisticsPartial.cshtml"
               // The pagination count for "Message Type" appears only when total > 0. The
               // no-result line above it uses the same condition as the chart's warning, so both
               // appear together.
               Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Message Type") { Margin = "m-2"}));

#line default
#line hidden
#nullable disable
            // Closes the card, the flex column and finally the controller div opened at the top.
            WriteLiteral("\r\n                </div>\r\n\t\t\t</div>\r\n\t\t</div>\r\n\t</div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected per request. It is used only for the message type permission check at the start
        /// of ExecuteAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Used only to build the MessageType action URL for the page link form.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to the page model. It serves both the IsPermitted check and every nested
        /// PartialAsync call.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.EndPointStatisticsPart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
