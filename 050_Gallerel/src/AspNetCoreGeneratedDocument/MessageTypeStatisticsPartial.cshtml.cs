/*
 * Produces the HTML for a message type's statistics panel in one forward pass. C# decides which
 * blocks are written at all, while the ng-* attributes and {{ }} bindings go out as plain text for
 * AngularJS in the browser to evaluate against messageTypeStatisticsController. ExecuteAsync first
 * derives two permission flags, canEditMessageType and linkEndPoints, and the later branches read
 * them to decide whether reset buttons, the save hint and End Point links appear. The model
 * supplies the controller's init argument and the ids of the date-range input and chart canvas,
 * which the client script needs to find those elements. Filter widgets and the pagination summary
 * come from nested partial views, each awaited so its markup lands exactly where the call sits in
 * the output.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Permissions = global::Gallerel.Libraries.Model.Config.Permissions;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Identity

#nullable disable
;
#nullable restore
#line 2 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore

#nullable disable
;
#nullable restore
#line 3 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions

#nullable disable
;
#nullable restore
#line 4 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"

#nullable disable
#nullable restore
#line 5 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts

#nullable disable
;
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"

#nullable disable
#nullable restore
#line 1 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_ViewImports.cshtml"

#line default
#line hidden
#nullable restore
#line 2 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_ViewImports.cshtml"

#line default
#line hidden
    using global::Gallerel.WebClientCore.Models.Parts.Filters;
    using global::Gallerel.WebClientCore.Models.Parts.Tables;
    using global::Gallerel.Libraries.Model.Config;
#line default
#line hidden
#nullable restore
    // The Identifier value is the view path this class answers to, so a lookup of that partial by
    // path resolves to this class.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Repository/MessageTypes/MessageTypeStatisticsPartial.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Repository_MessageTypes_MessageTypeStatisticsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.MessageTypeStatisticsPart>
    #nullable disable
    {
        #nullable restore
        /// <summary>
        /// Only its Settings is read here. They serve as the permission context handed to
        /// Html.IsPermitted when deciding whether End Point names become links.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// Used once in this view, to resolve the EndPoint action of the Repository controller as
        /// the base of each End Point link.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// Supplies PartialAsync for the nested filter and pagination views and the IsPermitted
        /// extension used for linkEndPoints.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.MessageTypeStatisticsPart> Html { get; private set; }
        #pragma warning disable 1998
        /// <summary>
        /// Writes the fragment top to bottom, and each Write or WriteLiteral appends to the output
        /// in call order, so moving a block here moves it in the page. The only awaits are the
        /// nested partial renders.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 2 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"

#nullable disable
#nullable restore
#line 1 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
// All three conditions must hold. The null test comes before the property read, so a model without
// a permission object yields false instead of throwing. For example, ShowReset true with
// PermittedCreateOrModify null gives false, and no reset button or save hint is written.
bool canEditMessageType = Model.ShowReset && Model.PermittedCreateOrModify != null && Model.PermittedCreateOrModify.IsPermittedCreateOrModify;

#line default
#line hidden
#nullable restore
#line 3 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
 // Evaluated once before any output, so the End Point name cell in every table row uses the same
 // decision. It is independent of canEditMessageType.
 bool linkEndPoints = Html.IsPermitted(Permissions.PermissionObjectTypes.EndPoint, _scopedSettings.Settings);

#line default
#line hidden
#nullable disable
            WriteLiteral("<div ng-controller=\"messageTypeStatisticsController\"");
            // The attribute is written in three pieces, as the last argument says: the literal
            // init(', the model value, and the literal '). The result is ng-init="init('value')",
            // so the controller's init receives NgModel as a string, not as a scope expression.
            BeginWriteAttribute("ng-init", " ng-init=\"", 451, "\"", 483, 3);
            WriteAttributeValue("", 461, "init(\'", 461, 6, true);
#nullable restore
#line 5 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
// Passing false marks this piece as a runtime value rather than a literal, so it is HTML-encoded
// before output.
WriteAttributeValue("", 467, Model.NgModel, 467, 14, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 481, "\')", 481, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    <div class=\"d-flex\" style=\"flex-direction: column;\">\r\n");
#nullable restore
#line 7 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
         // When ShowInformation is false, the whole collapsible Information card is left out,
         // including both reset buttons and the save hint, whatever canEditMessageType says.
         if (Model.ShowInformation)
        {

#line default
#line hidden
#nullable disable
            // The card body starts collapsed (class collapse, aria-expanded false) and opens
            // through the data-toggle link whose href matches the body's id. Bindings resolve in
            // the browser: formatEventDate gets EventCount alongside each date, and EventCount ||
            // 0 shows 0 when the count is missing. Max Body Size is shown through formatUnit in
            // bytes to one decimal, with the exact byte count in the hover title.
            WriteLiteral(@"        <div class=""card mb-3"">
            <div class=""card-header"">
                <a data-toggle=""collapse""
                   href=""#messageTypeStatisticsInformation""
                   class=""collapsed""
                   aria-expanded=""false""
                   aria-controls=""messageTypeStatisticsInformation"">
                    <i class=""fas fa-fw fa-info""></i> Information
                    <div class=""accordion-icon""><i class=""accordion-close fas fa-fw fa-chevron-right""></i><i class=""accordion-open fas fa-fw fa-chevron-down""></i></div>
                </a>
            </div>
            <div class=""collapse"" id=""messageTypeStatisticsInformation"">
            <div class=""card-body"">
                <div class=""row"">
                    <div class=""col-12 col-md-6 col-xl-4 mb-3"">
                        <div class=""text-black-50"">
                            <i class=""far fa-fw fa-calendar-star""></i>
                            <span class=""informationa" +
"l-alt-title\" title=\"First time" +
" an Event with this Message Type was seen\">First Event</span>\r\n                        </div>\r\n                        <div class=\"repository-item-other\">\r\n                            <strong class=\"informational-alt-title\" ng-attr-title=\"{{logDateTimeFormatWithUtcOffset(messageType.EventFirstSeen)}}\">{{formatEventDate(messageType.EventFirstSeen, messageType.EventCount)}}</strong>\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"col-12 col-md-6 col-xl-4 mb-3\">\r\n                        <div class=\"text-black-50\">\r\n                            <i class=\"far fa-fw fa-calendar-check\"></i>\r\n                            <span class=\"informational-alt-title\" title=\"Last time an Event with this Message Type was seen\">Last Event</span>\r\n                        </div>\r\n                        <div class=\"repository-item-other\">\r\n                            <strong class=\"informational-alt-title\" ng-attr-title=\"{{logDateTimeFormatWithUtcOffset(messageType.EventLastSeen)}}\">{{for" +
"matEventDate(messageType.EventLastSeen, messageType.EventCount)}}</strong>\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"col-12 col-md-6 col-xl-4 mb-3\">\r\n                        <div class=\"text-black-50\">\r\n                            <i class=\"far fa-fw fa-envelope-open-text\"></i>\r\n                            <span class=\"informational-alt-title\" title=\"Number of Events with this Message Type since the first Event\">Number of Events</span>\r\n                        </div>\r\n                        <div class=\"repository-item-other\">\r\n                            <strong>{{messageType.EventCount || 0}}</strong>\r\n                        </div>\r\n                    </div>\r\n\r\n                    <div class=\"col-12 col-md-6 col-xl-4 mb-3\">\r\n                        <div class=\"text-black-50\">\r\n                            <i class=\"far fa-fw fa-file-code\"></i>\r\n                            <span class=\"informational-alt-title\" title=\"The size of the largest primary body eve" +
"r seen for a Log Event of this Message Type, since forever. Only the primary body is measured, any additional bodies on the Log Event are ignored.\">Max Body Size</span>\r\n                        </div>\r\n                        <div class=\"repository-item-other\">\r\n                            <strong class=\"informational-alt-title\" ng-attr-title=\"{{messageType.MaxSeenSize}} bytes\">\r\n                                {{messageType.MaxSeenSize | formatUnit:{unit:\"B\",numberOfDecimals:1} }}\r\n                            </strong>\r\n                        </div>\r\n");
#nullable restore
#line 56 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                         // The reset button is written only for users who pass canEditMessageType;
                         // for everyone else the Max Body Size cell is display-only.
                         if (canEditMessageType)
                        {

#line default
#line hidden
#nullable disable
            // ng-disabled uses strict === 0, so the button greys out only when MaxSeenSize is the
            // number 0; an undefined value leaves it enabled. The click calls resetMaxSeenSize on
            // the scope.
            WriteLiteral("                            <button type=\"button\" class=\"btn btn-secondary btn-sm mt-2\"\r\n                                    ng-disabled=\"messageType.MaxSeenSize === 0\"\r\n                                    ng-click=\"resetMaxSeenSize()\"\r\n                                    title=\"Reset Max Body Size back to 0\">\r\n                                <i class=\"far fa-fw fa-arrows-repeat\"></i> Reset\r\n                            </button>\r\n");
#nullable restore
#line 62 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                        }

#line default
#line hidden
#nullable disable
            // Exactly one of the plain value and the red badge is visible, switched by
            // MaxSeenRecentSizeExceedsLimit, and both format MaxSeenRecentSize the same way. The
            // badge carries ng-hide in its markup so it stays hidden before AngularJS first
            // evaluates ng-show. The recorded date line appears only when MaxSeenRecentDate is
            // truthy.
            WriteLiteral("                    </div>\r\n                    <div class=\"col-12 col-md-6 col-xl-4 mb-3\">\r\n                        <div class=\"text-black-50\">\r\n                            <i class=\"far fa-fw fa-file-code\"></i>\r\n                            <span class=\"informational-alt-title\" title=\"The size of the largest primary body seen for this Message Type within the \'Days to keep Bodies\' retention window. Once the Log Event behind the value ages past that window the value falls back to 0 and starts over from the next Log Event. When Bodies are never removed this is the same as Max Body Size.\">Max Recent Body Size</span>\r\n                        </div>\r\n                        <div class=\"repository-item-other\">\r\n                            <strong class=\"informational-alt-title\" ng-show=\"!messageType.MaxSeenRecentSizeExceedsLimit\"\r\n                                    ng-attr-title=\"{{messageType.MaxSeenRecentSize}} bytes\">\r\n                                {{messageType.MaxSeenRecentSize | formatUnit:{unit:\"B\",number" +
"OfDecimals:1} }}\r\n                            </strong>\r\n                            <span class=\"badge badge-danger ng-hide\" ng-show=\"messageType.MaxSeenRecentSizeExceedsLimit\"\r\n                                  ng-attr-title=\"A body of {{messageType.MaxSeenRecentSize}} bytes was seen for this Message Type, which is larger than the System Parameter \'MessageProcessingMaxBodySize\' allows. Logging Service cannot process Log Events with a body this large, they get Processing State Error and are never indexed.\">\r\n                                <i class=\"fas fa-fw fa-triangle-exclamation\"></i>\r\n                                {{messageType.MaxSeenRecentSize | formatUnit:{unit:\"B\",numberOfDecimals:1} }}\r\n                            </span>\r\n                            <span class=\"text-black-50 small\" ng-show=\"messageType.MaxSeenRecentDate\">\r\n                                recorded {{logDateTimeFormat(messageType.MaxSeenRecentDate)}}\r\n               " +
"             </span>\r\n                        </div>\r\n");
#nullable restore
#line 76 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                         // Same gate as the Max Body Size reset, so either both reset buttons
                         // appear or neither does.
                         if (canEditMessageType)
                        {

#line default
#line hidden
#nullable disable
            // Disabled only while MaxSeenRecentSize is exactly 0. The click calls
            // resetMaxSeenRecentSize on the scope.
            WriteLiteral("                            <button type=\"button\" class=\"btn btn-secondary btn-sm mt-2\"\r\n                                    ng-disabled=\"messageType.MaxSeenRecentSize === 0\"\r\n                                    ng-click=\"resetMaxSeenRecentSize()\"\r\n                                    title=\"Reset Max Recent Body Size back to 0\">\r\n                                <i class=\"far fa-fw fa-arrows-repeat\"></i> Reset\r\n                            </button>\r\n");
#nullable restore
#line 81 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </div>\r\n                </div>\r\n");
#nullable restore
#line 84 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                 // Tied to the same flag as the buttons, so the Save hint shows exactly when the
                 // reset buttons are present.
                 if (canEditMessageType)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"small text-black-50\"><i class=\"far fa-fw fa-circle-info\"></i> A reset takes effect when you press Save.</div>\r\n");
#nullable restore
#line 87 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                }

#line default
#line hidden
#nullable disable
            // Closes the card body, the collapse wrapper and the Information card, in that order,
            // still inside the ShowInformation branch.
            WriteLiteral("            </div>\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line 91 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
        }

#line default
#line hidden
#nullable disable
            // Always written, whether or not the Information card was. ng-form names the filter
            // block statisticsFilterForm, which is how the date error message below reaches
            // statisticsFilterForm.dateFromTo.
            WriteLiteral(@"
        <div class=""card"">
            <div class=""n-filter-container bg-dark"" ng-form=""statisticsFilterForm"">
                <div class=""n-filter-bar"">
                    <div class=""n-filter-grid"">
                    <div class=""n-filter-item n-filter-text"">
                        ");
#nullable restore
#line 96 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                   // Every filter partial here gets NgModel "filters", so their inputs all bind
                   // into the one scope object.
                   Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart { NgModel = "filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n                    <div class=\"n-filter-item\">\r\n                        ");
#nullable restore
#line 99 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                   // SelectDirector and IconHelper name scope members by string. directionHelper
                   // is the same object whose getIcon draws the direction column in the table.
                   Write(await Html.PartialAsync("Parts/Filters/Direction", new DirectionPart { NgModel = "filters", SelectDirector = "selectDirectorDirections", IconHelper = "directionHelper" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </div>\r\n                    <div class=\"n-filter-item\">\r\n                        <div class=\"flowSearchDateTimeContainer\">\r\n                            <div class=\"input-group\">\r\n                                <div class=\"input-group-prepend\"><button class=\"btn btn-secondary\" ng-click=\"showDatePicker()\"><i class=\"far fa-calendar-days\"></i></button></div>\r\n                                <input type=\"text\"");
            // The id comes from DateRangePickerId so the client script can attach its date picker
            // to this input. The button beside it calls showDatePicker.
            BeginWriteAttribute("id", " id=\"", 8985, "\"", 9014, 1);
#nullable restore
#line 103 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
WriteAttributeValue("", 8990, Model.DateRangePickerId, 8990, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // im-date-valid set to 'range' produces the imDateValid error on the dateFromTo field,
            // and the feedback message below checks that error.
            WriteLiteral(" class=\"form-control\" name=\"dateFromTo\" ng-model=\"filters.dateFromTo\" placeholder=\"From Date Time - To Date Time\" im-date-valid=\"\'range\'\"");
            BeginWriteAttribute("value", " value=\"", 9152, "\"", 9160, 0);
            EndWriteAttribute();
            WriteLiteral(" autocomplete=\"off\">\r\n                            </div>\r\n                            <div class=\"small text-white-50\">Example: ");
#nullable restore
#line 105 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                                                                 // The server's current year is written into both
                                                                 // halves of the example, so the hint reads
                                                                 // year-05-17 10:10:00 - year-05-17 13:37:00 with the
                                                                 // year always current.
                                                                 Write(DateTime.Now.Year);

#line default
#line hidden
#nullable disable
            WriteLiteral("-05-17 10:10:00 - ");
#nullable restore
#line 105 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                                                                                                     Write(DateTime.Now.Year);

#line default
#line hidden
#nullable disable
            // The message appears only after the user has edited the field and it fails
            // imDateValid. d-block overrides Bootstrap's hidden default for invalid-feedback, and
            // ng-hide keeps it out of sight until AngularJS runs.
            WriteLiteral("-05-17 13:37:00</div>\r\n                            <div class=\"invalid-feedback d-block ng-hide\" ng-show=\"statisticsFilterForm.dateFromTo.$dirty && statisticsFilterForm.dateFromTo.$error.imDateValid\">\r\n                                Date From and To is not valid\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"n-filter-item n-filter-auto\">\r\n                        ");
#nullable restore
#line 111 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                   // Renders the include-deleted toggle with DisplayName "End Points". The table's
                   // Deleted/Available column is added only when filters.includeDeleted is truthy.
                   Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart { NgModel = "filters", DisplayName = "End Points" }));

#line default
#line hidden
#nullable disable
            // The 300px chart box holds overlays chosen by ng-show. The unsaved, loading and
            // no-result blocks exclude one another through noId and loaded, and the canvas shows
            // whenever total is above 0. Only the loading block lacks the ng-hide class, so it is
            // what shows before AngularJS starts. For instance, noId false, loaded true and total
            // 0 shows only the warning.
            WriteLiteral("\r\n                    </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n\r\n            <div class=\"card-header\">\r\n                Number of events per End Point\r\n            </div>\r\n            <div class=\"card-body p-1\">\r\n                <div style=\"height:300px;\">\r\n                    <div class=\"ng-hide h-100 d-flex align-items-center justify-content-center\" ng-show=\"statistics.noId\">\r\n                        <div class=\"text-center alert alert-info mb-2\">\r\n                            <span class=\"n-no-result-icon my-1\"><i class=\"far fa-fw fa-chart-bar fa-2x\"></i></span>\r\n                            <h5 class=\"alert-heading\">Statistics are available once the Message Type has been saved</h5>\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"ng-hide h-100 d-flex align-items-center justify-content-center\" ng-show=\"!statistics.noId && statistics.loaded && statistics.total === 0\">\r\n                        <div class=\"text-center alert alert" +
"-warning mb-2\">\r\n                            <span class=\"n-no-result-icon my-1\"><i class=\"fad fa-fw fa-telescope fa-2x\" style=\"--fa-secondary-color: #f39655;--fa-secondary-opacity: 1;\"></i></span>\r\n                            <h5 class=\"alert-heading\">No End Points found with current filters</h5>\r\n                        </div>\r\n                    </div>\r\n\t\t\t\t\t<div class=\"h-100 d-flex align-items-center justify-content-center\" ng-show=\"!statistics.noId && !statistics.loaded\">\r\n\t\t\t\t\t\t<div class=\"text-center alert alert-info mb-2\">\r\n\t\t\t\t\t\t\t<span class=\"n-no-result-icon my-1\"><i class=\"far fa-fw fa-code-commit fa-spin fa-2x\"></i></span>\r\n\t\t\t\t\t\t\t<h5 class=\"alert-heading\">Loading...</h5>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t</div>\r\n                    <canvas class=\"ng-hide\" ng-show=\"statistics.total > 0\"");
            BeginWriteAttribute("id", " id=\"", 11793, "\"", 11812, 1);
#nullable restore
#line 132 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
// ChartId gives the canvas its id so the chart script can find it and draw into it.
WriteAttributeValue("", 11798, Model.ChartId, 11798, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // ng-table drives the rows from tableParams and renders paging with the
            // custom-ng-table/pager.html template, and the body stays hidden while $data is empty.
            // Each sortable value is the property path on a row that sorting uses, such as
            // EndPoint.Name.
            WriteLiteral(@" name=""MetricsChart""></canvas>
                </div>
            </div>

            <div class=""table-responsive"">
                <table ng-table=""tableParams"" class=""table table-hover table-sm table-sm-header-light m-0"" template-pagination=""custom-ng-table/pager.html"">
                    <tbody class=""ng-hide"" ng-show=""$data.length>0"">
                        <tr ng-repeat=""logPoint in $data"">
                            <td data-title=""''"" ng-if=""filters.includeDeleted"" sortable=""'EndPoint.IsDeleted'"" class=""table-col-deleted"">
                                <span class=""badge badge-danger"" ng-show=""logPoint.EndPoint.IsDeleted"" title=""This End Point is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                                <span class=""badge badge-success"" ng-show=""!logPoint.EndPoint.IsDeleted"" title=""This End Point is available""><i class=""far fa-fw fa-check""></i> Available</span>
                            </td>
        " +
                    "                    <td class=\"table-col-direction\" header-class=\"\'table-col-direction\'\" sortable=\"\'EndPoint.DirectionId\'\">\r\n                                <div><span ng-bind-html=\"directionHelper.getIcon(logPoint.EndPoint.DirectionId)\"></span></div>\r\n                            </td>\r\n                            <td data-title=\"\'Name\'\" sortable=\"\'EndPoint.Name\'\" class=\"table-col-break-all\">\r\n");
#nullable restore
#line 142 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                                 // There are three outcomes. With permission and
                                 // OpenLinksInViewModal, the name is an in-page link handled by
                                 // vm.navigate. With permission alone, it is a normal URL. Without
                                 // permission it is plain text, even if OpenLinksInViewModal is
                                 // set.
                                 if (linkEndPoints && Model.OpenLinksInViewModal)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <a");
            BeginWriteAttribute("href", " href=\"", 13335, "\"", 13342, 0);
            EndWriteAttribute();
            // Navigation goes through vm.navigate with MapTypeEnum.EndPoint, the End Point id and
            // its name.
            WriteLiteral(" ng-click=\"vm.navigate(MapTypeEnum.EndPoint, logPoint.EndPoint.EndPointId, logPoint.EndPoint.Name)\">{{logPoint.EndPoint.Name}}</a>\r\n");
#nullable restore
#line 144 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                                }
                                else if (linkEndPoints)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <a");
            BeginWriteAttribute("href", " href=\"", 13607, "\"", 13684, 2);
            // The href is built in two pieces: the server-resolved URL of the EndPoint action,
            // then /{{logPoint.EndPoint.EndPointId}}, which AngularJS fills in per row. With an id
            // of 42 the link ends in /42.
            WriteAttributeValue("", 13614, 
#nullable restore
#line 146 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                                                              Url.Action("EndPoint", "Repository")

#line default
#line hidden
#nullable disable
            , 13614, 37, false);
            WriteAttributeValue("", 13651, "/{{logPoint.EndPoint.EndPointId}}", 13651, 33, true);
            EndWriteAttribute();
            WriteLiteral(">{{logPoint.EndPoint.Name}}</a>\r\n");
#nullable restore
#line 147 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                                }
                                else
                                {

#line default
#line hidden
#nullable disable
            // Without permission the name is still shown, just not clickable.
            WriteLiteral("                                    <span>{{logPoint.EndPoint.Name}}</span>\r\n");
#nullable restore
#line 150 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable
            // The remaining columns read fields of each row: URI, type and agent names, first and
            // last seen, and Count. Dates display with logDateTimeFormat and repeat with their UTC
            // offset in the hover title.
            WriteLiteral("                            </td>\r\n                            <td data-title=\"\'URI\'\" sortable=\"\'EndPoint.URI\'\" class=\"table-col-break-all\">\r\n                                {{logPoint.EndPoint.URI}}\r\n                            </td>\r\n                            <td data-title=\"\'End Point Type\'\" sortable=\"\'EndPoint.EndPointTypeId\'\">\r\n                                {{logPoint.EndPoint.EndPointType.Name}}\r\n                            </td>\r\n                            <td data-title=\"\'Log Agent\'\" sortable=\"\'EndPoint.LogAgentId\'\">\r\n                                {{logPoint.EndPoint.LogAgent.Name}}\r\n                            </td>\r\n                            <td data-title=\"\'First Event\'\" sortable=\"\'FirstSeen\'\">\r\n                                <span ng-attr-title=\"First time an Event with this Message Type was seen on this End Point: {{logDateTimeFormatWithUtcOffset(logPoint.FirstSeen)}}\">{{logDateTimeFormat(logPoint.FirstSeen)}}</span>\r\n                            </td>\r\n                            <td da");
            WriteLiteral("ta-title=\"\'Last Event\'\" sortable=\"\'LastSeen\'\">\r\n                                <span ng-attr-title=\"Last time an Event with this Message Type was seen on this End Point: {{logDateTimeFormatWithUtcOffset(logPoint.LastSeen)}}\">{{logDateTimeFormat(logPoint.LastSeen)}}</span>\r\n                            </td>\r\n                            <td data-title=\"\'Number of Events\'\" sortable=\"\'Count\'\">\r\n                                <span ng-attr-title=\"Number of Events with this Message Type on this End Point since: {{logDateTimeFormatWithUtcOffset(logPoint.FirstSeen)}}\">{{logPoint.Count}}</span>\r\n                            </td>\r\n                        </tr>\r\n                    </tbody>\r\n                </table>\r\n                <div class=\"ng-hide p-2\" ng-show=\"!statistics.noId && statistics.loaded && statistics.total === 0\">No End Points found with current filters</div>\r\n                <div class=\"ng-hide\" ng-show=\"statistics.total > 0\">\r\n             " +
"       ");
#nullable restore
#line 172 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\MessageTypes\MessageTypeStatisticsPartial.cshtml"
               // Wrapped in a div shown only when total is above 0. The count partial gets the
               // entity name "End Point" and Margin m-2.
               Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("End Point") { Margin = "m-2" }));

#line default
#line hidden
#nullable disable
            // Closes the card, the column container and the controller root div opened at the
            // start of the output.
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
