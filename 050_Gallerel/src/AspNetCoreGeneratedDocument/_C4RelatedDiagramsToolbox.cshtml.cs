/*
 * Renders the Related Diagrams side panel: a tab, a header, and a body that lists the current
 * diagram's links, either grouped by direction or as a flat fallback. All of it is driven by the
 * AngularJS _rt state object and rt* scope functions. One server-side value, canModifyC4, is
 * computed before any output and gates every Remove button and the confirmation modal, so users
 * without the edit permission receive none of that markup. For a removal, a Remove button passes
 * its entry to rtOpenRemoveTargetConfirm. The modal then reads _rt.removeTarget and calls
 * rtExecuteRemoveTarget or rtCancelRemoveTarget, and the outcome appears through _rt.removeResult
 * or _rt.removeError at the top of the body.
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
    using global::Microsoft.AspNetCore.Authorization;
    using global::Gallerel.Libraries.Authorization.Policies;
#line hidden
    using global::System.Net.Mail;
    using global::System.Security.Claims;
    using global::Microsoft.AspNetCore.Hosting;
    using global::ICSharpCode.SharpZipLib.Zip;
    using global::Newtonsoft.Json;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.Libraries.Model.Config;
    using global::Gallerel.Libraries.Model.Config.Permissions;
    using global::Gallerel.Libraries.Models.Generic;
    using global::Gallerel.Libraries.SecretManagement;
    using global::Gallerel.Libraries.Authorization;
    using global::Gallerel.WebClientCore.Authorization;
    using global::Gallerel.WebClientCore.Controllers;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Config;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line (1,2)-(21,6) "Views/Shared/Admin/Repository/_C4RelatedDiagramsToolbox.cshtml"
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Parts;
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable

    /// <summary>
    /// The Identifier metadata maps this class to its view path. Because the model type is object,
    /// all link data reaches the panel through the Angular scope rather than a server model.
    /// Hot-reload edits replace the type rather than patching it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_C4RelatedDiagramsToolbox.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__C4RelatedDiagramsToolbox : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::System.Object>
    {
        #line hidden
#pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
#pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// This manager is created on first read and then reused, so all tag helper body buffering
        /// on this page goes through one manager tied to StartTagHelperWritingScope and
        /// EndTagHelperWritingScope.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Because of the null check, the manager is built at most once per page object,
                // and later reads return that same instance.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        #pragma warning disable 1998
        /// <summary>
        /// Writes the panel in document order. There are two server-side branches on canModifyC4
        /// inside the lists and a third after the panel for the modal. Each partial is awaited
        /// before writing continues, so the header and modal output sit exactly where their calls
        /// appear.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (22,1)-(143,6) "Views/Shared/Admin/Repository/_C4RelatedDiagramsToolbox.cshtml"

// Evaluated once per render, from the EditC4ReportingDiagram permission and the current scoped
// settings, before any markup is written. Reusing this one value for the grouped buttons, the flat
// buttons and the modal keeps all three in agreement within a render. A permission change shows up
// only when the page is rendered again.
var canModifyC4 = Html.IsPermitted(PermissionObjectTypes.EditC4ReportingDiagram, _scopedSettings.Settings);

#line default
#line hidden
#nullable disable
            // ng-show on _rt keeps the panel in the DOM but hidden until the scope holds an _rt
            // object, whereas the steps panel is removed entirely. The enter and leave handlers
            // receive $event, and focus events reuse them. The tab badge calls rtBadgeCount()
            // twice and each tooltip function once. Angular re-runs these calls on every digest,
            // so they must stay cheap and free of side effects.
            WriteLiteral(@"
<!-- Related Diagrams toolbox (collapsible / pinnable) -->
<div class=""c4-related-toolbox""
     ng-class=""{'is-expanded': _rt.expanded, 'is-pinned': _rt.pinned}""
    ng-show=""_rt""
    ng-mouseenter=""rtMouseEnter($event)""
    ng-mouseleave=""rtMouseLeave($event)""
    ng-focusin=""rtMouseEnter($event)""
    ng-focusout=""rtMouseLeave($event)""
     data-testid=""related-diagrams-panel"">

    <button type=""button""
            class=""c4-related-toolbox-tab""
            ng-click=""rtToggle()""
          aria-label=""{{rtTabTooltip()}}""
            title=""{{rtTabTooltip()}}"">
        <span class=""c4-related-toolbox-tab-icon"">
            <i class=""fa-regular fa-fw fa-link""></i>
        </span>
        <span class=""badge badge-info badge-pill"" ng-if=""rtBadgeCount() > 0"" title=""{{rtBadgeTooltip()}}"">{{rtBadgeCount()}}</span>
        <span class=""c4-related-toolbox-tab-label"">Related</span>
    </button>

    <div class=""card"">
        ");
#nullable restore
#line (52,9)-(59,10) "Views/Shared/Admin/Repository/_C4RelatedDiagramsToolbox.cshtml"
    
        // Reuses the shared panel header, with Angular expressions passed as text. CountExpression
        // is the same rtBadgeCount() call as the tab badge, so the header and the tab show one
        // number. This header supplies no leading actions and no pin test id.
        Write(await Html.PartialAsync("Admin/Repository/Parts/_C4PanelHeader", new C4PanelHeaderPart
        {
            IconClass = "fa-regular fa-fw fa-link",
            Title = "Related Diagrams",
            CountExpression = "rtBadgeCount()",
            PanelLabel = "related diagrams panel",
            PinnedExpression = "_rt.pinned",
            PinClick = "rtTogglePin($event)",
            CloseClick = "rtSetExpanded(false)"
        }));
    
#line default
#line hidden
#nullable disable
            // The result alert shows while _rt.removeResult is set, and its dismiss button
            // receives $event. The countdown bar's animation lasts _rt.resultAutoDismissMs, so
            // 4000 yields animation-duration 4000ms, and a value of 0 or less hides the bar. The
            // empty state depends only on rtHasLinks(), not on which list is active. Grouped
            // entries link through c4Routes.diagramDetail with a highlight parameter. A missing
            // name falls back to 'Diagram #' plus the id, so id 42 shows Diagram #42. The scope
            // line appears only for entries that have no SourceNodeId.
            WriteLiteral(@"

        <div class=""c4-related-toolbox-body"">

            <div ng-if=""_rt.removeResult"" class=""alert alert-success alert-dismissible small m-2 py-2 px-3 c4-related-result-inline"" data-testid=""related-remove-result"" aria-live=""polite"">
                <button type=""button""
                        class=""close c4-fs-14""
                        ng-click=""rtDismissRemoveResult($event)""
                        data-testid=""related-remove-result-dismiss""
                        aria-label=""Dismiss the removal result"">
                    <span>&times;</span>
                </button>
                <i class=""fa-regular fa-fw fa-circle-check""></i>
                <strong>{{_rtGetRemoveResultText(_rt.removeResult)}}</strong>
                <div ng-if=""_rt.resultAutoDismissMs > 0"" class=""c4-related-dismiss-bar"" ng-style=""{ 'animation-duration': _rt.resultAutoDismissMs + 'ms' }""></div>
            </div>
            <div ng-if=""_rt.removeError"" class=""alert alert-danger small m-2 py-2 px-3"" data-testid=""related-remove-error"" aria-live=""polite"">
                <i class=""fa-regular fa-fw fa-triangle-exclamation""></i> {{_rt.removeError}}
            </div>

            <div class=""alert alert-light border text-muted small m-2""
                 ng-if=""!rtHasLinks()""
                  aria-live=""polite""
                 data-testid=""related-diagrams-empty-state"">
                <i class=""fa-regular fa-fw fa-circle-info""></i>
                No linked diagrams yet. Use the node details popup in <strong>View</strong> or <strong>Edit</strong> mode to add drill-through links (Edit mode offers more options).
            </div>

            <!-- Grouped view (from view-mode payload) -->
            <div ng-if=""_rt.hasGroupedLinks"">
                <div ng-repeat=""group in _rt.groupedLinkGroups"" class=""c4-link-group"">
                    <div class=""c4-link-group-heading""
                         data-testid=""related-diagrams-group-heading"">
                        <i class=""far fa-fw"" ng-class=""rtGetGroupDirectionIcon(group.name)""></i>
                        {{group.name}}
                    </div>
                    <a ng-repeat=""entry in group.entries""
                       ng-href=""{{c4Routes.diagramDetail(entry.TargetDiagramSetId, entry.TargetDiagramId, rtGetHighlightParam(entry))}}""
                       ng-attr-target=""{{_rt.openInNewTab ? '_blank' : undefined}}""
                       class=""c4-link-entry""
                       data-testid=""related-diagram-link"">
                        <div class=""c4-link-entry-layout"">
                            <div class=""c4-link-entry-body"">
                                <div>
                                    <span class=""c4-link-entry-name"">{{entry.TargetDiagramName || 'Diagram #' + entry.TargetDiagramId}}</span>
                                </div>
                                <div ng-if=""!entry.SourceNodeId && entry.TargetScopeEntityName"" class=""c4-link-entry-scope"">
                                    <i class=""far fa-fw fa-crosshairs""></i> {{entry.TargetScopeEntityName}}
                                </div>
                                <div ng-if=""entry.MatchExplanation"" class=""c4-link-entry-explain"">
                                    <i class=""far fa-fw"" ng-class=""rtGetGroupDirectionIcon(group.name)""></i>{{entry.MatchExplanation}}
                                </div>
                                <div ng-if=""rtGetLandingShapeName(entry)"" class=""c4-link-entry-landing"">
                                    <i class=""far fa-crosshairs""></i> Lands on: {{rtGetLandingShapeName(entry)}}
                                </div>
                                <div ng-if=""entry.LinkSourceType === 1"" class=""c4-link-entry-landing"">
                                    <i class=""far fa-arrow-right-arrow-left""></i> Source and target: {{rtGetLinkSourceSummary(entry)}}
                                </div>
                            </div>
                            <div class=""c4-link-entry-badges"">
                                <span ng-if=""rtGetDiagramTypeName(entry.TargetDiagramType)"" ng-class=""rtGetC4LevelBadgeClass(entry.TargetDiagramType)"" class=""badge-pill c4-link-entry-type-badge"">
                                    <i ng-class=""rtGetC4LevelIconClass(entry.TargetDiagramType)""></i> {{rtGetDiagramTypeName(entry.TargetDiagramType)}}
                                </span>
                                <span ng-if=""entry.LinkSourceLabel"" class=""badge badge-light badge-pill c4-link-entry-type-badge"" ng-attr-title=""{{entry.LinkSourceType === 1 ? ('Shape source: ' + rtGetSourceShapeName(entry) + '. Landing target: ' + rtGetLandingShapeName(entry)) : 'Link source'}}"">
                                    <i class=""far fa-fw"" ng-class=""entry.LinkSourceType === 1 ? 'fa-shapes' : 'fa-database'""></i> {{entry.LinkSourceLabel}}
                                </span>
                                <span class=""badge badge-light badge-pill c4-link-entry-type-badge""
                                      data-testid=""related-diagram-kind-badge""
                                      ng-attr-data-pill-kind=""{{rtGetPillKind(entry).key}}""
                                      ng-attr-title=""{{rtGetPillKind(entry).title}}"">
                                    <i class=""far fa-fw"" ng-class=""rtGetPillKind(entry).icon""></i> {{rtGetPillKind(entry).name}}
                                </span>
                                <span class=""badge badge-light badge-pill c4-link-entry-type-badge""
                                      data-testid=""related-diagram-origin-badge""
                                      ng-attr-title=""{{rtGetLinkOriginTooltip(entry)}}"">
                                    <i class=""far fa-fw"" ng-class=""rtGetLinkOriginIcon(entry)""></i> {{rtGetLinkOriginLabel(entry)}}
                                </span>
                                <span ng-if=""rtIsDraftTarget(entry)""
                                      class=""badge badge-warning badge-pill c4-link-entry-type-badge""
                                      data-testid=""related-diagram-draft-badge""
                                      title=""The target is a Draft: you see it because you may edit its set"">
                                    <i class=""far fa-fw fa-pencil""></i> Draft
                                </span>
");
#nullable restore
#line (164,33)-(172,36) "Views/Shared/Admin/Repository/_C4RelatedDiagramsToolbox.cshtml"
 // This is the server-side gate for the grouped list: without the permission, the button is not in
 // the HTML at all. With the permission, the button still requires !rtIsInferred(entry) on the
 // client, so inferred entries never offer Remove. The button sits inside the entry's anchor and
 // passes $event along with the entry to rtOpenRemoveTargetConfirm.
 if (canModifyC4)
                                {

#line default
#line hidden
#nullable disable
            // The title says the removal covers all matching links to this target in the current
            // diagram, not just this entry. The modal's warning states the same scope, so the two
            // texts should change together.
            WriteLiteral(@"                                    <button type=""button""
                                            ng-if=""!rtIsInferred(entry)""
                                            class=""badge badge-danger badge-pill border-0""
                                            ng-click=""rtOpenRemoveTargetConfirm(entry, $event)""
                                            data-testid=""related-diagram-remove-btn""
                                            title=""Remove this related diagram from all matching links in the current diagram"">
                                        <i class=""far fa-fw fa-link-slash""></i> Remove
                                    </button>
");
#nullable restore
#line (172,38)-(172,39) "Views/Shared/Admin/Repository/_C4RelatedDiagramsToolbox.cshtml"
                                }

#line default
#line hidden
#nullable disable
            // The flat list renders only when there is no grouped payload and _rt.flatLinks is
            // non-empty, so the two lists never appear together, and its hrefs carry no highlight
            // parameter. In both lists, ng-attr-target yields undefined when _rt.openInNewTab is
            // false, which drops the target attribute and keeps navigation in the same tab.
            // LinkSourceType 1 marks a shape-based link. It adds the source-and-target line,
            // switches the source badge icon from fa-database to fa-shapes, and puts both shape
            // names in the badge's tooltip. Any other value gets the generic Link source tooltip.
            WriteLiteral(@"                                <span ng-if=""rtIsCrossSet(entry)"" class=""badge badge-warning badge-pill c4-link-entry-set-badge"" data-testid=""related-diagram-set-badge"">
                                    <i class=""far fa-diagram-nested""></i> {{entry.TargetDiagramSetName}}
                                </span>
                            </div>
                        </div>
                    </a>
                </div>
            </div>

            <!-- Flat fallback (when grouped payload is unavailable) -->
            <div ng-if=""!_rt.hasGroupedLinks && _rt.flatLinks.length > 0"">
                <a ng-repeat=""link in _rt.flatLinks""
                   ng-href=""{{c4Routes.diagramDetail(link.TargetDiagramSetId, link.TargetDiagramId)}}""
                   ng-attr-target=""{{_rt.openInNewTab ? '_blank' : undefined}}""
                   class=""c4-link-entry""
                   data-testid=""related-diagram-link"">
                    <div class=""c4-link-entry-layout"">
                        <div class=""c4-link-entry-body c4-link-entry-body-row"">
                            <i class=""far fa-fw c4-link-entry-leading-icon"" ng-class=""rtGetLinkTypeIcon(link.LinkType)""></i>
                            <span class=""c4-link-entry-name"">{{link.TargetDiagramName || 'Diagram #' + link.TargetDiagramId}}</span>
                        </div>
                        <div ng-if=""link.LinkSourceType === 1"" class=""c4-link-entry-landing"">
                            <i class=""far fa-arrow-right-arrow-left""></i> Source and target: {{rtGetLinkSourceSummary(link)}}
                        </div>
                        <div class=""c4-link-entry-badges"">
                            <span class=""badge badge-info badge-pill c4-link-entry-type-badge"" title=""Link type"">{{rtGetLinkTypeName(link.LinkType)}}</span>
                            <span ng-if=""link.LinkSourceLabel"" class=""badge badge-light badge-pill c4-link-entry-type-badge"" ng-attr-title=""{{link.LinkSourceType === 1 ? ('Shape source: ' + rtGetSourceShapeName(link) + '. Landing target: ' + rtGetLandingShapeName(link)) : 'Link source'}}"">
                                <i class=""far fa-fw"" ng-class=""link.LinkSourceType === 1 ? 'fa-shapes' : 'fa-database'""></i> {{link.LinkSourceLabel}}
                            </span>
                            <span class=""badge badge-light badge-pill c4-link-entry-type-badge""
                                  data-testid=""related-diagram-origin-badge""
                                  ng-attr-title=""{{rtGetLinkOriginTooltip(link)}}"">
                                <i class=""far fa-fw"" ng-class=""rtGetLinkOriginIcon(link)""></i> {{rtGetLinkOriginLabel(link)}}
                            </span>
");
#nullable restore
#line (204,29)-(212,32) "Views/Shared/Admin/Repository/_C4RelatedDiagramsToolbox.cshtml"
 // This is the same server-side gate for the flat list. There is no rtIsInferred check here, so
 // every flat link gets a Remove button when the permission is present.
 if (canModifyC4)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                <button type=""button""
                                        class=""badge badge-danger badge-pill border-0""
                                        ng-click=""rtOpenRemoveTargetConfirm(link, $event)""
                                        data-testid=""related-diagram-remove-btn""
                                        title=""Remove this related diagram from all matching links in the current diagram"">
                                    <i class=""far fa-fw fa-link-slash""></i> Remove
                                </button>
");
#nullable restore
#line (212,34)-(212,35) "Views/Shared/Admin/Repository/_C4RelatedDiagramsToolbox.cshtml"
                            }

#line default
#line hidden
#nullable disable
            // Closes the panel. The modal below is written after the toolbox element, outside it,
            // so hiding or collapsing the panel leaves the modal's markup untouched.
            WriteLiteral(@"                        </div>
                    </div>
                </a>
            </div>

        </div>
    </div>
</div>

");
#nullable restore
#line (223,1)-(231,8) "Views/Shared/Admin/Repository/_C4RelatedDiagramsToolbox.cshtml"
// This uses the same guard as the Remove buttons, so the buttons and the modal are either both
// rendered or both absent.
if (canModifyC4)
{
    // The modal text is HTML that carries Angular bindings on _rt.removeTarget. The count lines
    // compare MatchCount strictly with null, so only null shows the deferred message, while 0
    // shows Found 0 matching link(s). YesDisabled keeps the confirm button disabled while
    // _rt.removeLoading is set or no target is chosen, so it can't be pressed again during a
    // removal.
    Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
    {
        ConfirmModalId = "ConfirmModalRemoveRelatedDiagramTarget",
        AriaLabelledBy = "confirmRemoveRelatedDiagramTargetLabel",
        Title = "Confirm intent to Remove related diagram",
        Text = "<div class=\"alert alert-danger py-2 mb-3\"><i class=\"far fa-fw fa-link-slash mr-1\"></i> <strong>Warning:</strong> This will remove every related-diagram link from the current diagram to <strong>{{_rt.removeTarget.TargetDiagramName}}</strong>, including links attached to multiple nodes or boundaries.</div><p ng-if=\"_rt.removeTarget && _rt.removeTarget.MatchCount !== null\" class=\"mb-0\">Found <strong>{{_rt.removeTarget.MatchCount}}</strong> matching link(s) to remove.</p><p ng-if=\"_rt.removeTarget && _rt.removeTarget.MatchCount === null\" class=\"mb-0\">Matching links will be resolved when the removal is executed.</p>",
        Icon = "<i class=\"far fa-fw fa-link-slash\"></i>",
        YesClick = "rtExecuteRemoveTarget()",
        YesDisabled = "_rt.removeLoading || !_rt.removeTarget",
        NoClick = "rtCancelRemoveTarget()"
    }));
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the Settings passed to IsPermitted when canModifyC4 is computed. It is injected
        /// before ExecuteAsync runs, which is why the permission check can sit at the very top of
        /// the method.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html provides PartialAsync, used for both the header and the modal, as well as the
        /// IsPermitted call behind canModifyC4.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
