/*
 * Renders the landscape status pop-up as HTML for an AngularJS client. The server writes fixed
 * markup, two nested modals (metrics and remote actions) and the filter, panel and paging
 * partials. Most of the content, such as rows, menu entries and counts, is left as Angular
 * bindings that integrationLandscapeStatusModalController fills in the browser. ExecuteAsync
 * writes everything in document order, so the nested modals land inside the controller's element
 * and share its scope. The model supplies the modal id and the name of the client-side manager
 * object. The ViewBag administrator flag is used twice: it is passed to the client in ng-init, and
 * the server uses it to decide whether the admin links are written at all.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using global::System.Collections;
    using global::System.ComponentModel;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Globalization;
    using global::System.Linq.Expressions;
    using global::System.Threading;
    using Gallerel;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    #nullable restore
#line (2,1)-(2,38) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
using Gallerel.Libraries.Authorization.Policies; 

#line default
#line hidden
#nullable disable
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using global::System.Threading.Tasks;
    #nullable restore
#line (5,1)-(5,27) "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (6,1)-(6,31) "/_ViewImports.cshtml"
using Gallerel.Libraries.Authorization;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (8,1)-(8,52) "/_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (9,1)-(9,54) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (10,1)-(10,49) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (11,1)-(11,48) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (12,1)-(12,50) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (13,1)-(13,49) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (14,1)-(14,58) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (15,1)-(15,45) "/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (16,1)-(16,46) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (17,1)-(17,57) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (18,1)-(18,53) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (19,1)-(19,45) "/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (20,1)-(20,51) "/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (21,1)-(21,56) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (22,1)-(22,53) "/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (23,1)-(23,48) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (24,1)-(24,58) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (25,1)-(25,49) "/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
    #nullable restore
#line (26,1)-(26,52) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line (27,1)-(27,53) "/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Ties this page class to its view path, so the view engine resolves that path to this type.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_Repository_LandscapeStatusModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<StandardViewModal>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole modal in one top-to-bottom pass, and every Write and WriteLiteral
        /// appends. The order of calls is therefore the order of the HTML, and moving a block moves
        /// it in the page. Each PartialAsync is awaited and fully rendered before the next write,
        /// so output from partials stays in sequence with the literals around it.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The outer div binds everything below to integrationLandscapeStatusModalController,
            // including both nested modals written next. The scope names used further down
            // (metricsManager, remoteActionManager, tableData, rs, filters, sortBy, sortByClass,
            // loadActions) must therefore exist on that controller's scope.
            WriteLiteral("\r\n<div ng-controller=\"integrationLandscapeStatusModalController\">\r\n");
            // Indentation before the first nested modal; literal text is written as it stands,
            // with no encoding.
            WriteLiteral("    ");
            #line hidden
#line (31,1)-(33,101) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"

// Nested metrics modal, opened from the METRICS entries of each row's menu through metricsManager.
// Its ids derive from the parent's: with ModalId "landscape" the id is "landscape_ResourceMetrics"
// and the label id is "landscape_resourceMetrics". The title holds an Angular interpolation
// evaluated in the browser, and Icon is given as an HTML string.
Write(await Html.PartialAsync("Modals/ResourceMetricsModal", new MonitoringAgentModal
{
    ModalId = Model.ModalId + "_ResourceMetrics",
    AriaLabelledBy = Model.ModalId + "_resourceMetrics",
    Title = "Metrics for '{{manager.resource.Name}}'",
    JSManager = "metricsManager",
    NgModel = "manager.resource",
    Icon = "<i class=\"far fa-fw fa-fw fa-chart-user\"></i>"
})
);

#line default
#line hidden
#nullable disable

#nullable restore
#line (32,1)-(47,146) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
// Line break between the two nested modals, written verbatim.
WriteLiteral("\r\n");
WriteLiteral("    ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (36,1)-(38,2) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
// Nested remote-action modal driven by remoteActionManager, the same object the CONTROL CENTER
// menu items call with executeAction(resource, action). With ModalId "landscape" its id is
// "landscape_RemoteAction". Its title is whatever the client holds in manager.title.
Write(await Html.PartialAsync("Modals/RemoteActionModal", new MonitoringAgentModal
{
    ModalId = Model.ModalId + "_RemoteAction",
    AriaLabelledBy = Model.ModalId + "_remoteAction",
    Title = "{{manager.title}}",
    JSManager = "remoteActionManager",
    NgModel = "manager.resource"
})
);

#line default
#line hidden
#nullable disable

#nullable restore
#line (38,2)-(72,95) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
// Opens the main modal element; its attributes are written piece by piece below because several of
// them contain model values.
WriteLiteral("\r\n\r\n    <div class=\"modal\"");

#line default
#line hidden
#nullable disable

            // Begins the id attribute. The last argument, 1, is the number of WriteAttributeValue
            // calls that follow before EndWriteAttribute; the other numbers are positions and
            // lengths Razor keeps for the attribute.
            BeginWriteAttribute("id", " id=\"", 1258, "\"", 1277, 1);
#nullable restore
#line (72,28)-(72,41) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
// ModalId is written as a non-literal value (last argument false), so it is HTML-encoded. The same
// value is the modal key in ng-init and the prefix of both nested modal ids, so all of these move
// together when it changes.
WriteAttributeValue("", 1263, Model.ModalId, 1263, 14, false);

#line default
#line hidden
#nullable disable
            // Writes the closing quote of the id attribute; each BeginWriteAttribute is paired
            // with one of these.
            EndWriteAttribute();
            // Builds ng-init from eight parts, matching the count argument, alternating model
            // values with fixed text. With JSManager "mgr" and ModalId "landscape" it reads
            // mgr.setModal(init('landscape',mgr,…)); where the last argument is JsonTrueFalse's
            // output for the administrator flag. The client manager thus receives its modal id,
            // itself and the admin state when the element starts up.
            BeginWriteAttribute("ng-init", " \r\n        ng-init=\"", 1278, "\"", 1437, 8);
            // JSManager appears twice, as the receiver of setModal and as the second argument to
            // init, so it must be a valid scope expression.
            WriteAttributeValue("", 1298, Model.JSManager, 1298, 18, false);
            // Literal fragments (last argument true) are written unchanged; the quote opened here
            // and the one that follows make ModalId a string argument to init.
            WriteAttributeValue("", 1316, ".setModal(init('", 1316, 16, true);
            WriteAttributeValue("", 1332, Model.ModalId, 1332, 16, false);
            WriteAttributeValue("", 1348, "',", 1348, 2, true);
            WriteAttributeValue("", 1350, Model.JSManager, 1350, 18, false);
            WriteAttributeValue("", 1368, ",", 1368, 1, true);
            // ViewBag is dynamic, so the flag is cast to object first, because extension methods
            // such as JsonTrueFalse cannot be bound on a dynamic argument. The same ViewBag entry
            // also drives the server-side admin block further down.
            WriteAttributeValue("", 1369, Html.JsonTrueFalse((object)ViewBag.currentUserIsAdministrator), 1369, 65, false);
            // Closes the init and setModal calls and ends the Angular statement.
            WriteAttributeValue("", 1434, "));", 1434, 3, true);
            EndWriteAttribute();
            // ng-class switches between full-screen and normal layout from modal.isMaximized, a
            // value kept on the client. tabindex -1 lets the modal element take focus without
            // joining the tab order.
            WriteLiteral(" \r\n        ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\"\r\n        tabindex=\"-1\"");

            // aria-labelledby also takes its single value part from ModalId.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 1567, "\"", 1599, 1);
#nullable restore
#line (75,39)-(75,52) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
// Encoded like the id above.
WriteAttributeValue("", 1585, Model.ModalId, 1585, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Opens the extra-large dialog and its content box, into which the header partial is
            // written next.
            WriteLiteral(" >\r\n        <div class=\"modal-dialog modal-xl\">\r\n            <div class=\"modal-content\">\r\n                ");
#nullable restore
#line (78,17)-(78,80) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
           // The header partial receives the same StandardViewModal instance this page renders.
           Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            // Starts the dark filter strip with four responsive columns: full width on phones, two
            // per row from small screens and four from large. Top margins apply only where columns
            // stack, which is why the first column has none and the later ones drop theirs at sm
            // or lg.
            WriteLiteral(@"

                <div class=""modal-body"">
                    <div class=""card card-body p-0"">
                        <div class=""p-3 bg-dark"">
                            <div class=""row"">
                                <div class=""col-12 col-sm-6 col-lg-3"">
                                    ");
#nullable restore
#line (84,38)-(84,103) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
                               // All four filter parts bind to the single client object "filters",
                               // so their choices land on one shared object.
                               Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart{NgModel = "filters"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </div>\r\n                                <div class=\"col-12 col-sm-6 col-lg-3 mt-2 mt-sm-0\">\r\n                                    ");
#nullable restore
#line (87,38)-(87,119) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
                               // Each dropdown filter is given a distinct SelectDirector name for
                               // the client side; the agent filter uses
                               // selectDirectorMonitorAgents.
                               Write(await Html.PartialAsync("Parts/Filters/MonitorAgent", new MonitorAgentPart{NgModel = "filters", SelectDirector = "selectDirectorMonitorAgents"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </div>\r\n                                <div class=\"col-12 col-sm-6 col-lg-3 mt-2 mt-lg-0\">\r\n                                    ");
#nullable restore
#line (90,38)-(90,122) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
                               // Category and application filters set ShowMonitorAgent to true;
                               // the agent filter has no such option.
                               Write(await Html.PartialAsync("Parts/Filters/Category", new CategoryPart{NgModel = "filters", SelectDirector = "selectDirectorCategories", ShowMonitorAgent = true}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </div>\r\n                                <div class=\"col-12 col-sm-6 col-lg-3 mt-2 mt-lg-0\">\r\n                                    ");
#nullable restore
#line (93,38)-(93,128) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
                               // Same pattern as the category filter, with its own director name.
                               Write(await Html.PartialAsync("Parts/Filters/Application", new ApplicationPart{NgModel = "filters", SelectDirector = "selectDirectorApplications", ShowMonitorAgent = true}));

#line default
#line hidden
#nullable disable
            // Closes the filter strip; the API message panel and the table follow in the card
            // body.
            WriteLiteral("\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                        ");
#nullable restore
#line (97,25)-(97,120) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
                   // The message panel is bound to the client object tableData and to
                   // numberOfResources. That count also decides below whether the table shows
                   // (above 0) or the empty-state card shows (0).
                   Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel{JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfResources"}));

#line default
#line hidden
#nullable disable
            // The table stays hidden until numberOfResources is above 0, and ng-table drives it
            // through tableParams with a custom pager template. Each sortable header calls sortBy
            // with a field name and takes its CSS class from sortByClass for the same name. That
            // name has to match the sortable attribute of the column's cell, for example
            // 'StatusCode'.
            WriteLiteral("\r\n\r\n                        <div class=\"table-responsive ng-hide\" ng-show=\"numberOfResources > 0\">\r\n                            <table ng-table=\"tableParams\" class=\"table table-striped table-hover table-sm table-sm-header-light table-monitor-status\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                <thead class=\"thead-light\">\r\n                                    <tr>\r\n                                        <th class=\"table-col-status-code sortable\" \r\n                                            ng-class=\"sortByClass(\'StatusCode\')\" \r\n                                            ng-click=\"sortBy(\'StatusCode\')\" title=\"Sort by Status code\">\r\n                                            <div class=\"sort-indicator\">&nbsp;</div>\r\n                                        </th>\r\n                                        <th class=\"table-col-status-code sortable\" \r\n                                            ng-class=\"sortByClass(\'AutoHealingState\')\" \r\n                                            ");
            // The auto-healing header and its body cell use the same ng-if on
            // numberOfAutoHealings, so both appear or vanish together and the columns stay
            // aligned. With 0 auto-healings the table has one column fewer.
            WriteLiteral(@"ng-click=""sortBy('AutoHealingState')"" 
                                            title=""Sort by auto-healing state""
                                            ng-if=""numberOfAutoHealings > 0"">
                                            <div class=""sort-indicator"">&nbsp;</div>
                                        </th>
                                        <th class=""text-left sortable"" ng-class=""sortByClass('Name')"" ng-click=""sortBy('Name')"" title=""Sort by Name"">
                                            <div class=""sort-indicator"">Name</div>
                                        </th>
                                        <th class=""text-left sortable"" ng-class=""sortByClass('MonitorAgentId')"" ng-click=""sortBy('MonitorAgentId')"" title=""Sort by Monitor Agent"">
                                            <div class=""sort-indicator"">Monitor Agent</div>
                                        </th>
                                        <th class=""text-left sortable"" ng-class");
            // Rows are keyed by ResourceId, so AngularJS reuses row elements on re-sort or
            // refresh; two resources with the same id make ng-repeat raise a duplicates error. The
            // row colour comes from the virtual status code computed by the client helper. Name
            // renders twice, one span from large screens up and one with long-word breaking below
            // that. The agent tooltip adds environment, type, version and server, showing
            // Unknown/Old for a null AgentType, and Category and Application cells stay empty when
            // null.
            WriteLiteral(@"=""sortByClass('CategoryId')"" ng-click=""sortBy('CategoryId')"" title=""Sort by Category"">
                                            <div class=""sort-indicator"">Category</div>
                                        </th>
                                        <th class=""text-left sortable"" ng-class=""sortByClass('ApplicationId')"" ng-click=""sortBy('ApplicationId')"" title=""Sort by Application"">
                                            <div class=""sort-indicator"">Application</div>
                                        </th>
										<th class=""text-left sortable"" ng-class=""sortByClass('LogText')"" ng-click=""sortBy('LogText')"" title=""Sort by Log Text"">
											<div class=""sort-indicator"">Log Text</div>
										</th>


                                        <th></th> <!-- action -->
                                    </tr>
                                </thead>
                                <tbody>
                                    <tr ng-repeat=""resource in $data track by resource.ResourceId"" ng-class=""statusCodeHelper.getBackgroundClass(statusCodeHelper.getVirtualStatusCode(resource))"">
                                        <td data-title=""''"" sortable=""'StatusCode'"" class=""table-col-status-code"">
                                            <div ng-bind-html=""statusCodeHelper.getStatusIcon(resource)""></div>
                                        </td>
                                        <td data-title=""''"" sortable=""'AutoHealingState'"" 
                                            class=""table-col-status-code"" ng-if=""numberOfAutoHealings > 0"">
                                            <div ng-bind-html=""statusCodeHelper.getAutoHealingIcon(resource)""></div>
                                        </td>
                                        <td data-title=""'Name'"" sortable=""'Name'"">
                                            <span class=""d-none d-lg-table-cell table-col-break-word"" n-href-not-empty=""{href:resource.WebSite}"" title=""{{resource.Description}}"">{{resource.Name}}</span>
                                            <span class=""d-table-cell d-lg-none"" n-href-not-empty=""{href:resource.WebSite}"" title=""{{resource.Description}}"" valrito-long-words valrito-text=""{{resource.Name}}""></span>
                                        </td>
                                        <td data-title=""'Monitoring Agent'"" sortable=""'MonitorAgentId'"">
                                            <span n-href-not-empty=""{href:resource.MonitorAgent.WebSite}"" title=""{{resource.MonitorAgent.Description}}{{'\r\n\r\n--------------\r\nEnvironment: ' + resource.MonitorAgent.Environment + '\r\nAgent Type: ' + (resource.MonitorAgent.AgentType==null?'Unknown/Old':resource.MonitorAgent.AgentType) + '\r\nVersion: ' + resource.MonitorAgent.Version + '\r\nServer: ' + resource.MonitorAgent.Server}}"">
                                                {{resource.MonitorAgent.Name}}
                                            </span>
                                        </td>
                                        <td data-title=""'Category'"" sortable=""'CategoryId'"">
                                            <span ng-if=""resource.Category != null"">
                                                <span n-href-not-empty=""{href:resource.Category.WebSite}"" title=""{{resource.Category.Description}}"">
                                                    {{resource.Category.Name}}
                                                </span>
                                            </span>
                                        </td>
                                        <td data-title=""'Application'"" sortable=""'ApplicationId'"">
                                            <span ng-if=""resource.Application != null"">
                                                <span n-href-not-empty=""{href:resource.Application.WebSite}"" title=""{{resource.Application.Description}}"">
                                                    {{resource.Application.Name}}
                                                </span>
                                            </span>
                                        </td>
										<td data-title=""'Log Text'"" sortable=""'LogText'"">
											<div valrito-read-more valrito-text=""{{resource.LogText}}""></div>
										</td>
                                        <td>
                                            <div class=""d-flex w-100 justify-content-end"">
                                                ");
#nullable restore
#line (162,48)-(162,159) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
                                           // The article badge receives Angular expression
                                           // strings, not values, so each row's badge reads its
                                           // own resource's id and article count in the browser.
                                           Write(await Html.PartialAsync("Parts/ArticleBadgePart", new ArticleBadgePart("resource.ResourceId", "resource.ArticleCount")));

#line default
#line hidden
#nullable disable
            // Clicking Action calls loadActions(resource, $event); the menu then reflects the
            // entry in rs keyed by ResourceId. Its loading value selects the line: 4 shows the
            // error, 3 permission denied, 1 loading, and 2 unlocks the sections below. Each
            // message tests a single value, so at most one of them shows at a time.
            WriteLiteral(@"
                                                <div class=""btn-group"">
                                                    <div class=""btn btn-primary btn-xs dropdown-toggle""
                                                       data-boundary=""window"" data-toggle=""dropdown"" 
                                                       ng-click=""loadActions(resource, $event)""
                                                       data-display=""dynamic"" aria-haspopup=""true"" aria-expanded=""true"">
                                                        Action
                                                    </div>
                                                    <div class=""dropdown-menu dropdown-menu-right"">
                                                        <div class=""dropdown-item ng-hide"" ng-show=""rs[resource.ResourceId].loading==4"">
                                                            <i class=""fal fa-fw fa-triangle-exclamation""></i> 
                                                            An error occurred; Please try again later or contact an administrator if the problem persists.
                                                        ");
            // Monitor views appear only when loading is 2 and the entry's mvs list has at least
            // one view; otherwise no empty header is shown.
            WriteLiteral("</div>\r\n                                                        <div class=\"dropdown-item ng-hide\" ng-show=\"rs[resource.ResourceId].loading==3\">\r\n                                                            <i class=\"fal fa-fw fa-ban\"></i> Permission denied\r\n                                                        </div>\r\n                                                        <div class=\"dropdown-item ng-hide\" ng-show=\"rs[resource.ResourceId].loading==1\">\r\n                                                            <i class=\"fal fa-fw fa-code-commit fa-spin\"></i> Loading...\r\n                                                        </div>\r\n                                                        <!-- MONITOR VIEWS -->\r\n                                                        <div class=\"ng-hide\" ng-show=\"rs[resource.ResourceId].loading==2 && rs[resource.ResourceId].mvs.length>0\">\r\n                                                            <div class=\"dropdown-header dropdown-header-in" +
                "line-separator\">\r\n                                                                <div class=\"dropdown-header-container\">\r\n                                                                    MONITOR VIEWS\r\n                                                                </div>\r\n                                                            </div>\r\n                                                            <a class=\"dropdown-item\" \r\n                                                               ng-repeat=\"monitorView in rs[resource.ResourceId].mvs\"\r\n                                                               target=\"_blank\"");

            // The href has two value parts: a server-built path, then a literal Angular
            // placeholder.
            BeginWriteAttribute("href", "\r\n                                                               href=\"", 13818, "\"", 13955, 2);
#nullable restore
#line (197,64)-(197,128) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
// Url.Action builds the path from routing on the server, and the view id is appended after a
// slash. If it returns /Monitor/MonitorView and the view id is 42, the link becomes
// /Monitor/MonitorView/42.
WriteAttributeValue("", 13889, Url.Action("MonitorView", "Monitor"), 13889, 36, false);

#line default
#line hidden
#nullable disable
            // Written as a literal, so the braces reach the browser untouched for Angular to
            // interpolate.
            WriteAttributeValue("", 13925, "/{{monitorView.MonitorViewId}}", 13925, 30, true);
            EndWriteAttribute();
            // The RESOURCE section shows once loading is 2 and at least one of the history or
            // article permissions is set. Each link also has its own ng-show, so a user holding
            // only one permission sees only that link under the header.
            WriteLiteral(@">
                                                                <i class=""fal fa-fw fa-display""></i> 
                                                                {{monitorView.Name}} 
                                                                <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
                                                            </a>
                                                        </div>
                                                        <!-- RESOURCE -->
                                                        <div class=""ng-hide"" ng-show=""rs[resource.ResourceId].loading==2 && (rs[resource.ResourceId].permissionHistoricalEvents||rs[resource.ResourceId].permissionArticles)"">
                                                            <div class=""dropdown-header dropdown-header-inline-separator"">                                            
                                                                <div class=""dropdown-header-container");
            WriteLiteral("\">\r\n                                                                    RESOURCE\r\n                                                                </div>\r\n                                                            </div>\r\n                                                            <a class=\"dropdown-item dropdown-item-link\" ng-show=\"rs[resource.ResourceId].permissionHistoricalEvents\" target=\"_blank\"");

            // History link: server path plus the resource id and the monitor view id kept in rs.
            // For resource 7 and mvId 3 it ends in /7?monitorViewId=3.
            BeginWriteAttribute("href", " \r\n                                                               href=\"", 15375, "\"", 15566, 2);
#nullable restore
#line (213,65)-(213,148) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
WriteAttributeValue("", 15447, Url.Action("ResourceHistoryDetails", "Monitor"), 15447, 48, false);

#line default
#line hidden
#nullable disable
            // If mvId is undefined on the client, Angular interpolates it as an empty string and
            // the query value is blank.
            WriteAttributeValue("", 15495, "/{{resource.ResourceId}}?monitorViewId={{rs[resource.ResourceId].mvId}}", 15495, 71, true);
            EndWriteAttribute();
            WriteLiteral(@">
                                                                <i class=""far fa-fw fa-clock-rotate-left""></i> View Resource History <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
                                                            </a>
                                                            <a class=""dropdown-item dropdown-item-link"" ng-show=""rs[resource.ResourceId].permissionArticles"" target=""_blank""");

            // Articles link, built the same way from the ResourceDetails action with the same
            // monitorViewId query.
            BeginWriteAttribute("href", " \r\n                                                               href=\"", 16003, "\"", 16187, 2);
#nullable restore
#line (216,66)-(216,142) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
WriteAttributeValue("", 16075, Url.Action("ResourceDetails", "Monitor"), 16075, 41, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 16116, "/{{resource.ResourceId}}?monitorViewId={{rs[resource.ResourceId].mvId}}", 16116, 71, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                                <i class=\"fal fa-fw fa-newspaper\"></i> Articles <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                                            </a>\r\n                                                        </div>\r\n");
#nullable restore
#line (219,49)-(219,75) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
                                                          // Server-side branch: for non-administrators the
                                                          // admin links are never written, whereas the other
                                                          // sections are only hidden on the client. ViewBag is
                                                          // dynamic, so this entry must hold a bool, because a
                                                          // null value cannot convert to bool in the
                                                          // condition.
                                                          if (ViewBag.currentUserIsAdministrator)
                                                         {

#line default
#line hidden
#nullable disable
            // The admin block has no ng-show on loading, so its links are visible as soon as the
            // menu opens, even while loading or after an error.
            WriteLiteral(@"                                                            <!-- ADMIN ONLY -->
                                                            <div class=""dropdown-header dropdown-header-inline-separator"">
                                                                <div class=""dropdown-header-container"">
                                                                    ADMINISTRATION
                                                                </div>
                                                            </div>
                                                            <a class=""dropdown-item dropdown-item-link""");

            BeginWriteAttribute("href", " \r\n                                                               href=\"", 17232, "\"", 17393, 2);
#nullable restore
#line (227,64)-(227,137) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
// Agent edit link: the path plus the row's agent id and a trailing /?configure. For agent 12 it
// ends in /12/?configure.
WriteAttributeValue("", 17304, Url.Action("MonitorAgent", "Admin"), 17304, 37, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 17341, "/{{resource.MonitorAgent.MonitorAgentId}}/?configure", 17341, 52, true);
            EndWriteAttribute();
            WriteLiteral(@" 
                                                               target=""_blank"">
                                                                <i class=""far fa-fw fa-pen-to-square""></i> Edit Monitoring Agent <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
                                                            </a>
                                                            <a class=""dropdown-item dropdown-item-link""");

            BeginWriteAttribute("href", " \r\n                                                               href=\"", 17838, "\"", 17967, 2);
#nullable restore
#line (231,64)-(231,130) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
// Resource edit link: the path plus ResourceId only, with no monitor view query.
WriteAttributeValue("", 17910, Url.Action("Resource", "Admin"), 17910, 33, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 17943, "/{{resource.ResourceId}}", 17943, 24, true);
            EndWriteAttribute();
            WriteLiteral(@" 
                                                               target=""_blank"">
                                                                <i class=""far fa-fw fa-pen-to-square""></i> Edit Resource <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
                                                            </a>
");
#nullable restore
#line (236,49)-(236,55) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
                                                         }

#line default
#line hidden
#nullable disable
            // CONTROL CENTER shows when loading is 2 and permissionActions is set. ActionsStatus
            // then picks the line: 0 means loading, 1 means loaded (the actions, or "No Actions
            // available" when the list is empty), and 2 means the load failed.
            WriteLiteral(@"                                                        <!-- ACTIONS -->
                                                        <div class=""ng-hide"" ng-show=""rs[resource.ResourceId].loading==2 && rs[resource.ResourceId].permissionActions"">
                                                            <div class=""dropdown-header dropdown-header-inline-separator"">
                                                                <div class=""dropdown-header-container"">
                                                                    CONTROL CENTER
                                                                </div>
                                                            </div>
                                                            <div class=""dropdown-item"" ng-show=""rs[resource.ResourceId].ActionsStatus===0"">
                                                                <i class=""far fa-spin fa-code-commit""></i> Loading actions...
                                                            ");
            // Each action calls remoteActionManager.executeAction, the manager of the nested
            // remote-action modal, passing the row and the chosen action.
            WriteLiteral(@"</div>
                                                            <a ng-if=""rs[resource.ResourceId].Actions.length>0"" 
                                                               ng-repeat=""action in rs[resource.ResourceId].Actions"" 
                                                               class=""dropdown-item dropdown-item-link"" 
                                                               ng-click=""remoteActionManager.executeAction(resource, action)"" 
                                                               title=""{{action.Description}}"">
                                                                    <span><i class=""far fa-fw fa-bolt-lightning""></i></span> {{action.DisplayName}}
                                                            </a>
                                                            <div class=""dropdown-item"" ng-show=""rs[resource.ResourceId].ActionsStatus===1 && rs[resource.ResourceId].Actions.length===0"">
                                                                No Actions available
                           ");
            // The failure line covers ActionsStatus 2, and its tooltip says the agent could not be
            // reached.
            WriteLiteral(@"                                 </div>
                                                            <div class=""dropdown-item"" ng-show=""rs[resource.ResourceId].ActionsStatus===2"" 
                                                                 title=""There is no connection with the Monitoring Agent as it is either offline or not operational. Reload the page and retry the operation"">
                                                                <i class=""far fa-fw fa-triangle-exclamation text-warning""></i> Failed to load actions!
                                                            </div>
                                                        </div>
                                                        <div class=""ng-hide"" ng-show=""rs[resource.ResourceId].loading==2 && rs[resource.ResourceId].permissionMetrics"">
                                                            <div ng-show=""resource.MonitorAgent.IsSupportingMetrics"" class=""dropdown-header dropdown-header-inline-separator");
            // METRICS follows the CONTROL CENTER pattern, keyed on permissionMetrics and
            // MetricsStatus. Every line, the header included, also requires
            // resource.MonitorAgent.IsSupportingMetrics. For an agent without metrics support the
            // section element is rendered but shows nothing.
            WriteLiteral(@""">
                                                                <div class=""dropdown-header-container"">
                                                                    METRICS
                                                                </div>
                                                            </div>
                                                            <div class=""dropdown-item"" ng-show=""resource.MonitorAgent.IsSupportingMetrics && rs[resource.ResourceId].MetricsStatus===0"">
                                                                <i class=""far fa-spin fa-code-commit""></i> Loading actions...
                                                            </div>
                                                            <a ng-if=""resource.MonitorAgent.IsSupportingMetrics && rs[resource.ResourceId].Metrics.length>0"" 
                                                               ng-repeat=""action in rs[resource.ResourceId].Metrics"" 
                                                               class=""dropdown-item dropdown-item-link"" 
                                       ");
            // Choosing a metric calls metricsManager.executeAction, the manager of the nested
            // metrics modal, with the row and the metric.
            WriteLiteral(@"                        ng-click=""metricsManager.executeAction(resource, action)"" title=""{{action.Description}}"">
                                                                <span><i class=""far fa-fw fa-fw fa-chart-user""></i></span> {{action.DisplayName}}
                                                            </a>
                                                            <div class=""dropdown-item"" 
                                                                 ng-show=""resource.MonitorAgent.IsSupportingMetrics && rs[resource.ResourceId].MetricsStatus===1 && rs[resource.ResourceId].Metrics.length===0"">
                                                                No metrics available
                                                            </div>
                                                            <div class=""dropdown-item"" 
                                                                 ng-show=""resource.MonitorAgent.IsSupp");
            // MetricsStatus 2 marks a failed metrics load.
            WriteLiteral(@"ortingMetrics && rs[resource.ResourceId].MetricsStatus===2"" 
                                                                 title=""There is no connection with the Monitoring Agent as it is either offline or not operational. Reload the page and retry the operation"">
                                                                <i class=""far fa-fw fa-triangle-exclamation text-warning""></i> Failed to load metrics!
                                                            </div>
                                                        </div>
                                                    </div>
                                    
");
            // Closes the menu, row and table, then writes the empty state. It shows only when
            // tableData is not in the Loading state and numberOfResources is 0.
            // unfilteredNumberOfResources picks the text: 0 means nothing is configured for this
            // view, and above 0 means the filter removed every row.
            WriteLiteral("                                                </div>\r\n                                            </div>\r\n                                        </td>\r\n                                    </tr>\r\n                                </tbody>\r\n                            </table>\r\n                        </div>\r\n                        <div class=\"ng-hide\" ng-show=\"tableData.apiState !== tableData.enumState.Loading && numberOfResources == 0\">\r\n                            <div class=\"card card-body bg-light\" >\r\n                                <span ng-show=\"unfilteredNumberOfResources == 0\">\r\n                                    No Resources included.<br />\r\n                                    This is a configuration issue; please get in touch with an Administrator for further assistance.\r\n                                </span>\r\n                                <span ng-show=\"unfilteredNumberOfResources > 0\">\r\n                                    The current filter removes all Resources from this view.<br />\r\n                                    To get the result ");
            WriteLiteral(@"you are looking for, change the filter, and if you still lack one or more resources, contact an administrator.
                                </span>
                            </div>
                        </div>
                        <div class=""mx-3"">");
#nullable restore
#line (276,45)-(276,148) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
                                     // Item counts under the table, labelled with "Resource".
                                     Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Resource")));

#line default
#line hidden
#nullable disable
            // Closes the card and modal body before the footer.
            WriteLiteral("</div>\r\n                    </div>\r\n                </div>\r\n                ");
#nullable restore
#line (279,17)-(279,72) "/Views/Shared/Modals/Repository/LandscapeStatusModal.cshtml"
           // Footer with a close button, rendered without a model.
           Write(await Html.PartialAsync("Modals/Footers/CloseFooter"));

#line default
#line hidden
#nullable disable
            // Closes the modal content, the dialog, the modal and the controller's outer div, in
            // that order.
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Properties marked RazorInject are filled from the request's services before ExecuteAsync
        /// runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        /// <summary>
        /// Url builds the server paths used in the menu links.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        /// <summary>
        /// Html renders every partial in the page and is the receiver of the JsonTrueFalse call in
        /// ng-init.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<StandardViewModal> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
