/*
 * Renders the markup of a modal dialog for picking message routes and defining, or re-scoping, one
 * Integration Article, with all behaviour bound through AngularJS to the scope of the controller
 * named in ng-controller. ExecuteAsync writes a fixed sequence of HTML chunks and, between them,
 * four partial views: the dialog header, the search box, and one pager placed twice, above and
 * below the route table. The only values set on the server are the model objects handed to those
 * partials. Everything else is browser-side scope state (picker, query, selected, removed,
 * documented, check, sort, pager) that the search bar, facet column, route table and Article panel
 * all read and change. The output order is the page order, and several chunks end in the middle of
 * a tag or attribute, so they must stay together and in sequence.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/Views/_ViewImports.cshtml"
using Gallerel;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Services;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Controllers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Ties this page class to the view path by which the view engine finds it.
    /// CreateNewOnMetadataUpdate makes hot reload build a new type on edits instead of patching
    /// this one in place. The page has a dynamic model and uses none of it; every value it shows
    /// comes from AngularJS bindings.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/Repository/BizTalkRoutePickerModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_Repository_BizTalkRoutePickerModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole dialog in one pass. Each WriteLiteral and Write appends to the response
        /// in call order, so moving a call moves that markup on the page. The header, search and
        /// pager partials are awaited where they stand because their HTML must land between the
        /// surrounding literal chunks.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 3 "/Views/Shared/Modals/Repository/BizTalkRoutePickerModal.cshtml"
  
    // Model for the shared header partial. Title holds an AngularJS interpolation that is
    // evaluated in the browser, not here. With picker.mode 'edit' and picker.title 'Orders', it
    // reads "Edit the routes of Orders". In any other mode it reads "Define an Integration Article
    // " followed by an empty string. ModalId must equal the dialog's id attribute and the init
    // argument below. AriaLabelledBy must equal the aria-labelledby written on the dialog element.
    var defaultHeaderModel = new StandardViewModal
    {
        ModalId = "BizTalkRoutePickerModal",
        AriaLabelledBy = "bizTalkRoutePickerModalLabel",
        Title = "{{picker.mode === 'edit' ? 'Edit the routes of' : 'Define an Integration Article'}} {{picker.mode === 'edit' ? picker.title : ''}}",
        Icon = "<i class=\"far fa-fw fa-route\"></i>",
        JSManager = "bizTalkRoutePicker"
    };

#line default
#line hidden
#nullable disable
            // Opens the dialog root. ng-init passes the same id as ModalId, so the controller and
            // the header refer to one element. ng-class switches between the two fullscreen
            // classes on modal.isMaximized, so exactly one of them is always present.
            // data-keyboard lets Bootstrap close the dialog on Escape, and tabindex -1 lets the
            // dialog itself take focus.
            WriteLiteral("\r\n<div class=\"modal\" id=\"BizTalkRoutePickerModal\" tabindex=\"-1\" role=\"dialog\"\r\n     ng-controller=\"bizTalkRoutePickerModalController\"\r\n     ng-init=\"init(\'BizTalkRoutePickerModal\');\"\r\n     ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\"\r\n     aria-labelledby=\"bizTalkRoutePickerModalLabel\" data-keyboard=\"true\" data-testid=\"biztalk-route-picker\">\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 21 "/Views/Shared/Modals/Repository/BizTalkRoutePickerModal.cshtml"
       // Places the header inside modal-content, ahead of the body. PartialAsync returns HTML
       // content, and Write emits such content unencoded, so the header's tags reach the page
       // intact.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", defaultHeaderModel));

#line default
#line hidden
#nullable disable
            // The cap warning appears whenever capReached() is truthy and interpolates
            // picker.maxArticles into its text. The purpose paragraph's help icon carries its full
            // explanation in a title attribute, and that attribute continues into the next chunk.
            WriteLiteral(@"
            <div class=""modal-body"">
                <div class=""alert alert-warning py-2"" ng-show=""capReached()"" data-testid=""biztalk-route-picker-cap"">
                    <i class=""far fa-fw fa-triangle-exclamation""></i>
                    This run already has <strong>{{picker.maxArticles}}</strong> Articles, the maximum per run. Remove one, or run the wizard again with <em>Create missing only</em>.
                </div>

                <p class=""text-muted small mb-2"" data-testid=""biztalk-route-picker-purpose"">
                    Tick the routes that belong to one integration; one Article documents them together. Search and the facets on the left narrow the list, the chips in the bar show what is applied.
                    <i class=""far fa-fw fa-circle-question"" aria-hidden=""true"" data-testid=""biztalk-route-picker-purpose-help""
                       title=""A route is one message path: the receive port that publishes a message and the send port or orchestration that subscri");
            // The ng-hide class keeps these alerts hidden until AngularJS evaluates ng-show, so
            // they do not flash during page load. The load-error alert needs both picker.error and
            // no picker.result. Once a result exists, an error appears in the results column
            // instead. Without a result, the wrapper further down hides that column, so only this
            // alert is visible.
            WriteLiteral(@"bes to it, with the filter that decides. Search covers the whole BizTalk group; click a facet to narrow the list and click its chip in the bar to remove it. Tick the routes of one integration, give the Article a title and a Document Profile on the right, then Create. A route may belong to several Articles; 'documented' marks the ones another Article already covers.""></i>
                </p>

                <div class=""alert alert-info py-2 ng-hide"" ng-show=""picker.preparing"" data-testid=""biztalk-route-picker-preparing"">
                    <i class=""far fa-fw fa-spin fa-code-commit""></i> {{picker.preparing}}
                </div>
                <div class=""alert alert-warning py-2 ng-hide"" ng-show=""picker.error && !picker.result"" data-testid=""biztalk-route-picker-load-error"">
                    <i class=""far fa-fw fa-triangle-exclamation""></i> {{picker.error}}
                </div>

                <d");
            // The context alert appears when picker.context is set. One of three icons is chosen
            // by picker.context.direction: 'back', 'forward' or 'activate'. Any other value shows
            // the lead and text with no icon, because every icon span tests for one exact string.
            WriteLiteral(@"iv class=""alert alert-info d-flex align-items-start py-2 ng-hide"" ng-show=""picker.context"" data-testid=""biztalk-route-picker-context"">
                    <span class=""mr-2"" ng-show=""picker.context.direction === 'back'"" title=""Traced back""><i class=""far fa-fw fa-2x fa-arrow-left-long""></i></span>
                    <span class=""mr-2 ng-hide"" ng-show=""picker.context.direction === 'forward'"" title=""Traced forward""><i class=""far fa-fw fa-2x fa-arrow-right-long""></i></span>
                    <span class=""mr-2 ng-hide"" ng-show=""picker.context.direction === 'activate'"" title=""Activates the orchestration""><i class=""far fa-fw fa-2x fa-diagram-project""></i></span>
                    <div>
                        <div data-testid=""biztalk-route-picker-context-lead""><strong>{{picker.context.lead}}</strong></div>
                        <div class=""small"">{{picker.context.text}}</div>
                    </div>
                </div>

                <p class=""small mb-2"" ng-show=""picker.myApplications.length > 0"" data-testid=""biztalk-route-picker-my-applications"">
     ");
            // The application badges use track by name, so a duplicate name in
            // picker.myApplications makes ngRepeat raise its duplicates error. The wrapper opened
            // after the paragraph hides the filter bar, facets, results and Article panel while
            // preparing, or when loading failed without a result. It closes just before the modal
            // footer.
            WriteLiteral(@"               <i class=""far fa-fw fa-cubes text-muted""></i>
                    <span class=""text-muted"">Diagrams in this run:</span>
                    <span class=""badge badge-secondary mr-1"" ng-repeat=""name in picker.myApplications track by name"">{{name}}</span>
                    <span class=""text-muted"">Routes are searched in the whole BizTalk group, because a route often crosses applications.</span>
                </p>

                <div ng-hide=""picker.preparing || (picker.error && !picker.result)"">
                <div class=""n-filter-container bg-dark rounded-top"">
                    <div class=""n-filter-bar"">
                        <div class=""n-filter-grid"">
                            <div class=""n-filter-item n-filter-text"">
                                ");
#nullable restore
#line 44 "/Views/Shared/Modals/Repository/BizTalkRoutePickerModal.cshtml"
                           // Search box partial bound to picker.search. The Clear filters button
                           // further down tests picker.search.filter, so a change to NgModel here
                           // must be carried into that expression too.
                           Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart
                                {
                                    NgModel = "picker.search",
                                    Placeholder = "Find routes by subscriber, receive port, filter, message type or address",
                                    Description = "Type to search the whole BizTalk group; the facets narrow the result further"
                                }));

#line default
#line hidden
#nullable disable
            // The "only mine" switch appears only when picker.myApplications has entries, because
            // it has nothing to narrow to otherwise. ng-change runs after ng-model has written
            // picker.onlyMyApplications, so onOnlyMyApplicationsChanged() sees the new value.
            WriteLiteral(@"
                            </div>
                            <div class=""n-filter-item n-filter-auto"" ng-show=""picker.myApplications.length > 0"">
                                <div class=""custom-control custom-checkbox custom-success-checkbox-dark"">
                                    <input type=""checkbox"" autocomplete=""off"" class=""custom-control-input"" id=""biztalkRoutePickerOnlyMine""
                                           ng-model=""picker.onlyMyApplications"" ng-change=""onOnlyMyApplicationsChanged()"" data-testid=""biztalk-route-picker-only-mine"" />
                                    <label class=""custom-control-label text-white"" for=""biztalkRoutePickerOnlyMine""
                                           title=""Only routes whose subscriber or entry point belongs to one of the applications selected for the diagrams. Off: the whole BizTalk group."">Only routes of my applications</label>
                                ");
            // Clear filters stays disabled only when all three filters are off: no applied facet,
            // no search text and no "only mine". One chip in activeFacets, some typed text or the
            // switch alone each enable it. Chips repeat with track by facet.name, so each facet
            // name gives at most one chip.
            WriteLiteral(@"</div>
                            </div>
                            <div class=""n-filter-item n-filter-end"">
                                <button type=""button"" class=""btn btn-secondary"" ng-click=""clearAllFilters()"" ng-disabled=""activeFacets.length === 0 && !picker.search.filter && !picker.onlyMyApplications"" data-testid=""biztalk-route-picker-clear-filters"">
                                    <i class=""far fa-fw fa-filter-circle-xmark""></i> Clear filters
                                </button>
                            </div>
                            <!-- The applied facets, as chips in the bar next to the search they narrow; click one to remove it. -->
                            <div class=""n-filter-item n-filter-chips"" ng-show=""activeFacets.length > 0"" data-testid=""biztalk-route-picker-active-facets"">
                                <button type=""button"" class=""badge badge-success border-0 mr-1 mb-1"" ng-repeat=""facet in acti");
            // Clicking a chip passes only the facet name to clearFacet, and the chip's test id is
            // built from that name. The facet column repeats facetGroups. A group is shown when it
            // has values. The integrationKey group is always shown, so its pattern input stays
            // reachable even when the pattern found no keys.
            WriteLiteral(@"veFacets track by facet.name"" title=""{{facet.label}}: {{facet.value}} (click to remove)"" ng-click=""clearFacet(facet.name)"" data-testid=""{{'biztalk-route-picker-active-' + facet.name}}"">
                                    <i class=""far fa-fw fa-check""></i> {{facet.label}}: {{facet.value}} <i class=""far fa-fw fa-xmark""></i>
                                </button>
                            </div>
                        </div>
                    </div>
                </div>

                <div class=""row no-gutters border border-top-0 rounded-bottom"">
                    <!-- Facets -->
                    <div class=""col-lg-3 border-right p-2 small"" data-testid=""biztalk-route-picker-facets"">
                        <!-- The groups come from the controller (FACET_GROUPS): name, label, icon, result list and heading help. -->
                        <div ng-repeat=""group in facetGroups track by group.name"" class=""mb-2"" ng-show=""facetGroupValues(gro");
            // The group heading puts the help text in a title attribute. The icon markup comes
            // from IconHelper.getIcon with the group's icon class, inserted through ng-bind-html.
            WriteLiteral("up).length > 0 || group.name === \'integrationKey\'\">\r\n                            <div class=\"text-muted text-uppercase font-weight-bold px-1\" title=\"{{group.help}}\"><span ng-bind-html=\"IconHelper.getIcon(\'far fa-fw \' + group.icon)\"></span> {{group.label}} <i class=\"far fa-fw fa-circle-question\" aria-hidden=\"true\"></i></div>\r\n");
            // The pattern editor exists only in the integrationKey group. ng-if creates a child
            // scope, and the model is the dotted picker.patternDraft, so typing writes to the
            // shared picker object rather than to a copy on the child scope. onPatternChanged()
            // runs on every change.
            WriteLiteral(@"                            <div class=""px-1 mb-1"" ng-if=""group.name === 'integrationKey'"" data-testid=""biztalk-route-picker-pattern"">
                                <label for=""biztalkRoutePickerPattern"" class=""sr-only"">Integration Key pattern</label>
                                <div class=""input-group input-group-sm"">
                                    <input type=""text"" class=""form-control text-monospace"" id=""biztalkRoutePickerPattern"" autocomplete=""off""
                                           ng-model=""picker.patternDraft"" ng-change=""onPatternChanged()""
                                           title=""The regular expression that finds the Integration Key in subscriber names. Its first group is the key.""
                                           data-testid=""biztalk-route-picker-pattern-input"" />
                                    <div class=""input-group-append"">
                                        <button type=""button"" class=""btn btn-outline-secondary"" ng-click=""resetPattern()"" ng-disabled=""!patternDiffers()"" title=""");
            // The reset button is enabled only while patternDiffers() is true. The three notes
            // never show together. An invalid pattern (IntegrationKeyPatternInvalid on the server
            // result) shows only the error. A valid pattern can show "own pattern", when it
            // differs, and "no key", when the group has zero values.
            WriteLiteral(@"Use the Articles step's pattern"" aria-label=""Use the Articles step's pattern"" data-testid=""biztalk-route-picker-pattern-reset"">
                                            <i class=""far fa-fw fa-arrow-rotate-left""></i>
                                        </button>
                                    </div>
                                </div>
                                <div class=""text-danger"" ng-show=""picker.result.IntegrationKeyPatternInvalid"">The pattern does not compile.</div>
                                <div class=""text-muted"" ng-show=""!picker.result.IntegrationKeyPatternInvalid && patternDiffers()"" data-testid=""biztalk-route-picker-pattern-own"">This Article uses its own pattern.</div>
                                <div class=""text-muted"" ng-show=""!picker.result.IntegrationKeyPatternInvalid && facetGroupValues(group).length === 0"">No key found in the routes shown.</div>
                  ");
            // A search box appears only when a group has more than five values: six values show
            // it, five do not. Its id and the label's for attribute both come from group.name, so
            // each group's label points at its own input. Typed text goes into picker.facetSearch
            // under that group's name.
            WriteLiteral("          </div>\r\n                            <div class=\"px-1 mb-1\" ng-show=\"facetGroupValues(group).length > 5\">\r\n                                <label for=\"{{\'biztalkRoutePickerFacetSearch_\' + group.name}}\" class=\"sr-only\">Find {{group.label}}</label>\r\n                                <input type=\"text\" class=\"form-control form-control-sm\" id=\"{{\'biztalkRoutePickerFacetSearch_\' + group.name}}\" autocomplete=\"off\"\r\n                                       ng-model=\"picker.facetSearch[group.name]\" placeholder=\"Find {{group.label}}\" data-testid=\"{{\'biztalk-route-picker-facet-search-\' + group.name}}\" />\r\n                            </div>\r\n                            <div class=\"list-group list-group-flush n-facet-list\" data-testid=\"{{\'biztalk-route-picker-facet-\' + group.name}}\">\r\n");
            // Values repeat with track by value.Value, so values within a group must be unique. A
            // value is active when query[group.name] strictly equals it. The query keeps one value
            // per group name, so at most one value per group is marked applied. toggleFacet is
            // called for both adding and removing.
            WriteLiteral(@"                                <button type=""button"" class=""list-group-item list-group-item-action d-flex justify-content-between align-items-center py-1 px-2""
                                   ng-repeat=""value in facetValues(group.name, facetGroupValues(group)) track by value.Value""
                                   ng-class=""{ 'active': query[group.name] === value.Value }""
                                   ng-click=""toggleFacet(group.name, value.Value)""
                                   title=""{{query[group.name] === value.Value ? 'Applied: click to remove' : 'Narrow the routes to ' + value.Value}}"">
                                    <span class=""text-truncate""><span ng-show=""query[group.name] === value.Value""><i class=""far fa-fw fa-check""></i></span>{{value.Value}}<span class=""badge badge-secondary ml-1"" ng-show=""group.name === 'application' && isMyApplication(value.Value)"" title=""Selected for the diagrams of this run"" data-testid=""bi");
            // The "selected" badge marks values of the application group for which isMyApplication
            // is true. The expand button appears when facetHasMore(group) says so. Collapsed, it
            // offers "Show all" plus the full count from facetGroupValues, for example "Show all
            // 12"; expanded, it offers "Show fewer".
            WriteLiteral(@"ztalk-route-picker-my-application-badge"">selected</span></span>
                                    <span class=""badge badge-light badge-pill ml-1"">{{value.Count}}</span>
                                </button>
                                <button type=""button"" class=""list-group-item list-group-item-action py-1 px-2 text-muted"" ng-show=""facetHasMore(group)"" ng-click=""toggleFacetExpansion(group.name)"">
                                    <span class=""ng-hide"" ng-show=""picker.expandedFacets[group.name]""><i class=""far fa-fw fa-chevron-up""></i></span><span class=""ng-hide"" ng-show=""!picker.expandedFacets[group.name]""><i class=""far fa-fw fa-chevron-down""></i></span>
                                    {{picker.expandedFacets[group.name] ? 'Show fewer' : 'Show all ' + facetGroupValues(group).length}}
                                </button>
                            </di");
            // The count line appears only once picker.result exists. Its range comes from
            // pageStart() and pageEnd(), and its total from picker.result.Total, for example
            // "Showing 26–50 of 130 routes". A spinner shows alongside it while picker.loading is
            // set.
            WriteLiteral(@"v>
                        </div>
                    </div>

                    <!-- Routes -->
                    <div class=""col-lg-6 border-right p-0"" data-testid=""biztalk-route-picker-results"">
                        <div class=""d-flex justify-content-between align-items-center p-2 border-bottom small"">
                            <span data-testid=""biztalk-route-picker-count"">
                                <span class=""ng-hide"" ng-show=""picker.loading""><i class=""far fa-fw fa-spin fa-code-commit""></i></span>
                                <span ng-show=""picker.result"">Showing {{pageStart()}}–{{pageEnd()}} of <strong>{{picker.result.Total}}</strong> routes</span>
                            </span>
                        </div>
                        ");
#nullable restore
#line 83 "/Views/Shared/Modals/Repository/BizTalkRoutePickerModal.cshtml"
                   // Top pager. The bottom pager gets the same three scope names, so both show and
                   // change one pager state. Only TestId tells them apart.
                   Write(await Html.PartialAsync("Parts/Tables/_SimplePager", new Gallerel.WebClientCore.Models.Parts.Tables.SimplePagerPart
                        {
                            NgPager = "pager",
                            NgGoTo = "goToPage",
                            NgSetSize = "setPageSize",
                            TestId = "biztalk-route-picker-pager-top",
                            CssClass = "p-2"
                        }));

#line default
#line hidden
#nullable disable
            // This error alert shows whenever picker.error is set. Because it sits inside the
            // wrapper, it is visible only when a result exists. The invalid-pattern warning reads
            // the flag from the server result, as the facet note does. The check-all box starts
            // here and is disabled while picker.loading, so the page being ticked cannot be
            // swapped out under it.
            WriteLiteral(@"
                        <div class=""alert alert-danger m-2 py-2"" ng-show=""picker.error""><i class=""far fa-fw fa-circle-exclamation""></i> {{picker.error}}</div>
                        <div class=""alert alert-warning m-2 py-2"" ng-show=""picker.result.IntegrationKeyPatternInvalid""><i class=""far fa-fw fa-triangle-exclamation""></i> The Integration Key pattern is not a valid regular expression; no keys are suggested.</div>
                        <div class=""table-responsive"">
                            <table class=""table table-sm table-hover mb-0 small ng-table"">
                                <thead>
                                    <tr>
                                        <th class=""table-col-checkbox text-nowrap"">
                                            <div class=""custom-control custom-checkbox custom-success-checkbox-light d-inline-block"">
                                                <input class=""custom-con");
            // togglePage() runs after check.all has changed and applies it to the current page
            // only, as the label says. The badge counts selected, which spans all pages and
            // searches. A page of 25 can therefore show a badge of 40.
            WriteLiteral(@"trol-input"" id=""bizTalkRoutePickerCheckAll"" type=""checkbox"" aria-label=""Tick or untick every route on this page"" ng-model=""check.all"" ng-change=""togglePage()"" ng-disabled=""picker.loading"" data-testid=""biztalk-route-picker-check-all"" />
                                                <label class=""custom-control-label"" for=""bizTalkRoutePickerCheckAll"" title=""Tick or untick every route on this page""></label>
                                            </div>
");
            // Each sortable header gets sort-asc or sort-desc only when sort.field names its own
            // column, and sort.descending chooses which. Clicking calls sortBy with that column's
            // key: 'subscriber', 'from', 'target' or 'status'.
            WriteLiteral("                                            <span class=\"badge badge-success ng-hide\" ng-show=\"selected.length > 0\" title=\"{{selected.length}} {{selected.length === 1 ? \'route is\' : \'routes are\'}} ticked in all, on any page or search\" data-testid=\"biztalk-route-picker-ticked-count\">{{selected.length}}</span>\r\n                                        </th>\r\n                                        <th class=\"w-25 text-left text-nowrap align-top sortable\" ng-class=\"{\'sort-asc\': sort.field === \'subscriber\' && !sort.descending, \'sort-desc\': sort.field === \'subscriber\' && sort.descending}\" ng-click=\"sortBy(\'subscriber\')\" data-testid=\"biztalk-route-picker-sort-subscriber\"><span class=\"sort-indicator\"></span> Subscriber</th>\r\n                                        <th class=\"text-left text-nowrap align-top sortable\" ng-class=\"{\'sort-asc\': sort.field === \'from\' && !sort.descending, \'sort-desc\': sort.field === \'from\' && sort.descending}\" ng-click=\"sortBy(\'from\')\" data-testid=\"biztalk-route-picker-sort-from\"><span class=\"sort-indicator\"></span> From</th>\r\n       ");
            // The Filter column has no sortBy and no sort classes. Rows repeat picker.result.Items
            // with track by route.Id, so an Id must be unique within one page of results.
            WriteLiteral("                                 <th class=\"w-25 align-top\">Filter</th>\r\n                                        <th class=\"text-left text-nowrap align-top sortable\" ng-class=\"{\'sort-asc\': sort.field === \'target\' && !sort.descending, \'sort-desc\': sort.field === \'target\' && sort.descending}\" ng-click=\"sortBy(\'target\')\" data-testid=\"biztalk-route-picker-sort-target\"><span class=\"sort-indicator\"></span> Target</th>\r\n                                        <th class=\"text-left text-nowrap align-top sortable\" ng-class=\"{\'sort-asc\': sort.field === \'status\' && !sort.descending, \'sort-desc\': sort.field === \'status\' && sort.descending}\" ng-click=\"sortBy(\'status\')\" data-testid=\"biztalk-route-picker-sort-status\"><span class=\"sort-indicator\"></span> Status</th>\r\n                                    </tr>\r\n                                </thead>\r\n                                <tbody>\r\n                                    <tr ng-repeat=\"route in picker.result.Items track by route.Id\" ng-class=\"{ \'");
            // A row is highlighted when isSelected(route) is true. The checkbox id uses $index
            // only to pair the input with its label inside this page. The tick itself is stored in
            // check.checked under route.Id, so it follows the route, not the row position.
            // toggleRoute runs after that value changes.
            WriteLiteral(@"table-active': isSelected(route) }"" data-testid=""biztalk-route-row"">
                                        <td class=""table-col-checkbox"">
                                            <div class=""custom-control custom-checkbox custom-success-checkbox-light"">
                                                <input class=""custom-control-input"" id=""BizTalkRouteChecked_{{$index}}"" name=""BizTalkRouteChecked_{{$index}}"" type=""checkbox"" ng-model=""check.checked[route.Id]"" ng-change=""toggleRoute(route)"" data-testid=""biztalk-route-checkbox"" />
                                                <label class=""custom-control-label"" for=""BizTalkRouteChecked_{{$index}}""><span class=""sr-only"">Select {{route.SubscriberName}}</span></label>
                                            </div>
                                        </td>
                                        <td class=""table-col-break-word"">
                      ");
            // The badges are independent of each other. The key badge needs route.IntegrationKey,
            // "also in this run" needs isUsedElsewhere(route), and "documented" needs a non-empty
            // route.AlsoIn. Titles for the last two come from helper functions, so their text can
            // list the other Articles.
            WriteLiteral(@"                      <i class=""{{subscriberIcon(route.SubscriberKind)}} text-black-50"" title=""{{route.SubscriberKind}}""></i>
                                            <strong>{{route.SubscriberName}}</strong>
                                            <span class=""badge badge-info ml-1"" ng-show=""route.IntegrationKey"">{{route.IntegrationKey}}</span>
                                            <span class=""badge badge-secondary ml-1 ng-hide"" ng-show=""isUsedElsewhere(route)"" title=""{{usedElsewhereTitle(route)}}"" data-testid=""biztalk-route-also-in-run"">also in this run</span>
                                            <span class=""badge badge-light border ml-1"" ng-show=""route.AlsoIn.length > 0"" title=""{{alsoInTitle(route)}}"" data-testid=""biztalk-route-documented""><i class=""far fa-fw fa-file-lines""></i> documented</span>
                                            <div class=""text-muted"">{{route.SubscriberApplicationName}}<span ng-show=""route.PortName"">");
            // The receive-shape note adds an "s" when there are two or more shapes and joins the
            // names with commas. ['A','B'] reads "Receive shapes A, B". The From column repeats
            // Sources with track by ReceivePortName. A source with Exists false is shown in red,
            // with a warning icon and an explanatory title.
            WriteLiteral(@" · logical port {{route.PortName}}</span><span class=""ng-hide"" ng-show=""route.ActivatingReceiveShapes.length > 0"" data-testid=""biztalk-route-receive-shape""> · Receive shape{{route.ActivatingReceiveShapes.length > 1 ? 's' : ''}} {{route.ActivatingReceiveShapes.join(', ')}}</span></div>
                                        </td>
                                        <td class=""table-col-break-word"">
                                            <div ng-repeat=""source in route.Sources track by source.ReceivePortName"">
                                                <span ng-class=""{ 'text-danger': !source.Exists }"" title=""{{source.Exists ? source.ApplicationName : 'No receive port of this name exists in the group'}}"">{{source.ReceivePortName}}</span>
                                                <i class=""far fa-fw fa-triangle-exclamation text-danger"" ng-show=""!source.Exists""></i>
                                            </div>
");
            // Publishers repeat with track by $index, so the same orchestration may appear twice.
            // A certain publisher's title reads "Send shape S on logical port P". An uncertain one
            // appends the properties it sets, for example ", which sets X, Y", plus the caveat,
            // and its line starts with "likely".
            WriteLiteral(@"                                            <div ng-repeat=""publisher in route.PublishedBy track by $index"" data-testid=""biztalk-route-publisher""
                                                 title=""Send shape {{publisher.ShapeName}} on logical port {{publisher.PortName}}{{publisher.IsCertain ? '' : ', which sets ' + publisher.MatchedProperties.join(', ') + ' (configuration cannot prove the values match)'}}"">
                                                <span ng-show=""!publisher.IsCertain"">likely </span>from orchestration <strong>{{publisher.OrchestrationName}}</strong>
                                            </div>
                                            <span class=""badge badge-warning ng-hide"" ng-show=""route.IsDirectBound && route.IsPublisherUnresolved && route.Sources.length === 0"" title=""Direct-bound: the source cannot be resolved from configuration"" data-testid=""biztalk-route-direct-bound"">direct-bound</span>
                                      ");
            // The three direct-bound badges share one test id and never show together. Unresolved
            // with no sources gives the "cannot be resolved" warning. Unresolved with sources
            // gives "other publishers possible". Resolved gives the grey badge. "message type
            // only" additionally needs a subscriber that is not an Orchestration and has no
            // publishers.
            WriteLiteral(@"      <span class=""badge badge-warning ng-hide"" ng-show=""route.IsDirectBound && route.IsPublisherUnresolved && route.Sources.length > 0"" title=""Direct-bound: a branch of the activation filter names no receive port, so other publishers are possible"" data-testid=""biztalk-route-direct-bound"">direct-bound</span>
                                            <span class=""badge badge-secondary ng-hide"" ng-show=""route.IsDirectBound && !route.IsPublisherUnresolved"" title=""Direct-bound: every branch of the activation filter names its receive port or a publishing orchestration"" data-testid=""biztalk-route-direct-bound"">direct-bound</span>
                                            <span class=""badge badge-warning"" ng-show=""route.IsMessageTypeOnly && route.SubscriberKind !== 'Orchestration' && !route.PublishedBy.length"" title=""No receive port in the filter: the publisher cannot be resolved"">mess");
            // The filter cell uses ng-if rather than ng-show. Only the markup for the route's own
            // subscriber kind exists in the page, so the chip helpers run for one branch only.
            // Other kinds get the chips of the whole FilterText.
            WriteLiteral(@"age type only</span>
                                        </td>
                                        <td class=""table-col-break-all"">
                                            <span ng-if=""route.SubscriberKind !== 'Orchestration'"">
                                                <span class=""badge badge-light border mr-1 mb-1"" ng-repeat=""chip in filterChips(route.FilterText) track by $index"">{{chip}}</span>
                                            </span>
");
            // Orchestrations show a port chip and then one line per activation branch, with "or"
            // before every branch after the first. Three branches read: branch, or branch, or
            // branch. "filter not read" appears when ActivationFilterKnown is false, and its title
            // carries ActivationFilterNotReadReason.
            WriteLiteral(@"                                            <div ng-if=""route.SubscriberKind === 'Orchestration'"">
                                                <span class=""badge badge-light border mr-1 mb-1"">{{portChip(route.FilterText)}}</span>
                                                <div ng-repeat=""branch in route.ActivationFilterBranches track by $index"" data-testid=""biztalk-route-activation-branch"">
                                                    <span class=""text-muted mr-1 ng-hide"" ng-show=""$index > 0"">or</span>
                                                    <span class=""badge badge-light border mr-1 mb-1"" ng-repeat=""chip in filterChips(branch) track by $index"">{{chip}}</span>
                                                </div>
                                                <span class=""badge badge-warning mr-1 ng-hide"" ng-show=""!route.ActivationFilterKnown"" title=""The activation filter was not read: {{route.ActivationFilterNotReadReason}}"" data-testid=""biztalk-route-filter-not-read"">fil");
            // "also waits for" shows the count of route.WaitsFor, with the details in its title.
            // In the Target column the dynamic badge and the adapter line are separate. The
            // adapter and address appear only when TargetAdapterName is set, so a route with just
            // the dynamic flag shows only the badge.
            WriteLiteral(@"ter not read</span>
                                                <span class=""badge badge-info ng-hide"" ng-show=""route.WaitsFor.length > 0"" title=""{{waitsForTitle(route)}}"" data-testid=""biztalk-route-waits-for"">also waits for {{route.WaitsFor.length}}</span>
                                            </div>
                                        </td>
                                        <td class=""table-col-break-all"">
                                            <span class=""badge badge-warning"" ng-show=""route.IsDynamicSendPort"" title=""Dynamic send port: the address is decided at run time"">dynamic</span>
                                            <span ng-show=""route.TargetAdapterName""><strong>{{route.TargetAdapterName}}</strong> <code class=""text-break"">{{route.TargetAddress}}</code></span>
                                            <div class=""text-muted"" ng-show=""route.ContinuesInReceivePortName""><i class=""far fa-fw fa-arrow-turn-down-right""></i> continues in {{route.Cont");
            // The status badge takes its colour class from statusClass(route.Status). The empty
            // message needs a result, a Total of zero and no load in progress. It therefore stays
            // hidden before the first search returns and while a new search is running.
            WriteLiteral(@"inuesInReceivePortName}}</div>
                                        </td>
                                        <td><span class=""badge"" ng-class=""statusClass(route.Status)"">{{route.Status}}</span></td>
                                    </tr>
                                </tbody>
                            </table>
                        </div>
                        <div class=""p-3 text-muted text-center"" ng-show=""picker.result && picker.result.Total === 0 && !picker.loading"" data-testid=""biztalk-route-picker-empty"">
                            <i class=""far fa-fw fa-magnifying-glass""></i> No route matches. Clear a facet or change the search.
                        </div>
                        ");
#nullable restore
#line 184 "/Views/Shared/Modals/Repository/BizTalkRoutePickerModal.cshtml"
                   // Bottom pager, bound to the same scope names as the top one, so paging from
                   // either place moves both.
                   Write(await Html.PartialAsync("Parts/Tables/_SimplePager", new Gallerel.WebClientCore.Models.Parts.Tables.SimplePagerPart
                        {
                            NgPager = "pager",
                            NgGoTo = "goToPage",
                            NgSetSize = "setPageSize",
                            TestId = "biztalk-route-picker-pager-bottom",
                            CssClass = "p-2"
                        }));

#line default
#line hidden
#nullable disable
            // The Article panel's heading and hint switch on picker.mode. 'edit' talks about the
            // existing Article and saving the ticked routes. Any other mode talks about a new
            // Article covering every ticked route.
            WriteLiteral(@"
                    </div>

                    <!-- The Article being defined (#23144), or the existing one whose routes are edited (#23155) -->
                    <div class=""col-lg-3 p-2"" data-testid=""biztalk-route-picker-selected"">
                        <h6 class=""mb-1""><i class=""far fa-fw fa-file-circle-plus""></i> {{picker.mode === 'edit' ? 'The existing Article' : 'The new Article'}}</h6>
                        <p class=""small text-muted mb-2"">{{picker.mode === 'edit' ? 'Update saves the ticked routes as the routes it documents.' : 'One Article documents every ticked route together.'}}</p>
");
            // The editing box shows while picker.target is set and opens the Article in a new tab
            // with noopener. changeSummary() supplies the text after "Update". "New Article
            // instead" appears only when picker.createState is set, because it returns to the
            // routes ticked before editing began.
            WriteLiteral(@"                        <div class=""alert alert-light border small py-2 ng-hide"" ng-show=""picker.target"" data-testid=""biztalk-route-picker-editing"">
                            <div><i class=""far fa-fw fa-pen-to-square""></i> Editing the routes of <a ng-href=""{{picker.target.href}}"" target=""_blank"" rel=""noopener"" title=""Open the Article in a new tab""><strong>{{picker.target.Title}}</strong></a></div>
                            <div class=""mt-1"" data-testid=""biztalk-route-picker-editing-summary"">Update {{changeSummary()}}.</div>
                            <button type=""button"" class=""btn btn-xxs btn-secondary mt-1 ng-hide"" ng-show=""picker.createState"" ng-click=""newArticleInstead()"" title=""Leave this Article as it is and define a new one with the routes ticked before"" data-testid=""biztalk-route-picker-new-instead"">
                                <i class=""fas fa-fw fa-plus""></i> New Article instead
                            </button>
                        </div>
                        <div class=""form-grou");
            // "New" needs four things: a mode other than edit, a non-empty title, no titleOwner()
            // and no titleInRun(). "Updates existing" depends only on picker.target. So in edit
            // mode, or with a clashing title, the "New" badge stays off.
            WriteLiteral(@"p"">
                            <label for=""BizTalkRoutePickerTitle"">
                                Title
                                <span class=""badge badge-success ml-1 ng-hide"" ng-show=""picker.mode !== 'edit' && picker.title && !titleOwner() && !titleInRun()"" title=""Create adds a new Article with this title"" data-testid=""biztalk-route-picker-title-new"">New</span>
                                <span class=""badge badge-secondary ml-1 ng-hide"" ng-show=""picker.target"" title=""Update saves the ticked routes as this Article's routes and regenerates it"" data-testid=""biztalk-route-picker-title-existing"">Updates existing</span>
                            </label>
                            <input type=""text"" class=""form-control form-control-sm"" id=""BizTalkRoutePickerTitle"" ng-model=""picker.title"" ng-change=""onTitleChanged()"" ng-readonly=""picker.titleLocked"" maxlength=""256"" placeholder=""e.g. INT0");
            // The suggestion note shows only while picker.title exactly equals
            // picker.suggestedTitle, the title is not locked and no Article owns it. One typed
            // character hides it. A locked title instead shows the note about renaming the Article
            // on its own page.
            WriteLiteral(@"042: Orders to ERP"" data-testid=""biztalk-route-picker-title"" />
                            <small class=""form-text text-muted ng-hide"" ng-show=""!picker.titleLocked && picker.suggestedTitle && picker.title === picker.suggestedTitle && !titleOwner()"" data-testid=""biztalk-route-picker-title-suggested"">Suggested from the Integration Key and the first ticked route; name the integration the way your team does.</small>
                            <small class=""form-text text-muted ng-hide"" ng-show=""picker.titleLocked"" data-testid=""biztalk-route-picker-title-locked"">The document is known by the title it was generated with; rename the Article itself on its edit page.</small>
                            <small class=""form-text text-danger ng-hide"" ng-show=""titleInRun()"" data-testid=""biztalk-route-picker-title-in-run"">
                                This run already has <strong>{{titleInRun()}}</str");
            // The owner warning needs titleOwner() and no titleInRun(). A clash inside the run
            // therefore takes precedence, and only its message shows. The "Edit its routes" button
            // hands the owning Article to editExisting and is disabled while picker.switching, so
            // a second switch cannot start before the first ends.
            WriteLiteral(@"ong>; titles that differ only in case, spaces or punctuation are the same Article. Give this Article another title.
                            </small>
                            <small class=""form-text text-danger ng-hide"" ng-show=""titleOwner() && !titleInRun()"" data-testid=""biztalk-route-picker-title-owned"">
                                <strong>{{titleOwner().Title}}</strong> already has this title; creating it again would replace the routes it documents.
                                <button type=""button"" class=""btn btn-xxs btn-success"" ng-click=""editExisting(titleOwner())"" ng-disabled=""picker.switching"" title=""Tick every route it documents and edit them here"" data-testid=""biztalk-route-picker-title-owned-edit""><i class=""far fa-fw fa-pen-to-square""></i> Edit its routes</button>
                                or give this Article another title.
                            </small>
                            <small class");
            // The new-Article help appears only outside edit mode, with no title owner, and only
            // when documented has entries. The profile picker is hidden when there are no profiles
            // or the title is locked. ui-select filters choices by Title against the typed text
            // and tracks them by ArticleId.
            WriteLiteral(@"=""form-text text-muted ng-hide"" ng-show=""picker.mode !== 'edit' && !titleOwner() && documented.length > 0"" data-testid=""biztalk-route-picker-title-new-help"">
                                A new, separate Article. To change what an existing Article documents, use <em>Edit its routes</em> below.
                            </small>
                        </div>
                        <div class=""form-group"" ng-show=""picker.profiles.length > 0 && !picker.titleLocked"">
                            <label for=""BizTalkRoutePickerProfile"">Document Profile</label>
                            <ui-select ng-model=""picker.documentProfile"" theme=""bootstrap"" id=""BizTalkRoutePickerProfile"" data-testid=""biztalk-route-picker-profile"">
                                <ui-select-match placeholder=""Select a Document Profile"">{{$select.selected.Title}}</ui-select-match>
                                <ui-select-choices repeat=""profile in picker.profiles | filter: { Title: $select.sea");
            // The integration key line needs picker.integrationKey. The run count shows unless
            // maxArticles is exactly null, and it is derived as max minus remaining. A maximum of
            // 20 with 15 remaining reads "5 of max 20".
            WriteLiteral(@"rch } track by profile.ArticleId"">
                                    <span ng-bind-html=""profile.Title | highlight: $select.search""></span>
                                    <small class=""text-muted"" ng-show=""profile.IsShipped""> shipped by Gallerel</small>
                                </ui-select-choices>
                            </ui-select>
                        </div>
                        <div class=""small text-muted mb-2"" ng-show=""picker.integrationKey"">Integration Key <span class=""badge badge-info"">{{picker.integrationKey}}</span></div>
                        <div class=""small text-muted mb-2"" ng-show=""picker.maxArticles !== null"">
                            {{picker.maxArticles - picker.remainingArticles}} of max {{picker.maxArticles}} Articles in this run
                        </div>
                        <div class=""d-flex justify-content-between align-items-center mb-1"">
         ");
            // The heading counts selected, which holds the ticked routes from every page. "Untick
            // all" appears only when something is ticked. The list repeats selected with track by
            // route.Id, so a route ticked twice raises ngRepeat's duplicates error rather than
            // showing twice.
            WriteLiteral(@"                   <strong>Ticked routes ({{selected.length}})</strong>
                            <button type=""button"" class=""btn btn-xxs btn-secondary"" ng-click=""clearSelection()"" ng-show=""selected.length > 0"" title=""Untick every route"" data-testid=""biztalk-route-picker-clear-selection""><i class=""far fa-fw fa-xmark""></i> Untick all</button>
                        </div>
                        <div class=""text-muted small"" ng-show=""selected.length === 0"">Tick the routes on the left that this Article documents.</div>
                        <ul class=""list-group list-group-flush small mb-2"" data-testid=""biztalk-route-picker-selected-list"">
                            <li class=""list-group-item d-flex justify-content-between align-items-start px-0 py-1"" ng-repeat=""route in selected track by route.Id"">
                                <span class=""text-break"">
                                    <i class=""{{subscriberIcon(route.SubscriberKind)}} text-black-50"" title=""{{route.Sub");
            // routeState(route) chooses the badge: 'added' shows "added" and 'in' shows "in it".
            // Any other value, such as outside edit mode, shows neither. The source line names
            // only the first source and counts the rest, so three sources read "from P1 and 2
            // more".
            WriteLiteral(@"scriberKind}}""></i>
                                    <strong>{{route.SubscriberName}}</strong>
                                    <span class=""badge badge-success ng-hide"" ng-show=""routeState(route) === 'added'"" title=""{{picker.target.Title}} does not document this route yet: Update adds it"" data-testid=""biztalk-route-picker-route-added"">added</span>
                                    <span class=""badge badge-secondary ng-hide"" ng-show=""routeState(route) === 'in'"" title=""{{picker.target.Title}} documents this route already"" data-testid=""biztalk-route-picker-route-in"">in it</span>
                                    <span class=""text-muted d-block"" ng-show=""route.Sources.length > 0"">from {{route.Sources[0].ReceivePortName}}<span ng-show=""route.Sources.length > 1""> and {{route.Sources.length - 1}} more</span></span>
                                </span>
                                <button type=""button"" class=""btn btn");
            // removeRoute is the per-route counterpart of ticking the box off in the table.
            WriteLiteral(@"-xxs btn-secondary ml-1"" ng-click=""removeRoute(route)"" title=""Untick this route"" aria-label=""Untick {{route.SubscriberName}}""><i class=""far fa-fw fa-xmark""></i></button>
                            </li>
                        </ul>
");
            // The removed list shows only when removed has entries: routes the edited Article
            // documents that are no longer ticked. Its header and each row's "removed" badge name
            // picker.target.Title. keepRoute ticks a route again, which takes it out of this list.
            WriteLiteral(@"                        <div class=""ng-hide"" ng-show=""removed.length > 0"" data-testid=""biztalk-route-picker-removed"">
                            <strong>Removed by Update ({{removed.length}})</strong>
                            <ul class=""list-group list-group-flush small mb-2"" data-testid=""biztalk-route-picker-removed-list"">
                                <li class=""list-group-item d-flex justify-content-between align-items-start px-0 py-1"" ng-repeat=""route in removed track by route.Id"">
                                    <span class=""text-break text-muted""><del>{{route.SubscriberName}}</del> <span class=""badge badge-danger"" title=""{{picker.target.Title}} documents this route; Update removes it"">removed</span></span>
                                    <button type=""button"" class=""btn btn-xxs btn-secondary ml-1"" ng-click=""keepRoute(route)"" title=""Tick it again, so Update keeps it"" aria-label=""Keep {{route.SubscriberName}}"" data-testid=""biztalk-route-picker-keep""><i class=""far fa-fw fa-ar");
            // Closes the Keep button and the removed list.
            WriteLiteral(@"row-rotate-left""></i> Keep</button>
                                </li>
                            </ul>
                        </div>
");
            // The heading handles singular and plural on both counts. One documenting Article
            // reads "1 existing Article documents", three read "3 existing Articles document". One
            // ticked route reads "this route", more read "ticked routes". The hint below changes
            // only in edit mode without createState.
            WriteLiteral(@"                        <div class=""alert alert-light border small py-2 ng-hide"" ng-show=""documented.length > 0"" data-testid=""biztalk-route-picker-documented"">
                            <div class=""mb-1""><i class=""far fa-fw fa-file-lines""></i> <strong>{{documented.length === 1 ? '1 existing Article documents' : documented.length + ' existing Articles document'}} {{selected.length === 1 ? 'this route' : 'ticked routes'}}</strong></div>
                            <div class=""mb-2 text-muted"">{{picker.mode === 'edit' && !picker.createState ? 'They stay as they are.' : 'Edit the routes of one to change what it documents, or refresh it; Create makes a new, separate Article.'}}</div>
                            <div class=""mb-2"" ng-repeat=""item in documented track by item.ArticleId"" data-testid=""biztalk-route-picker-documented-{{item.ArticleId}}"">
                                <div class=""text-break""><strong>{{item.Title}}</strong> <span class=""badge badge-secondary ng-hide"" ng-s");
            // "same title" compares by identity, so titleTarget() must return the very object held
            // in documented. The coverage line appears when routeCount is below the ticked count:
            // 2 and 5 give "documents 2 of the 5 ticked routes". canEditExisting(item) decides
            // whether the Edit button appears.
            WriteLiteral(@"how=""titleTarget() === item"" title=""The title above is this Article's: edit its routes, or give the new Article another title"" data-testid=""biztalk-route-picker-documented-same-title"">same title</span></div>
                                <div class=""text-muted ng-hide"" ng-show=""item.routeCount < selected.length"" data-testid=""biztalk-route-picker-documented-coverage"">documents {{item.routeCount}} of the {{selected.length}} ticked routes</div>
                                <button type=""button"" class=""btn btn-xxs btn-success ng-hide"" ng-show=""canEditExisting(item)"" ng-click=""editExisting(item)"" title=""Tick every route it documents, next to the ones ticked now, and edit them here"" data-testid=""biztalk-route-picker-documented-edit"">
                                    <i class=""far fa-fw fa-pen-to-square""></i> Edit its routes
                        ");
            // Refresh passes the item itself to refreshDocumented and is disabled while
            // item.refreshing. Repeated clicks therefore cannot start a second refresh of the same
            // Article, and the icon spins for as long as that flag is set.
            WriteLiteral(@"        </button>
                                <a class=""btn btn-xxs btn-secondary"" ng-href=""{{item.href}}"" target=""_blank"" rel=""noopener"" title=""Open the Article in a new tab"" data-testid=""biztalk-route-picker-documented-open""><i class=""far fa-fw fa-arrow-up-right-from-square""></i> Open</a>
                                <button type=""button"" class=""btn btn-xxs btn-success"" ng-click=""refreshDocumented(item)"" ng-disabled=""item.refreshing"" title=""Regenerate the Article's generated sections from BizTalk now; an Article that is up to date is not written"" data-testid=""biztalk-route-picker-documented-refresh"">
                                    <span ng-show=""!item.refreshing""><i class=""far fa-fw fa-arrows-rotate""></i></span><span class=""ng-hide"" ng-show=""item.refreshing""><i class=""far fa-fw fa-spin fa-arrows-rotate""></i></span> Refresh from BizTalk
             ");
            // The outcome is phrased per state. 'unchanged' reads "Up to date". 'updated' reads
            // "Updated: " plus the message. Every other state, 'problem' included, reads "Not
            // refreshed: " plus the message. Only the three named states get a colour class.
            WriteLiteral(@"                   </button>
                                <div class=""ng-hide"" ng-show=""item.outcome"" ng-class=""{ 'text-success': item.outcome.state === 'updated', 'text-muted': item.outcome.state === 'unchanged', 'text-danger': item.outcome.state === 'problem' }"" data-testid=""biztalk-route-picker-documented-outcome"">
                                    {{item.outcome.state === 'unchanged' ? 'Up to date: no change in BizTalk.' : (item.outcome.state === 'updated' ? 'Updated: ' + item.outcome.message + '.' : 'Not refreshed: ' + item.outcome.message + '.')}}
                                </div>
                            </div>
                        </div>
                    </div>
                </div>
                </div>
            </div>
            <div class=""modal-footer"">
");
            // The reason text and the disabled state both come from canConfirm(), so a blocked
            // button always has its explanation beside it. The button label is confirmVerb()
            // followed by "Integration Article". Cancel calls modal.close with true.
            WriteLiteral(@"                <span class=""small text-muted mr-auto ng-hide"" ng-show=""!canConfirm()"" data-testid=""biztalk-route-picker-confirm-reason""><i class=""far fa-fw fa-circle-info""></i> {{confirmBlockedReason()}}</span>
                <button type=""button"" class=""btn btn-success"" ng-disabled=""!canConfirm()"" ng-click=""confirm()"" data-testid=""biztalk-route-picker-confirm"">
                    <i class=""fas fa-fw fa-check""></i> {{confirmVerb()}} Integration Article
                </button>
                <button type=""button"" class=""btn btn-primary"" ng-click=""modal.close(true)""><i class=""fas fa-fw fa-xmark""></i> Cancel</button>
            </div>
        </div>
    </div>
</div>
");
        }
        #pragma warning restore 1998
        /// <summary>
        /// RazorInject makes the view activator assign this property before ExecuteAsync runs. The
        /// private setter leaves that injection as the only writer.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Like the other injected helpers, this is assigned per page instance by the view
        /// activator before rendering.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Used by all four PartialAsync calls. Its dynamic type argument matches the page's
        /// dynamic model, and each partial receives its own model object instead.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
