/*
 * Renders the import-resolve dialog as one Bootstrap modal whose tabs, results table, pager,
 * create form and footer are all driven by AngularJS expressions against a scope that is set up
 * elsewhere. ExecuteAsync writes the page as a fixed run of literal chunks and valueless href
 * attributes, and awaits one server-side partial that renders the component-type picker. The
 * string keys and scope names in the markup bind it to the client controller. The tab strip, the
 * panels' ng-show tests and the footer buttons must all agree on the same tab keys and the same
 * functions. The injected helpers are set on the page before ExecuteAsync runs, and the partial
 * call reads Html.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/Sources/Gallerel/Gallerel.WebClient/Views/Shared/Admin/Repository/_C4ImportResolveModal.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
    using Microsoft.AspNetCore.Html;
#nullable restore
#line 2 "/Sources/Gallerel/Gallerel.WebClient/Views/Shared/Admin/Repository/_C4ImportResolveModal.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable

    /// <summary>
    /// The Identifier metadata ties this class to its view path, which is how a partial request for
    /// the resolve modal finds it. CreateNewOnMetadataUpdate makes the runtime build a fresh
    /// instance after a hot-reload metadata update instead of patching the existing type. The class
    /// derives from RazorPage&lt;dynamic&gt; and reads no model. All of its data reaches the
    /// browser through Angular bindings.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_C4ImportResolveModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__C4ImportResolveModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Writes the markup strictly top to bottom, so the order of the WriteLiteral calls is the
        /// document order. Splitting a chunk mid-word, as in several places below, is harmless
        /// because the pieces are concatenated with nothing in between. The only await is the
        /// component-type partial. If a chunk is reordered or dropped, tags no longer nest and the
        /// Angular bindings inside them attach to the wrong elements.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The id written here must match the string passed to importResolveModal.setId in the
            // ng-init that follows, because that call is how the modal controller finds this
            // element. data-keyboard="false" stops Bootstrap from closing the dialog on Escape, so
            // key handling is left to handleImportResolveKeydown.
            WriteLiteral("<div class=\"modal\" id=\"c4ImportResolveModal\" tabindex=\"-1\" role=\"dialog\" aria-modal=\"true\"\r\n");

            // The inner modal-dialog stops keydown propagation. As a result,
            // handleImportResolveKeydown on the outer div only sees keys whose target is the outer
            // element itself, for example when it holds focus through tabindex -1. Keys typed into
            // fields inside the dialog never reach it. The ng-class pair is complementary, so
            // exactly one of modal-fullscreen and modal-no-fullscreen is present at any time. The
            // title interpolates ImportAlias and ImportName, and Angular's {{ }} binding inserts
            // them as text.
            WriteLiteral("     ng-init=\"importResolveModal.setId(\'c4ImportResolveModal\')\"\r\n     ng-class=\"{ \'modal-fullscreen\': importResolveModal.isMaximized, \'modal-no-fullscreen\': !importResolveModal.isMaximized }\"\r\n     aria-labelledby=\"importResolveTitle\" data-keyboard=\"false\"\r\n     ng-keydown=\"handleImportResolveKeydown($event)\">\r\n    <div class=\"modal-dialog modal-xl\" ng-keydown=\"$event.stopPropagation()\">\r\n        <div class=\"modal-content\">\r\n            <div class=\"modal-header d-flex justify-content-between align-items-center\">\r\n                <h5 class=\"modal-title\" id=\"importResolveTitle\">\r\n                    <i class=\"far fa-fw fa-link\"></i> Resolve &mdash;\r\n                    <code class=\"small\">{{importResolveMatch.ImportAlias}}</code>\r\n                    <span class=\"text-muted ml-1\">&ldquo;{{importResolveMatch.ImportName}}&rdquo;</span>\r\n                </h5>\r\n                <div class=\"d-flex align-items-center\">\r\n                    ");

            // The Maximize and Restore links have opposite ng-show conditions on isMaximized, so
            // exactly one of them is visible. Each calls the matching method on
            // importResolveModal, which flips the flag that the outer div's ng-class reads. The
            // close link calls importResolveModal.close() directly rather than
            // cancelImportResolve(), which only the footer Cancel button uses.
            WriteLiteral(@"<a class=""close mr-0 pr-2"" style=""line-height:2em;font-size:1em"" ng-show=""!importResolveModal.isMaximized"" ng-click=""importResolveModal.maximize()"" title=""Maximize"">
                        <i class=""fa fa-lg fa-expand""></i>
                    </a>
                    <a class=""close mr-0 pr-2"" style=""line-height:2em;font-size:1em"" ng-show=""importResolveModal.isMaximized"" ng-click=""importResolveModal.restore()"" title=""Restore"">
                        <i class=""fa fa-lg fa-compress""></i>
                    </a>
                    <a class=""close ml-0 pl-2"" style=""line-height:1.3em"" aria-label=""Close"" ng-click=""importResolveModal.close()"">
                        <i class=""fas fa-xmark""></i>
                    </a>
                </div>
            </div>
            <div class=""modal-body"">
                <div class=""card"">
                <div class=""card-header p-0"">
                    <nav class=""m-0"">
                        <div class=""nav nav-tabs card-header-tabs m-0""");
            // Closes the opening tag of the tab container. The tab anchors are then written one by
            // one, each with its own valueless href.
            WriteLiteral(">\r\n");

            // Every tab below follows the same pattern. ng-show asks resolveOffersTab with the tab
            // key, ng-class marks it active when importResolveTab holds that key, and ng-click
            // passes the key and $event to setImportResolveTab. A key spelled differently in any
            // of these three places gives a tab that shows but never activates, or activates but
            // never shows.
            WriteLiteral("                            <a class=\"nav-item nav-link bg-dark-active\"");
            // The final argument of zero means no value parts are written between
            // BeginWriteAttribute and EndWriteAttribute, so the anchor carries an href with
            // nothing inside it. The click is handled entirely by ng-click, which receives $event.
            BeginWriteAttribute("href", " href=\"", 2455, "\"", 2462, 0);
            EndWriteAttribute();
            // The count badge is an ng-if rather than an ng-show, so the span and its
            // getResolveTabCount binding exist only while shouldShowResolveTabCount returns true
            // for this key. The same badge pattern repeats on the Contract, System, End Point and
            // generic Use existing tabs.
            WriteLiteral(@" ng-show=""resolveOffersTab('UseExistingService')""
                               ng-class=""{'active': importResolveTab === 'UseExistingService'}""
                               ng-click=""setImportResolveTab('UseExistingService', $event)"">
                                <i class=""far fa-fw fa-gear""></i> Use existing Service
                                <span class=""import-resolve-tab-count"" ng-if=""shouldShowResolveTabCount('UseExistingService')"">({{getResolveTabCount('UseExistingService')}})</span>
                            </a>
                            <a class=""nav-item nav-link bg-dark-active""");
            BeginWriteAttribute("href", " href=\"", 3080, "\"", 3087, 0);
            EndWriteAttribute();
            WriteLiteral(@" ng-show=""resolveOffersTab('UseExistingContract')""
                               ng-class=""{'active': importResolveTab === 'UseExistingContract'}""
                               ng-click=""setImportResolveTab('UseExistingContract', $event)"">
                                <i class=""far fa-fw fa-handshake""></i> Use existing Contract
                                <span class=""import-resolve-tab-count"" ng-if=""shouldShowResolveTabCount('UseExistingContract')"">({{getResolveTabCount('UseExistingContract')}})</span>
                            </a>
                            <a class=""nav-item nav-link bg-dark-active""");
            BeginWriteAttribute("href", " href=\"", 3716, "\"", 3723, 0);
            EndWriteAttribute();
            WriteLiteral(@" ng-show=""resolveOffersTab('UseExistingSystem')""
                               ng-class=""{'active': importResolveTab === 'UseExistingSystem'}""
                               ng-click=""setImportResolveTab('UseExistingSystem', $event)"">
                                <i class=""far fa-fw fa-cube""></i> Use existing System
                                <span class=""import-resolve-tab-count"" ng-if=""shouldShowResolveTabCount('UseExistingSystem')"">({{getResolveTabCount('UseExistingSystem')}})</span>
                            </a>
                            <a class=""nav-item nav-link bg-dark-active""");
            BeginWriteAttribute("href", " href=\"", 4335, "\"", 4342, 0);
            EndWriteAttribute();
            // End Point is the last of the typed Use existing tabs. All four typed keys, plus
            // UseExisting, open the single shared results panel further down.
            WriteLiteral(@" ng-show=""resolveOffersTab('UseExistingEndPoint')""
                               ng-class=""{'active': importResolveTab === 'UseExistingEndPoint'}""
                               ng-click=""setImportResolveTab('UseExistingEndPoint', $event)"">
                                <i class=""far fa-fw fa-right-to-bracket""></i> Use existing End Point
                                <span class=""import-resolve-tab-count"" ng-if=""shouldShowResolveTabCount('UseExistingEndPoint')"">({{getResolveTabCount('UseExistingEndPoint')}})</span>
                            </a>
                            <!-- Actor rows (Systems with a C4 Type filter) and Domain boundaries -->
                            <a class=""nav-item nav-link bg-dark-active""");
            BeginWriteAttribute("href", " href=\"", 5082, "\"", 5089, 0);
            EndWriteAttribute();
            // The generic UseExisting tab swaps its icon on importResolveMatch.EntityKind. Kind 1
            // gets the users-between-lines icon and every other kind gets the cube. The test uses
            // ===, so a kind held as the string '1' would show the cube.
            WriteLiteral(@" ng-show=""resolveOffersTab('UseExisting')""
                               ng-class=""{'active': importResolveTab === 'UseExisting'}""
                               ng-click=""setImportResolveTab('UseExisting', $event)"">
                                <span ng-show=""importResolveMatch.EntityKind === 1""><i class=""far fa-fw fa-users-between-lines""></i></span>
                                <span ng-show=""importResolveMatch.EntityKind !== 1""><i class=""far fa-fw fa-cube""></i></span> Use existing
                                <span class=""import-resolve-tab-count"" ng-if=""shouldShowResolveTabCount('UseExisting')"">({{getResolveTabCount('UseExisting')}})</span>
                            </a>
                            <a class=""nav-item nav-link bg-dark-active""");
            // Create new has no count badge, because no list is shown under it, only a form.
            BeginWriteAttribute("href", " href=\"", 5864, "\"", 5871, 0);
            EndWriteAttribute();
            WriteLiteral(@" ng-show=""resolveOffersTab('CreateNew')""
                               ng-class=""{'active': importResolveTab === 'CreateNew'}""
                               ng-click=""setImportResolveTab('CreateNew', $event)"">
                                <i class=""far fa-fw fa-plus""></i> Create new
                            </a>
                            <a class=""nav-item nav-link bg-dark-active""");
            // Leave unbound has no ng-show, so it is the one tab that is always offered, whatever
            // resolveOffersTab returns for the others. Its label switches to No subject when
            // isSubjectPickerRow is true for the current match.
            BeginWriteAttribute("href", " href=\"", 6270, "\"", 6277, 0);
            EndWriteAttribute();
            WriteLiteral(@"
                               ng-class=""{'active': importResolveTab === 'LeaveUnbound'}""
                               ng-click=""setImportResolveTab('LeaveUnbound', $event)"">
                                <i class=""far fa-fw fa-link-slash""></i>
                                <span ng-show=""isSubjectPickerRow(importResolveMatch)"">No subject</span>
                                <span ng-show=""!isSubjectPickerRow(importResolveMatch)"">Leave unbound</span>
                            </a>
                        </div>
                    </nav>
                </div>
                <div class=""card-body p-0"">

                <!-- Tab: Use existing (shown for UseExisting, UseExistingService, UseExistingSystem, UseExistingContract, UseExistingEndPoint) -->
                <div ng-show=""importResolveTab === 'UseExisting' || importResolveTab === 'UseExistingService' || importResolveTab === 'UseExistingSystem' || importResolveTab === 'UseExistingContract' || importResolveTab === 'UseExistingEndP");
            // This panel's ng-show lists all five Use existing keys explicitly. A new UseExisting*
            // tab has to be added to the condition as well, or selecting it leaves the body empty.
            // The subject note appears on the same isSubjectPickerRow test that relabels the Leave
            // unbound tab.
            WriteLiteral(@"oint'"" class=""import-resolve-use-existing"">
                    <div class=""alert alert-info small mb-0 rounded-0"" ng-show=""isSubjectPickerRow(importResolveMatch)"" data-testid=""import-resolve-subject-note"">
                        <i class=""far fa-fw fa-crosshairs""></i> This boundary is the subject of the Component diagram: the Service or Contract you pick becomes its subject.
                    </div>
                    <!-- Filter bar (dark, Gallerel standard) -->
                    <div class=""px-3 pt-3 pb-2 bg-dark"">
                        <div class=""row"">
                            <div ng-class=""{'col-12': importResolveMatch.EntityKind !== 0, 'col-12 col-sm-6': importResolveMatch.EntityKind === 0}"">
                                <input type=""text"" id=""importResolveSearchInput"" class=""form-control form-control-sm""
                                       ng-model=""importResolveSearchText""
                                       ng-change=""onResolveSearchChange()""
                         ");
            // The search box takes the full row width unless EntityKind is 0, where it shrinks to
            // half on small screens to make room for the C4 Type buttons. Click and focus both
            // route to focusResolveSearchInput. Mousedown propagation is stopped so the press does
            // not reach handlers on enclosing elements. Each keystroke calls onResolveSearchChange
            // through ng-change.
            WriteLiteral(@"              ng-click=""focusResolveSearchInput($event)""
                                       ng-focus=""focusResolveSearchInput($event)""
                                       ng-mousedown=""$event.stopPropagation()""
                                       tabindex=""0""
                                       autocomplete=""off""
                                       placeholder=""Filter the result"" />
                                <div class=""small text-white-50 mt-1"">Type characters to filter and narrow the result set</div>
                            </div>
                            <!-- C4Type filter for Actor (System) entities -->
                            <div class=""col-12 col-sm-6 mt-3 mt-sm-0"" ng-show=""importResolveMatch.EntityKind === 0"">
                                <div class=""btn-group btn-group-sm"" aria-label=""Filter by C4 Type"">
                                    <button type=""button"" class=""btn""
                                        ng-class=""!importResolveC4TypeFilter ? 'b");
            // The filter buttons pass fixed numbers: null for All, 1 for Internal, 2 for External,
            // 3 for Person. All counts as active for any falsy filter value, so null, undefined
            // and 0 all highlight it. The other buttons compare with ===, so only the numbers
            // themselves activate them.
            WriteLiteral(@"tn-primary active' : 'btn-secondary'""
                                            ng-click=""setResolveC4TypeFilter(null)"">All</button>
                                    <button type=""button"" class=""btn""
                                        ng-class=""importResolveC4TypeFilter === 1 ? 'btn-primary active' : 'btn-secondary'""
                                            ng-click=""setResolveC4TypeFilter(1)"">
                                        <i class=""fas fa-fw fa-cube""></i> Internal
                                    </button>
                                    <button type=""button"" class=""btn""
                                        ng-class=""importResolveC4TypeFilter === 2 ? 'btn-primary active' : 'btn-secondary'""
                                            ng-click=""setResolveC4TypeFilter(2)"">
                                        <i class=""fas fa-fw fa-cube""></i> External
                                    </button>
                                    <button type=""button"" class=""bt");
            // Person is the third and last filter value. The button group is shown only for
            // EntityKind 0, which is also the only kind whose search box is narrowed above.
            WriteLiteral(@"n""
                                        ng-class=""importResolveC4TypeFilter === 3 ? 'btn-primary active' : 'btn-secondary'""
                                            ng-click=""setResolveC4TypeFilter(3)"">
                                        <i class=""fas fa-fw fa-user""></i> Person
                                    </button>
                                </div>
                                <div class=""small text-white-50 mt-1"">Filter by C4 Type</div>
                            </div>
                        </div>
                    </div>
                    <div class=""small text-muted px-3 pt-2"" ng-show=""importResolveLoadingEntities"">
                        <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading...
                    </div>
                    <div class=""small text-muted px-3 pt-3 pb-2 import-resolve-results-summary""
                         data-testid=""import-resolve-summary""
                         ng-show=""!importResolveLoadingEntities && ((importRes");
            // The summary needs loading to be finished and at least one non-zero total. The `|| 0`
            // guards turn an undefined total into 0 both for the test and for display. For
            // example, with importResolveTotalItems 42, ten filtered rows and a summary total of
            // 42, it reads 42, a label, found, then Showing 10 of 42.
            // getResolveEntityTypeCountLabel receives each number separately, so the two labels
            // can differ.
            WriteLiteral(@"olveTotalItems || 0) > 0 || getResolveSummaryTotalItems() > 0)"">
                        {{importResolveTotalItems || 0}}
                        {{getResolveEntityTypeCountLabel(importResolveTotalItems || 0)}}
                        found.
                        Showing {{importResolveFilteredEntities.length || 0}} of {{getResolveSummaryTotalItems()}}
                        {{getResolveEntityTypeCountLabel(getResolveSummaryTotalItems())}}
                    </div>
                    <div class=""import-resolve-results-panel"">
                    <div class=""table-responsive import-resolve-results-table"">
                        <table class=""table table-sm table-hover table-sm-header-light border border-top-0 mb-0"">
                            <thead>
                                <tr>
                                    <th class=""table-col-checkbox""></th>
                                    <th><i class=""far fa-fw fa-arrow-down-a-z""></i> Name</th>
                                    <th");
            // The two C4 columns appear only for EntityKind 1, making the table five columns wide
            // for that kind and three for the others. The empty-row colspan further down
            // hard-codes that same 5 or 3, so adding or removing a column means changing both.
            // Rows are tracked by EntityId, and AngularJS's ngRepeat throws on duplicate track-by
            // keys, so the list must not repeat an id. Double-click runs selectResolveEntity
            // before confirmImportResolve(true), so the confirm sees the row that was just
            // clicked. Enter selects through the && short-circuit and does not confirm.
            WriteLiteral(@" class=""text-muted"" ng-show=""importResolveMatch.EntityKind === 1"">Boundary Type</th>
                                    <th class=""text-muted"" ng-show=""importResolveMatch.EntityKind === 1"">Type Label</th>
                                    <th class=""text-right c4-col-100"">ID</th>
                                </tr>
                            </thead>
                            <tbody>
                                <tr ng-repeat=""entity in importResolveFilteredEntities track by entity.EntityId""
                                    ng-click=""selectResolveEntity(entity)""
                                    ng-dblclick=""selectResolveEntity(entity); confirmImportResolve(true)""
                                    ng-keydown=""$event.key === 'Enter' && selectResolveEntity(entity)""
                                    ng-class=""{'bg-secondary': isResolveEntitySelected(entity)}""
                                    class=""c4-click-row"">
                                    <td class=""table-col-checkbox");
            // The selection marker is a pair of spans with opposite ng-show tests on
            // isResolveEntitySelected, showing a green check when selected and an empty circle
            // otherwise. The row's bg-secondary class uses the same test.
            WriteLiteral(@" align-middle"">
                                        <span ng-show=""isResolveEntitySelected(entity)"">
                                            <i class=""far fa-fw fa-circle-check text-success""></i>
                                        </span>
                                        <span ng-show=""!isResolveEntitySelected(entity)"">
                                            <i class=""far fa-fw fa-circle text-muted""></i>
                                        </span>
                                    </td>
                                    <td>
                                        <span class=""mr-1"" ng-if=""entity.ComponentTypeIconReference"">
                                            <component-type-icon source=""entity.ComponentTypeIconSource"" reference=""entity.ComponentTypeIconReference""></component-type-icon>
                                        </span>
                                        <span ng-if=""!entity.ComponentTypeIconReference"" ng-bind-html=""IconHelper.getIcon('m");
            // A row uses the component-type icon when ComponentTypeIconReference is set. Otherwise
            // it asks IconHelper.getIcon for markup, passing 'mr-1 ' joined with whatever class
            // string getResolveEntityIconClass returns, with the space keeping the two as separate
            // classes. The mismatch marker needs importResolveExpectedC4Type to be truthy and the
            // entity's C4Type to differ from it under !==. A missing expected type therefore never
            // warns, while a number compared against the same value held as a string always does.
            WriteLiteral(@"r-1 ' + getResolveEntityIconClass(entity))""></span>
                                        {{entity.EntityName}}
                                        <span class=""text-muted small ml-1"" ng-show=""entity.C4TypeLabel"">({{entity.C4TypeLabel}})</span>
                                        <span class=""ml-1"" ng-show=""importResolveExpectedC4Type && entity.C4Type !== importResolveExpectedC4Type""
                                              title=""C4 Type mismatch: expected {{getC4TypeLabel(importResolveExpectedC4Type)}}, but this entity is {{entity.C4TypeLabel || 'None'}}. This may cause diagram inaccuracies.""
                                              data-toggle=""tooltip"">
                                            <i class=""fas fa-triangle-exclamation text-warning""></i>
                                        </span>
                                    </td>
                                    <!-- C4 columns for Domain entity rows -->
                                    <td class=""text-muted ");
            // Both C4 cells fall back to an em dash when the label is empty, so kind-1 rows always
            // fill all five columns. DefaultBoundaryTypeIcon is applied through ng-class next to
            // the fixed fa-fw class.
            WriteLiteral(@"small"" ng-show=""importResolveMatch.EntityKind === 1"">
                                        <span ng-show=""entity.DefaultBoundaryTypeLabel"">
                                            <i ng-class=""entity.DefaultBoundaryTypeIcon"" class=""fa-fw mr-1""></i>{{entity.DefaultBoundaryTypeLabel}}
                                        </span>
                                        <span ng-show=""!entity.DefaultBoundaryTypeLabel"">&mdash;</span>
                                    </td>
                                    <td class=""text-muted small"" ng-show=""importResolveMatch.EntityKind === 1"">
                                        <span ng-show=""entity.DefaultTypeLabel"">{{entity.DefaultTypeLabel}}</span>
                                        <span ng-show=""!entity.DefaultTypeLabel"">&mdash;</span>
                                    </td>
                                    <td class=""text-muted small text-right"">
                                        <span ng-show=""entity.Description"" title=""{{en");
            // The quote icon carries the Description as its title and appears only when one
            // exists. The ID cell is always written. The empty-state row needs both zero filtered
            // entities and no load in progress, so it does not flash while results are still
            // arriving.
            WriteLiteral(@"tity.Description}}"">
                                            <i class=""far fa-fw fa-quote-right mr-1""></i>
                                        </span>
                                        ID: {{entity.EntityId}}
                                    </td>
                                </tr>
                                <tr ng-show=""importResolveFilteredEntities.length === 0 && !importResolveLoadingEntities"">
                                    <td ng-attr-colspan=""{{importResolveMatch.EntityKind === 1 ? 5 : 3}}"" class=""text-center text-muted py-3"">No entities found</td>
                                </tr>
                            </tbody>
                        </table>
                    </div>
                    <div class=""import-resolve-results-footer""
                         ng-show=""!importResolveLoadingEntities && (importResolveTotalItems || 0) > 0"">
                        <div ng-cloak class=""ng-table-pager import-resolve-results-footer-controls"">
               ");
            // The footer is hidden while loading or when the total is zero. The page list inside
            // it shows only when resolveMaxPage() is above 1, but the page-size buttons stay
            // visible for a single page. The previous link always asks for importResolvePage - 1.
            // At page 3 it requests page 2, and at page 1 the list item carries the disabled
            // class.
            WriteLiteral(@"             <ul class=""pagination ng-table-pagination mb-0""
                                data-testid=""import-resolve-pagination""
                                ng-show=""resolveMaxPage() > 1"">
                                <li class=""page-item"" ng-class=""{'disabled': importResolvePage <= 1}"">
                                    <a");
            BeginWriteAttribute("href", " href=\"", 17884, "\"", 17891, 0);
            EndWriteAttribute();
            WriteLiteral(@"
                                       class=""page-link""
                                       data-testid=""import-resolve-page-prev""
                                       aria-label=""Previous page""
                                       ng-click=""resolveGoToPage(importResolvePage - 1)""
                                       title=""Previous"">&laquo;</a>
                                </li>
                                <li class=""page-item""
                                    ng-repeat=""p in resolvePageNumbers()""
                                    ng-class=""{'active': p === importResolvePage}"">
                                    <a");
            // Page numbers come from resolvePageNumbers() on every digest. ng-attr-aria-current
            // evaluates to undefined on inactive pages, which makes AngularJS leave the attribute
            // off. So only the current page is announced as the page. Each link also gets a
            // data-testid built from its number, for example import-resolve-page-4.
            BeginWriteAttribute("href", " href=\"", 18549, "\"", 18556, 0);
            EndWriteAttribute();
            WriteLiteral(@"
                                       class=""page-link""
                                       ng-attr-aria-current=""{{p === importResolvePage ? 'page' : undefined}}""
                                       ng-attr-data-testid=""{{'import-resolve-page-' + p}}""
                                       ng-click=""resolveGoToPage(p)"">{{p}}</a>
                                </li>
                                <li class=""page-item"" ng-class=""{'disabled': importResolvePage >= resolveMaxPage()}"">
                                    <a");
            // Next is marked disabled once importResolvePage reaches resolveMaxPage(). At page 5
            // of 5 it still names page 6 in its click.
            BeginWriteAttribute("href", " href=\"", 19098, "\"", 19105, 0);
            EndWriteAttribute();
            WriteLiteral(@"
                                       class=""page-link""
                                       data-testid=""import-resolve-page-next""
                                       aria-label=""Next page""
                                       ng-click=""resolveGoToPage(importResolvePage + 1)""
                                       title=""Next"">&raquo;</a>
                                </li>
                            </ul>
                            <div class=""ng-table-counts btn-group"" data-testid=""import-resolve-page-sizes"">
                                <button ng-repeat=""size in importResolvePageSizeOptions""
                                        type=""button""
                                        class=""btn btn-secondary""
                                        ng-attr-aria-label=""{{'Show ' + size + ' per page'}}""
                                        ng-attr-data-testid=""{{'import-resolve-page-size-' + size}}""
                                        ng-class=""{'active': importResolveP");
            // The size buttons repeat over importResolvePageSizeOptions. The active one is found
            // with ===, so importResolvePageSize has to hold the same type as the option values.
            // The choice goes to resolveSetPageSize.
            WriteLiteral(@"ageSize === size}""
                                        ng-click=""resolveSetPageSize(size)"">
                                    <span ng-bind=""size""></span>
                                </button>
                            </div>
                        </div>
                    </div>
                    </div>
                    <!-- Component Type of selected entity (read-only, if Mapify enabled) -->
                    <div ng-if=""hasMapify && importResolveFormData.selectedEntityId"" class=""px-3 pt-2 d-flex align-items-center"">
                        <small class=""text-muted mr-2"">Component Type:</small>
                        <span ng-if=""getResolveSelectedEntity() && getResolveSelectedEntity().ComponentTypeId"">
                            <component-type-icon source=""getResolveSelectedEntity().ComponentTypeIconSource""
                                                 reference=""getResolveSelectedEntity().ComponentTypeIconReference""></component-type-icon>
                         ");
            // This block uses ng-if, so it leaves the DOM entirely when hasMapify is false or no
            // entity id is selected. The read-only view calls getResolveSelectedEntity() on each
            // binding and falls back to None assigned when that returns nothing or has no
            // ComponentTypeId. The pencil passes the selected entity's own ComponentTypeId to
            // openResolveEditComponentType. The Create new form passes
            // importResolveFormData.componentTypeId to the same function.
            WriteLiteral(@"   <small class=""ml-1"">{{getResolveSelectedEntity().ComponentTypeName}}</small>
                            <button type=""button"" class=""btn btn-sm btn-secondary ml-1 py-0 n-icon-btn"" title=""Edit Component Type""
                                    ng-click=""openResolveEditComponentType(getResolveSelectedEntity().ComponentTypeId)"">
                                <i class=""fas fa-pencil""></i>
                            </button>
                        </span>
                        <small ng-if=""!getResolveSelectedEntity() || !getResolveSelectedEntity().ComponentTypeId"" class=""text-muted"">None assigned</small>
                    </div>
                    <!-- C4 Type mismatch warning -->
                    <div class=""alert alert-warning small py-2 mx-3 mt-2"" ng-show=""isResolveC4TypeMismatch()"">
                        <i class=""fas fa-triangle-exclamation mr-1""></i>
                        <strong>C4 Type mismatch:</strong>
                        The Mermaid diagram expects a <strong>{{getC");
            // The warning text is assembled from three helpers: the expected type's label, the
            // selected entity's name, and its C4 Type label. Whether the box shows at all depends
            // only on isResolveC4TypeMismatch(), not on the per-row marker test.
            WriteLiteral(@"4TypeLabel(importResolveExpectedC4Type)}}</strong>,
                        but the selected entity &ldquo;{{getSelectedResolveEntityName()}}&rdquo; has C4 Type
                        <strong>{{getSelectedResolveEntityC4TypeLabel()}}</strong>.
                        This may cause the entity to render incorrectly on the diagram. Consider changing the entity's C4 Type or selecting a different entity.
                    </div>
                </div>

                <!-- Tab: Create new -->
                <div ng-show=""importResolveTab === 'CreateNew'"" class=""p-3"">
                    <!-- Entity type display (always maps to System for Actor rows) -->
                    <div class=""form-group"" ng-show=""importResolveMatch.EntityKind === 0"">
                        <div><strong>Repository Entity</strong></div>
                        <input type=""text"" class=""form-control form-control-sm"" readonly value=""System"" />
                        <small class=""form-text text-muted"">In Gallerel, Persons,");
            // For EntityKind 0 the type box is fixed to System, in line with the note that Persons
            // and both System kinds are stored as Systems. Every other kind shows
            // getRepositoryTypeLabel for the match instead. Both inputs are read-only, so the
            // entity type cannot be edited here.
            WriteLiteral(@" Internal Systems, and External Systems are all stored as System entities with different C4 Type values.</small>
                    </div>
                    <!-- Fixed entity type display for Container/Boundary rows -->
                    <div class=""form-group"" ng-show=""importResolveMatch.EntityKind !== 0"">
                        <div><strong>Entity Type</strong></div>
                        <input type=""text"" class=""form-control form-control-sm"" readonly
                               value=""{{getRepositoryTypeLabel(importResolveMatch)}}"" />
                    </div>

                    <div class=""form-group"">
                        <label for=""importResolveTargetName"" title=""The display name for this entity in Gallerel. It will be created in the Repository and can be edited later.""><strong>Name</strong> <span class=""text-danger"">*</span></label>
                        <input type=""text"" id=""importResolveTargetName"" class=""form-control form-control-sm""
                               n");
            // Name and Description bind into importResolveFormData. The red asterisk is only a
            // visual cue, because the input has no required attribute, and whether Confirm needs a
            // name is left to isResolveConfirmEnabled.
            WriteLiteral(@"g-model=""importResolveFormData.targetName""
                               placeholder=""Enter name for the new entity"" />
                    </div>

                    <!-- Description field -->
                    <div class=""form-group"">
                        <label for=""importResolveDescription"" title=""Optional free-text description. Visible on the entity detail page in Repository."">Description</label>
                        <textarea id=""importResolveDescription"" class=""form-control form-control-sm""
                                  ng-model=""importResolveFormData.description""
                                  rows=""2""
                                  placeholder=""Optional description""></textarea>
                    </div>

                    <!-- Default Boundary Type for Domain (Boundary) rows -->
                    <div class=""form-group"" ng-show=""importResolveMatch.EntityKind === 1"">
                        <div><strong>Default Boundary Type</strong></div>
                     ");
            // Unlike the text fields, the boundary type binds to importResolveSelectedBoundaryType
            // directly on the scope rather than into importResolveFormData, and it holds the whole
            // option object, since the repeat has no `as` clause. The Id badge is skipped for an
            // option whose Value is null.
            WriteLiteral(@"   <ui-select ng-model=""importResolveSelectedBoundaryType"" theme=""bootstrap"" class=""form-control-sm"">
                            <ui-select-match placeholder=""Select Boundary Type..."">
                                <span ng-if=""$select.selected"">
                                    <span ng-bind-html=""IconHelper.getIcon($select.selected.Icon)""></span> {{$select.selected.Name}}
                                </span>
                            </ui-select-match>
                            <ui-select-choices repeat=""opt in c4BoundaryTypeOptions | filter: {Name: $select.search}"" refresh-delay=""200"">
                                <div class=""float-right align-top"" ng-if=""opt.Value !== null"">
                                    <sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{opt.Value}}</sup>
                                </div>
                                <div>
                                    <i class=""{{opt.Icon}} d-inline mr-2""></i>
                            ");
            // The highlight filter marks the current search text inside each option name, and
            // ng-bind-html inserts the result as markup. refresh-delay holds back refreshes for
            // 200 ms while typing.
            WriteLiteral(@"        <span ng-bind-html=""opt.Name | highlight: $select.search""></span>
                                </div>
                            </ui-select-choices>
                        </ui-select>
                        <small class=""form-text text-muted"">Default boundary type seed for new C4 diagram boundaries. Auto-detected from the Mermaid markup.</small>
                    </div>

                    <!-- Default Type Label for Domain (Boundary) rows -->
                    <div class=""form-group"" ng-show=""importResolveMatch.EntityKind === 1"">
                        <label for=""importResolveTypeLabel"">Default Type Label</label>
                        <input type=""text"" id=""importResolveTypeLabel"" class=""form-control form-control-sm""
                               ng-model=""importResolveFormData.defaultTypeLabel""
                               placeholder=""e.g. Azure Region, On-Premise""
                               maxlength=""100"" />
                        <small class=""form-text tex");
            // The type label is capped at 100 characters by maxlength, which only limits typing in
            // the browser. The C4 Type picker's repeat stores ('' + opt.Value), so picking an
            // option with Value 3 leaves the string '3' in importResolveFormData.c4Type. The
            // filter buttons above use the plain numbers 1 to 3. onResolveC4TypeChanged runs after
            // every change.
            WriteLiteral(@"t-muted"">Default type label seed for new C4 diagram boundaries. Auto-detected from the Mermaid markup.</small>
                    </div>

                    <!-- C4 Type selector for Actor (System) rows -->
                    <div class=""form-group"" ng-show=""importResolveMatch.EntityKind === 0"">
                        <label for=""importResolveC4Type""><strong>C4 Type</strong></label>
                        <ui-select ng-model=""importResolveFormData.c4Type"" ng-change=""onResolveC4TypeChanged()"" theme=""bootstrap"" class=""form-control-sm"" input-id=""importResolveC4Type"">
                            <ui-select-match placeholder=""Select C4 Type..."">{{$select.selected.Name}}</ui-select-match>
                            <ui-select-choices repeat=""('' + opt.Value) as opt in c4SystemTypeOptions | filter: {Name: $select.search}"">{{opt.Name}}</ui-select-choices>
                        </ui-select>
                        <small class=""form-text text-muted"">Classifies this System for C4 diagrams. Auto-detect");
            // Person Role is shown only for EntityKind 0 when isResolvePersonType() is true.
            // Because this is ng-show, a role already typed stays in
            // importResolveFormData.c4PersonRole after the type changes away from Person.
            WriteLiteral(@"ed from the Mermaid element type.</small>
                    </div>

                    <!-- C4 Person Role (shown when C4 Type is Person) -->
                    <div class=""form-group"" ng-show=""importResolveMatch.EntityKind === 0 && isResolvePersonType()"">
                        <label for=""importResolvePersonRole"">Person Role</label>
                        <input type=""text"" id=""importResolvePersonRole"" class=""form-control form-control-sm""
                               ng-model=""importResolveFormData.c4PersonRole""
                               placeholder=""e.g. Customer, Partner, Administrator"" />
                        <small class=""form-text text-muted"">Role description displayed beneath the Person shape in C4 diagrams.</small>
                    </div>

                    <!-- Position Hint (shown for System/Actor entities only, not Services) -->
                    <div class=""form-group"" ng-show=""importResolveMatch.EntityKind === 0"">
                        <label for=""importRes");
            // The position hint stores opt.Value as it is, with no string conversion. So its model
            // keeps the option's own value type, unlike the C4 Type model just above.
            WriteLiteral(@"olvePositionHint"">Position Hint</label>
                        <ui-select ng-model=""importResolveFormData.c4PositionHint"" theme=""bootstrap"" class=""form-control-sm"" input-id=""importResolvePositionHint"">
                            <ui-select-match placeholder=""Select Position Hint..."">{{$select.selected.Name}}</ui-select-match>
                            <ui-select-choices repeat=""opt.Value as opt in c4PositionHintOptions | filter: {Name: $select.search}"">{{opt.Name}}</ui-select-choices>
                        </ui-select>
                        <small class=""form-text text-muted"">Default position when this entity is placed on a C4 diagram. Auto-detected from the Mermaid markup.</small>
                    </div>

                    <!-- Container Type selector for Container rows -->
                    <div class=""form-group"" ng-show=""importResolveMatch.EntityKind === 2"">
                        <div>Container Type</div>
                        <ui-select ng-model=""importResolveSelectedContain");
            // The container type picker is for EntityKind 2. Like the boundary picker, it binds a
            // whole option object to its own scope value rather than into importResolveFormData.
            // Its Id badge has no null check, so every option shows one.
            WriteLiteral(@"erType"" theme=""bootstrap"" class=""form-control-sm"">
                            <ui-select-match placeholder=""Select Container Type..."">
                                <span ng-if=""$select.selected"">
                                    <span ng-bind-html=""IconHelper.getIcon($select.selected.Icon)""></span> {{$select.selected.Name}}
                                </span>
                            </ui-select-match>
                            <ui-select-choices repeat=""opt in c4ContainerTypeOptions | filter: {Name: $select.search}"" refresh-delay=""200"">
                                <div class=""float-right align-top"">
                                    <sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{opt.Value}}</sup>
                                </div>
                                <div>
                                    <i class=""{{opt.Icon}} d-inline mr-2""></i>
                                    <span ng-bind-html=""opt.Name | highlight: $select.search""></span>
 ");
            // C4 Technology, like Container Type above it, is shown only for kind 2 rows and binds
            // into importResolveFormData.c4Technology.
            WriteLiteral(@"                               </div>
                            </ui-select-choices>
                        </ui-select>
                        <small class=""form-text text-muted"">The C4 architectural category of this service — determines its icon and label in C4 Container diagrams. Examples: API = a backend service exposed over HTTP/gRPC; Database = a data store; MessageBus = an async messaging system (e.g. Azure Service Bus). Choose the type that best describes what the technology does, not what it is built with.</small>
                    </div>

                    <div class=""form-group"" ng-show=""importResolveMatch.EntityKind === 2"">
                        <label for=""importResolveC4Technology"">C4 Technology</label>
                        <input type=""text""
                               id=""importResolveC4Technology""
                               class=""form-control form-control-sm""
                               ng-model=""importResolveFormData.c4Technology""
                         ");
            // The component-type section uses ng-if on hasMapify, so when the flag is off the
            // picker and its preview are never linked into the page.
            WriteLiteral("      placeholder=\"e.g. ASP.NET Core, Azure Service Bus, Oracle\" />\r\n                        <small class=\"form-text text-muted\">The technology stack or product name. Displayed as a subtitle beneath the service name in C4 diagrams. Saved to the Service record and visible on the Service detail page.</small>\r\n                    </div>\r\n\r\n                    <!-- Component Type selector (if Mapify enabled) -->\r\n                    <div class=\"form-group\" ng-if=\"hasMapify\">\r\n                        ");
#nullable restore
#line 301 "/Sources/Gallerel/Gallerel.WebClient/Views/Shared/Admin/Repository/_C4ImportResolveModal.cshtml"
                   // The picker partial renders on the server, and each string set on
                   // ComponentTypePickerPart is an Angular expression or scope name that the
                   // client evaluates. So NgModel, Director, LoadFunction and the three callbacks
                   // must match names on the scope. Renaming one of them in the controller
                   // silently breaks the picker. OnSelect hands the chosen $item to
                   // onResolveSelectedComponentTypeChanged. EditClick reads
                   // importResolveFormData.componentTypeId at click time.
                   Write(await Html.PartialAsync("Parts/_ComponentTypePicker", new ComponentTypePickerPart()
                   {
                       ElementId = "importResolveComponentType",
                       CssClass = null,
                       NgModel = "importResolveSelectedComponentType",
                       LoadFunction = "importResolveCtDirector.load",
                       Director = "importResolveCtDirector",
                       OnSelect = "onResolveSelectedComponentTypeChanged($item)",
                       EditClick = "openResolveEditComponentType(importResolveFormData.componentTypeId)",
                       NewClick = "openResolveNewComponentType()",
                       ShowIdInMatch = true,
                       ShowNoChoice = true,
                       TestId = "import-resolve-ct-select",
                       EditTestId = "import-resolve-ct-edit-btn",
                       NewTestId = "import-resolve-ct-create-btn",
                   }));

#line default
#line hidden
#nullable disable
            // The preview needs both a componentTypeId and a result from
            // getSelectedResolveComponentType(). The suggestion chips show only while suggestions
            // exist and no componentTypeId is set, so the two blocks never appear together. The
            // chips are tracked by $index, which lets the list hold duplicate entries without
            // ngRepeat throwing.
            WriteLiteral("\r\n                        <!-- Icon preview (read-only) -->\r\n                        <div ng-if=\"importResolveFormData.componentTypeId && getSelectedResolveComponentType()\" class=\"mt-1\">\r\n                            <component-type-icon source=\"getSelectedResolveComponentType().IconSource\"\r\n                                                 reference=\"getSelectedResolveComponentType().IconReference\"></component-type-icon>\r\n                            <small class=\"text-muted ml-1\">{{ getSelectedResolveComponentType().Name }}</small>\r\n                        </div>\r\n                        <!-- Component Type suggestions -->\r\n                        <div ng-if=\"importResolveComponentTypeSuggestions.length > 0 && !importResolveFormData.componentTypeId\"\r\n                             class=\"mt-1\">\r\n                            <small class=\"text-muted\">Suggested Component Types:</small>\r\n                                <button type=\"button\" ng-repeat=\"s in importResolveComponentTypeSuggestions track by $index\"\r\n    ");
            WriteLiteral(@"                                class=""icon-suggestion-chip mr-1 ml-1 border-0 bg-transparent c4-icon-suggestion-chip"" title=""{{s.Name}}""
                                  ng-click=""applyComponentTypeSuggestion(s)""
                                    >
                                <component-type-icon source=""s.IconSource"" reference=""s.IconReference""></component-type-icon>
                                <small>{{s.Name}}</small>
                            </button>
                        </div>
                        <small class=""form-text text-muted"">Assigns a visual icon/category to this entity for C4 diagrams</small>
                        <small class=""form-text text-muted"">Unlike Container Type (which is a fixed C4 architecture category), Component Type is a custom label and icon you define in Mapify. Use it for organisation-specific groupings or to override the default C4 icon with an Azure, AWS, or custom SVG icon.</small>
                    </div>
                </div>

        ");
            // The Leave unbound panel swaps both its heading and its explanation on
            // isSubjectPickerRow. Those are the same test and the same two wordings as its tab
            // label, which keeps the tab and the panel in step.
            WriteLiteral(@"        <!-- Tab: Leave unbound (every row; on an L3's subject boundary: no subject) -->
                <div ng-show=""importResolveTab === 'LeaveUnbound'"" class=""p-3"">
                    <div class=""text-center py-4"">
                        <i class=""far fa-link-slash fa-2x text-muted mb-3 d-block""></i>
                        <h6 class=""text-muted"" ng-show=""!isSubjectPickerRow(importResolveMatch)"">Leave unbound</h6>
                        <h6 class=""text-muted"" ng-show=""isSubjectPickerRow(importResolveMatch)"">No subject</h6>
                        <p class=""text-muted small mb-0"" ng-show=""!isSubjectPickerRow(importResolveMatch)"">
                            This element will be imported as an unbound diagram element with no Repository binding.
                            You can bind it later in the Designer.
                        </p>
                        <p class=""text-muted small mb-0"" ng-show=""isSubjectPickerRow(importResolveMatch)"">
                            The Component diagram ");
            // Both confirm buttons share isResolveConfirmEnabled() and differ only in the flag
            // passed to confirmImportResolve. false keeps the dialog open and true closes it. A
            // double-click on a result row also passes true. Cancel goes through
            // cancelImportResolve(), while the header close link calls importResolveModal.close().
            WriteLiteral(@"will be imported without a subject. You can set its subject later in Edit Properties.
                        </p>
                    </div>
                </div>

                </div><!-- /card-body -->
                </div><!-- /card -->
            </div>
            <div class=""modal-footer"">
                <div class=""btn-group"">
                    <button type=""button"" class=""btn btn-success"" ng-click=""confirmImportResolve(false)""
                            ng-disabled=""!isResolveConfirmEnabled()"">
                        <i class=""fas fa-fw fa-check""></i> Confirm
                    </button>
                    <button type=""button"" class=""btn btn-success"" ng-click=""confirmImportResolve(true)""
                            ng-disabled=""!isResolveConfirmEnabled()"">
                        <i class=""fas fa-fw fa-check""></i> Confirm and close
                    </button>
                    <button type=""button"" class=""btn btn-primary"" ng-click=""cancelImportResolve()"">
         ");
            // Closes the button group, footer, content, dialog and modal divs opened at the top,
            // in reverse order of opening.
            WriteLiteral("               <i class=\"fas fa-fw fa-xmark\"></i> Cancel\r\n                    </button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled from the request's services when the page is
        /// activated, before ExecuteAsync runs. Their private setters keep the markup code from
        /// replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        /// <summary>
        /// The remaining injected properties are the standard helpers a Razor page exposes: model
        /// expressions, URL building, view components, JSON and HTML.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is the helper used by the PartialAsync call that renders the component-type picker.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
