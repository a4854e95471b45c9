/*
 * Renders the repository map page as one HTML document. ExecuteAsync writes a style block and an
 * AngularJS container bound to mapDiagramController, then the filter toolbar, a canvas surface
 * with its overlay controls, a right-click context menu and an inspection lens, all in document
 * order. Only a few decisions are made on the server: the controller's init attributes come from
 * Model.GenerateNgInit, several partial views are awaited in place, the fullscreen toggle is left
 * out when Model.InModal is true, and the custom-metadata modal is written only for administrators
 * or users allowed to modify other users' items. Filtering, searching, zooming, history and
 * exports all happen in scope functions named in the markup, so each attribute string must match a
 * member of that controller scope. Warning 1591, which reports public members with no XML doc
 * comments, is switched off for the whole file.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
#line 1 "C:\Program Files\Gallerel\WebClient\Views\_ViewImports.cshtml"
using global::Gallerel.WebClientCore;

#line default
#line hidden
#nullable restore
    using global::Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using Gallerel.Libraries.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using Gallerel.Libraries.Core.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using Gallerel.Libraries.Core.Interfaces;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"

#line default
#line hidden
#nullable disable
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Routing;
    using System.Threading.Tasks;
#nullable restore
#line 23 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
using System.Linq;

#line default
#line hidden
#nullable disable
    // The page is typed to MapDiagramPart, so every Model access below reads that part. The
    // Identifier metadata is the view path that MVC uses to find this page, so it has to stay
    // equal to the view's route path. CreateNewOnMetadataUpdate makes hot reload swap in a new
    // type rather than edit this one in place.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Repository/MapDiagram.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Repository_MapDiagram : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::Gallerel.WebClientCore.Models.Parts.MapDiagramPart>
    #nullable disable
    {
        /// <summary>
        /// The page activator fills this before ExecuteAsync runs. Its Settings object is read
        /// twice during rendering: once to build the init attributes and once for the permission
        /// check that decides whether the metadata modal is written.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        /// <summary>
        /// Like every RazorInject property here, this is set by the page activator, which is why
        /// the setter can stay private; callers never assign it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// This is the model-typed HTML helper. ExecuteAsync relies on it to build the init
        /// attributes, to render the partial views, and for the IsAdministrator and IsPermitted
        /// checks near the end.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.MapDiagramPart> Html { get; private set; }
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page in one pass, so the order of the Write and WriteLiteral calls is
        /// the order of the markup. The container's opening tag is split across three writes: a
        /// literal that stops after the ng-controller attribute, the init attributes, and then a
        /// literal that begins with '&gt;'. Reordering those writes would break the tag.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // The first rule on .map-filter-btn stops pointer events on a button's children, so a
            // click on the inner checkbox or label lands on the button itself. Only the button's
            // ng-click then changes the setting; otherwise the label would also toggle its bound
            // checkbox natively. The ::before and ::after offsets are moved together with the
            // reduced padding, because one draws the box and the other the tick. The toolbar keeps
            // flex-grow 0 so that the map area below takes all of the remaining height.
            WriteLiteral("\r\n<style>\r\n    .repository-map-container {\r\n        width: 100%;\r\n        height: 100%;\r\n    }\r\n\r\n    .map-filter-btn > * {\r\n        pointer-events: none;\r\n    }\r\n\r\n    .map-filter-btn .custom-control {\r\n        min-height: unset;\r\n        padding-left: 1.1rem;\r\n    }\r\n\r\n    .map-filter-btn .custom-control .custom-control-label::before {\r\n        left: -1.1rem;\r\n    }\r\n\r\n    .map-filter-btn .custom-control .custom-control-label::after {\r\n        left: -1.1rem;\r\n    }\r\n\r\n    .repository-map-container {\r\n        display:flex;\r\n        flex-direction:column;\r\n    }\r\n\r\n    .repository-map-toolbar {\r\n        display:flex;\r\n        flex-direction:column;\r\n        flex-grow:0;\r\n        gap:8px;\r\n    }\r\n\r\n    .repository-map-toolbar .toolbar-icon, .map-context-dropdown .toolbar-icon {\r\n        border-radius:14px;\r\n        width:28px;\r\n        height:28px;\r\n        display:inline-flex;\r\n        justify-content:center;\r\n        align-items:center;\r\n        vertical-align:middle;\r\n        margin-top:-4px;\r\n    }\r\n\r\n    ");
            // svg-container grows into the height the toolbar leaves. It is the positioned
            // ancestor for the overlay, the canvas surface and the inspection lens, which all use
            // absolute positioning. The overlay row turns pointer events off while its control
            // groups turn them back on, so the empty gaps between buttons still pass clicks and
            // drags through to the map underneath.
            WriteLiteral(@".repository-map-container .svg-container {
        flex-grow:1;
        position:relative;
    }

    .repository-map-container .svg-container.maximized {
        position:absolute;
        z-index:1000;
        background-color:white;
        top:0; right:0; left:0; bottom:0;
    }

    /* one row over the canvas: the left stack takes what the right-hand buttons leave, and wraps within it. */
    .repository-map-container .svg-container .map-overlay-toolbar {
        position:absolute;
        top:0;
        left:0;
        right:0;
        padding:0.5rem;
        z-index:2;
        display:flex;
        align-items:flex-start;
        gap:0.5rem;
        pointer-events:none;
    }

    .repository-map-container .svg-container .map-top-right-controls {
        flex:0 0 auto;
        margin-left:auto;
        display:flex;
        gap:4px;
        pointer-events:auto;
    }

    .repository-map-container .svg-container .map-top-left-stack {
        flex:1 1 auto;
        mi");
            // min-width 0 lets this flex item shrink below its content's width. Its children then
            // wrap inside the space the right-hand buttons leave, instead of pushing out under
            // those buttons.
            WriteLiteral(@"n-width:0;
        display:flex;
        flex-direction:column;
        align-items:stretch;
        gap:0.5rem;
        pointer-events:none;
    }

    .repository-map-container .svg-container .map-top-left-controls {
        display:flex;
        align-items:flex-start;
        flex-wrap:wrap;
        gap:0.5rem;
        pointer-events:none;
        max-width:100%;
    }

    .repository-map-container .svg-container .map-top-left-controls > * {
        pointer-events:auto;
    }

    .repository-map-container .svg-container .map-mapify-history {
        pointer-events:auto;
        max-width:100%;
        align-self:flex-start;
    }

    .repository-map-container .svg-container .map-mapify-history .mapify-history-pill {
        display:flex;
        align-items:center;
        flex-wrap:nowrap;
        gap:0.25rem;
        margin-bottom:0;
        padding:0.25rem 0.4rem;
        background-color:rgba(255, 255, 255, 0.96);
        max-width:100%;
    }

    .repository-");
            // Long item names in the history toggle are cut off at 340px. The history menu scrolls
            // once it reaches half of the viewport height, so a long history cannot run off the
            // screen.
            WriteLiteral(@"map-container .svg-container .map-mapify-history .mapify-history-current .dropdown-toggle,
    .repository-map-container .svg-container .map-mapify-history .mapify-history-text {
        max-width:340px;
        overflow:hidden;
    }

    .repository-map-container .svg-container .map-mapify-history .dropdown-menu {
        min-width:18rem;
        max-width:26rem;
        max-height:50vh;
        overflow-y:auto;
    }

    /* fills the row, so it wraps at the width the right-hand buttons leave (its own max-content is unreliable once it wraps) */
    .repository-map-container .svg-container .map-view-controls {
        display:flex;
        align-items:center;
        flex-wrap:wrap;
        gap:0.5rem;
        flex:1 1 auto;
        min-width:0;
        max-width:100%;
        pointer-events:none;
    }

    .repository-map-container .svg-container .map-view-controls > * {
        pointer-events:auto;
    }

    .repository-map-container .svg-container .map-view-controls .btn-gr");
            // Button groups never shrink, so zoom and toggle buttons stay on one row. Only the
            // search group, which starts at 350px, and the search box inside it give up width.
            WriteLiteral(@"oup {
        flex-shrink:0;
    }

    /* 350px wide, narrower only when it has a line of its own that is narrower */
    .repository-map-container .svg-container .map-node-search-group {
        display:flex;
        align-items:center;
        gap:0.25rem;
        flex:0 1 350px;
        min-width:0;
        max-width:100%;
    }

    .repository-map-container .svg-container .map-node-search,
    .repository-map-container .svg-container .map-node-search.ui-select-container {
        flex:1 1 auto;
        min-width:0;
    }

    .repository-map-container .svg-container .map-node-search .ui-select-match-text {
        display:block;
        max-width:100%;
        width:100%;
        vertical-align:bottom;
    }

    .repository-map-container .svg-container .map-pagination {
        max-width:100%;
        min-width:0;
    }

    .repository-map-container .svg-container .map-pagination .pagination-pill {
        display:flex;
        align-items:center;
        flex-wrap:w");
            // The loading notice is centred by moving its own top-left corner back by half its
            // size. The canvas sets touch-action none, so touch drags and pinches reach the page's
            // scripts instead of scrolling or zooming the browser.
            WriteLiteral(@"rap;
        gap:0.5rem;
        margin-bottom:0;
        padding:0.4rem 0.6rem;
        background-color:rgba(255, 255, 255, 0.96);
    }

    .repository-map-container .svg-container .diagram-center  {
        position:absolute;
        top:50%;
        left:50%;
        transform:translate(-50%, -50%);
    }

    .repository-map-container .map-diagram-surface {
        position:absolute;
        inset:0;
        overflow:hidden;
    }

    .repository-map-container .map-diagram-canvas {
        position:absolute;
        inset:0;
        width:100%;
        height:100%;
        display:block;
        touch-action:none;
    }

    .repository-map-container .svg-container .map-inspection-source-circle {
        position:absolute;
        z-index:3;
        display:none;
        border-radius:999px;
        border:1px solid rgba(32, 51, 68, 0.28);
        background:rgba(255, 255, 255, 0.12);
        box-shadow:0 0 0 1px rgba(255, 255, 255, 0.32), 0 10px 28px rgba(32, 51, 6");
            // The source circle and the inspection panel start with display none and ignore
            // pointer events. Script has to show them and place them. Their z-index of 3 keeps
            // them above the overlay toolbar, which uses 2.
            WriteLiteral(@"8, 0.12);
        pointer-events:none;
    }

    .repository-map-container .svg-container .map-inspection-panel {
        position:absolute;
        z-index:3;
        display:none;
        flex-direction:column;
        gap:0.625rem;
        pointer-events:none;
    }

    /* A rounded square, not a circle: a round edge would cut the Azure icons on the rim, and Microsoft's terms forbid
       cropping them (#24446). */
    .repository-map-container .svg-container .map-inspection-preview-frame {
        position:relative;
        margin:0 auto;
        overflow:hidden;
        border-radius:12px;
        border:1px solid rgba(32, 51, 68, 0.12);
        background:rgba(255, 255, 255, 0.96);
        box-shadow:0 12px 30px rgba(32, 51, 68, 0.14);
        pointer-events:none;
    }

    .repository-map-container .svg-container .map-inspection-preview-surface {
        position:relative;
        width:100%;
        height:100%;
        overflow:hidden;
        border-radius:12px;
 ");
            // The inspection list ignores the pointer until it carries the locked class, which the
            // markup sets from inspectionLens.locked. An unlocked list therefore never blocks the
            // map under it. overscroll-behavior contain keeps a scroll that reaches the end of the
            // list from chaining on to the page.
            WriteLiteral(@"   }

    .repository-map-container .svg-container .map-inspection-preview-canvas {
        position:absolute;
        inset:0;
        width:100%;
        height:100%;
        display:block;
        border-radius:12px;
        pointer-events:none;
    }

    .repository-map-container .svg-container .map-inspection-list {
        pointer-events:none;
        background-color:rgba(255, 255, 255, 0.96);
        border:1px solid rgba(32, 51, 68, 0.08);
    }

    .repository-map-container .svg-container .map-inspection-list.locked {
        pointer-events:auto;
    }

    .repository-map-container .svg-container .map-inspection-list-scroll {
        display:block;
        overflow-y:auto;
        overflow-x:hidden;
        overscroll-behavior:contain;
    }

    .repository-map-container .svg-container .map-inspection-search {
        width:100%;
    }

    .repository-map-container .svg-container .map-inspection-list .list-group {
        display:block;
    }

    .repositor");
            // Each list row has a fixed height of 30px, and anything that does not fit is hidden.
            // The tall dropdown menus are limited to the viewport height, less 76px, and scroll
            // beyond that. The filter descriptions get width 0 and min-width 100%. Their long text
            // then adds nothing to the menu's natural width and wraps to whatever width the
            // checkbox rows give it.
            WriteLiteral(@"y-map-container .svg-container .map-inspection-list .list-group-item {
        border:0;
        background:transparent;
        height:30px;
        min-height:30px;
        overflow:hidden;
        display:flex;
        flex:0 0 auto;
        flex-direction:row;
        justify-content:space-between;
    }

    .repository-map-container .svg-container .map-inspection-list .list-group-item:last-child {
        border-bottom:0;
    }

    .repository-map-container .svg-container .map-inspection-list .list-group-item:hover {
        background-color:#e3e3e3;
    }

    .dropdown.tall-dropdown > .dropdown-menu {
        margin-top:62px;
        max-height:calc(100vh - 76px);
        overflow-y: auto;
    }

    .dropdown.tall-dropdown > .dropdown-menu .map-filter-description {
        display:block;
        width:0;
        min-width:100%;
        max-width:100%;
        box-sizing:border-box;
        white-space:normal;
        word-break:normal;
        overflow-wrap:break-wo");
            // Relation filter rows that are children are indented by 1rem and made 1rem narrower,
            // so the indent does not overflow the menu. The container starts with ng-hide and
            // ng-show="true". It therefore stays hidden until AngularJS compiles it, so unrendered
            // {{ }} bindings never show. The opening tag is left open on purpose for the init
            // attributes written next.
            WriteLiteral(@"rd;
    }

    .dropdown.tall-dropdown > .dropdown-menu .map-edge-filter-child {
        width:calc(100% - 1rem);
        margin-left:1rem;
    }
    
    .loading-notice {z-index:1000;}
</style>

<div class=""container-fluid repository-map-container ng-hide""
    ng-show=""true""
     ng-controller=""mapDiagramController""
     ");
#nullable restore
#line 148 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
// The pattern match gives true only when ViewBag.UseContracts holds the boolean true. A missing
// entry, null, a false value or a non-bool value such as the string "true" all give false. The
// result lands between the ng-controller attribute and the closing '>', so it has to be attribute
// text.
Write(Model.GenerateNgInit(ViewBag.UseContracts is bool useContracts && useContracts, Html, _scopedSettings.Settings));

#line default
#line hidden
#nullable disable
            // The whole filter toolbar depends on the scope's editable flag. The item count next
            // to the Items button is shown only after loading and only when sums.total is above 0,
            // so an empty or pending result shows no "(0)".
            WriteLiteral(@">
    <div class=""repository-map-toolbar ng-hide"" ng-show=""editable"" id=""repository-map-toolbar"">
        <div class=""d-flex flex-row flex-wrap"" style=""gap:8px;"">
            <div class=""dropdown tall-dropdown"">
                <div class=""btn btn-xs btn-primary dropdown-toggle"" data-toggle=""dropdown"" data-boundary=""window"">
                    <i class=""far fa-filter""></i> Items <span class=""ng-hide"" ng-show=""loaded && sums.total>0"">({{sums.total}})</span>
                </div>
                <div class=""dropdown-menu"">
                    <div class=""dropdown-item-text text-black-50 map-filter-description"">
                        If items are unselected from this filter, they will not appear in the results. However, when the 'Related' checkbox is checked, these items may still be traversed by the traversal algorithm in order to find related items.
                    </div>

                    <div class=""dropdown-item item-link""
                         ng-click=""toggleAllFilter($event)"">
");
            // Each checkbox id includes {{$id}}, the AngularJS scope id, so several maps on one
            // page never share ids and each label's for= still finds its own input. On the
            // repeated rows, ng-click short-circuits: header rows and types that fail
            // hasNodeFilterPermission never call filter, and the disabled class only changes how
            // they look.
            WriteLiteral(@"
                        <div class='custom-control custom-checkbox d-inline-block'>
                            <input type='checkbox' autocomplete='off' class='custom-control-input map-node-filter-all' id=""MapNodeFilter_All{{$id}}"" ng-model=""filters.nodesCheckAll"">
                            <label class='custom-control-label' for='MapNodeFilter_All{{$id}}'></label>
                        </div>

                        All
                    </div>

                    <div ng-repeat=""e in enumOrdered"" class=""{{e.class}}""
                        ng-class=""{'disabled': !e.isHeader && !hasNodeFilterPermission(e)}""
                        ng-click=""!e.isHeader && hasNodeFilterPermission(e) && filter(e, $event)""
                         title=""{{e.name}}"">

                        <div class=""ng-hide dropdown-header-container"" ng-show=""e.isHeader"">{{e.name}}</div>
                        
                        <div class='custom-control custom-checkbox d-inline-block' ng-hide=""e.isHeader""");
            // The checkbox is disabled by the same permission test as the row click, so a type
            // without permission cannot be changed by either route. A per-type count appears only
            // when that type has at least one result.
            WriteLiteral(@">
                            <input type='checkbox' autocomplete='off' class='custom-control-input' id=""MapNodeFilter{{e.enum}}_{{$id}}"" ng-model='filters.nodes[e.enum]' ng-disabled='!hasNodeFilterPermission(e)'>
                            <label class='custom-control-label' for='MapNodeFilter{{e.enum}}_{{$id}}'>
                                <span class=""toolbar-icon"" ng-style=""{'background-color':getBGColor(e),'color':getTextColor(e)}"" ng-bind-html=""getIcon(e)""></span> {{e.plural}}
                                <span class=""ng-hide"" ng-show=""loaded && sums[e.enum]>0"">({{sums[e.enum]}})</span>
                            </label>
                        </div>
                    </div>
                </div>
            </div>

            <div class=""dropdown tall-dropdown"">
                <div class=""btn btn-xs btn-primary dropdown-toggle"" data-toggle=""dropdown"" data-boundary=""window"">
                    <i class=""far fa-filter""></i> Relations
                </div>
                ");
            // The relations menu mirrors the items menu: it has the same description-wrapping
            // layout and an All row. The All row here calls toggleAllEdgesFilter and is bound to
            // filters.edgesCheckAll.
            WriteLiteral(@"<div class=""dropdown-menu"">
                    <div class=""dropdown-item-text text-black-50 map-filter-description"">
                        If relations are unselected from this filter, they will not appear in the results. If the 'Related' checkbox is checked, the unselected relations will not be traversed by the traversal algorithm when finding related items.
                    </div>

                    <div class=""dropdown-item item-link""
                         ng-click=""toggleAllEdgesFilter($event)"">

                        <div class='custom-control custom-checkbox d-inline-block'>
                            <input type='checkbox' autocomplete='off' class='custom-control-input map-edge-filter-all' id=""MapEdgeFilter_All{{$id}}"" ng-model=""filters.edgesCheckAll"">
                            <label class='custom-control-label' for='MapEdgeFilter_All{{$id}}'></label>
                        </div>

                        All
                    </div>

                    <div class=""");
            // A relation row's click calls filterEdge with the relation key, and its checkbox also
            // calls update() through ng-change. Both paths change filters.edges for that key.
            // Header rows skip the click handler and show no checkbox.
            WriteLiteral(@"{{e.class}}"" ng-repeat=""e in filters.edgesOrdered"" ng-click=""!e.isHeader && filterEdge(e.key,$event)"">
                        <div class=""ng-hide dropdown-header-container"" ng-show=""e.isHeader"">{{e.name}}</div>

                        <div class='custom-control custom-checkbox d-inline-block' ng-hide=""e.isHeader"">
                            <input type='checkbox' autocomplete='off' class='custom-control-input' id=""MapEdgeFilter{{e.key}}_{{$id}}"" ng-model='filters.edges[e.key]' ng-change=""update()"">
                            <label class='custom-control-label' for='MapEdgeFilter{{e.key}}_{{$id}}'>
                                <span class=""toolbar-icon"" ng-style=""{'background-color':getBGColor(e.infoFrom),'color':getTextColor(e.infoFrom)}"" ng-bind-html=""getIcon(e.infoFrom)""></span> {{MapHelper.getPlural(e.from)}}
                                
                                <span class=""ng-hide"" ng-show=""e.to"">
                                    <i class=""far fa-arrows-left-right""></i> 
  ");
            // The arrow and the second icon appear only when the relation has a target type in
            // e.to; without one, the row shows just the source type. Include Deleted and Only With
            // Relations below both go through toggleSetting, for the reason given at the
            // .map-filter-btn rule.
            WriteLiteral(@"                                  <span class=""toolbar-icon"" ng-style=""{'background-color':getBGColor(e.infoTo),'color':getTextColor(e.infoTo)}"" ng-bind-html=""getIcon(e.infoTo)""></span> {{MapHelper.getPlural(e.to)}}
                                </span>
                            </label>
                        </div>
                    </div>
                </div>
            </div>

            <div class=""d-flex flex-nowrap align-items-center"" style=""gap:4px;"">
                <div class=""btn btn-xs btn-secondary map-filter-btn text-nowrap""
                        ng-click=""toggleSetting('includeDeleted')""
                        ng-class=""{'active':settings.includeDeleted}""
                        title=""If enabled, include all deleted items."">

                    <div class='custom-control custom-checkbox d-inline-block'>
                        <input type='checkbox' autocomplete='off'
                               class='custom-control-input'
                               id=""");
            // The checkbox id carries {{$id}} so that the label's for= matches within this map
            // instance only.
            WriteLiteral(@"SettingsIncludeDeleted{{$id}}""
                               ng-model=""settings.includeDeleted""
                               aria-label=""Include Deleted"">
                        <label class='custom-control-label' for='SettingsIncludeDeleted{{$id}}'></label>
                    </div>

                    Include Deleted
                </div>

                <div class=""btn btn-xs btn-secondary map-filter-btn text-nowrap""
                        ng-click=""toggleSetting('onlyWithRelations')""
                        ng-class=""{'active':settings.onlyWithRelations}""
                        title=""If enabled, only include items that have at least one relation (within the current result) to another item. If the result contains no items with any relations, this may cause the result to become empty."">

                    <div class='custom-control custom-checkbox d-inline-block'>
                        <input type='checkbox' autocomplete='off'
                               class='custom-contr");
            // Only With Relations and Include Deleted sit in a no-wrap group, so the two buttons
            // always wrap onto a new row together.
            WriteLiteral(@"ol-input'
                               id=""SettingsOnlyWithRelations{{$id}}""
                               ng-model=""settings.onlyWithRelations""
                               aria-label=""Only with relations"">
                        <label class='custom-control-label' for='SettingsOnlyWithRelations{{$id}}'></label>
                    </div>

                    Only With Relations
                </div>
            </div>
            
            <div class=""d-flex flex-nowrap align-items-center"" style=""gap:4px;"">
                <div class=""btn btn-xs btn-secondary map-filter-btn text-nowrap""
                        ng-click=""toggleSetting('includeRelated')""
                        ng-class=""{'active':settings.includeRelated}""
                        title=""If enabled, include all items related to the matched items. If disabled, only find exact matches."">

                    <div class='custom-control custom-checkbox d-inline-block'>
                        <input type='checkbox' auto");
            // Include Related controls whether the depth input and the back-traversal button below
            // can be used at all.
            WriteLiteral(@"complete='off'
                               class='custom-control-input'
                               id=""SettingsIncludeRelated{{$id}}""
                               ng-model=""settings.includeRelated""
                               aria-label=""Related"">
                        <label class='custom-control-label' for='SettingsIncludeRelated{{$id}}'></label>
                    </div>

                    Include Related
                </div>

                <div class=""input-group input-group-xs text-nowrap"" style=""width:140px;"" title=""How many relation hops to traverse when Related is enabled."">
                    <div class=""input-group-prepend"">
                        <label class=""input-group-text"" for=""SettingsSearchDepth{{$id}}"">Depth</label>
                    </div>
                    <input type=""number"" autocomplete=""off""
                           class=""form-control""
                           id=""SettingsSearchDepth{{$id}}""
                           ng-model=""setting");
            // The min and step attributes only guide the browser's number input. The value is
            // passed to searchDepthChanged on every change and to normalizeSearchDepthSetting on
            // blur. The input is disabled while Include Related is off.
            WriteLiteral(@"s.searchDepth""
                           ng-change=""searchDepthChanged()""
                           ng-disabled=""!settings.includeRelated""
                           ng-blur=""normalizeSearchDepthSetting()""
                           min=""1""
                           step=""1""
                           inputmode=""numeric""
                           aria-label=""Search depth"">
                </div>

                <div class=""btn btn-xs btn-secondary map-filter-btn text-nowrap""
                        ng-click=""settings.includeRelated && toggleSetting('allowBackwardsTraversal')""
                        ng-class=""{'active':settings.allowBackwardsTraversal, 'disabled':!settings.includeRelated}""
                        title=""If enabled, allow switching direction when the items are being traversed to find related items. For example, if you find one Integration->System pair, backwards traversal may allow it to find other Integrations by changing direction and going back from System->Integration."">
");
            // The click is guarded by settings.includeRelated, so back-traversal cannot be toggled
            // while Include Related is off; the disabled class alone would only change how it
            // looks. Search calls doSearch, which is separate from the Enter-key handler passed to
            // the filter-groups table below.
            WriteLiteral(@"
                    <div class='custom-control custom-checkbox d-inline-block'>
                        <input type='checkbox' autocomplete='off'
                               class='custom-control-input'
                               id=""SettingsAllowBackwardsTraversal{{$id}}""
                               ng-model=""settings.allowBackwardsTraversal""
                               ng-disabled=""!settings.includeRelated""
                               aria-label=""Allow backwards traversal"">
                        <label class='custom-control-label' for='SettingsAllowBackwardsTraversal{{$id}}'></label>
                    </div>

                    Allow back-traversal
                </div>
            </div>

            <div class=""btn btn-xs btn-success"" ng-click=""doSearch()"">
                <i class=""far fa-magnifying-glass""></i> Search
            </div>
        </div>
        
        <div class=""card"" id=""cardFilterGroups{{$id}}"">
            <div class=""card-header card-head");
            // Bootstrap's collapse toggle points at the body's id, and both ids carry {{$id}}, so
            // each map instance opens only its own filter panel. The query summary in the header
            // is shown only while filterGroupHelper.validQuery() is true.
            WriteLiteral("er-toggle-collapse\">\r\n                <a data-toggle=\"collapse\" data-parent=\"#cardFilterGroups{{$id}}\" href=\"#collapseFilterGroups{{$id}}\">\r\n                    <i class=\"fa-magnifying-glass-plus fa-fw far\"></i> Filters\r\n                    <span ng-show=\"filterGroupHelper.validQuery()\" class=\"small text-black-50 ng-hide mb-2 mx-2\">\r\n\t\t                Query: <span ng-bind-html=\"filterGroupHelper.displayQuery()\"></span>\r\n\t                </span>\r\n                </a>\r\n            </div>\r\n            <div class=\"card-body collapse map-filter-groups-collapse\" id=\"collapseFilterGroups{{$id}}\">\r\n                ");
#nullable restore
#line 224 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
           // The partial is handed names of scope members, not values: searchParameters and
           // filterGroupHelper must exist on the controller scope. Pressing Enter, key code 13, in
           // its inputs calls searchFormSubmit. The AppendTo selector matches the id of the
           // toolbar div above.
           Write(await Html.PartialAsync("Parts/FilterGroupsTablePart", new FilterGroupsTablePart() { JSManager = "searchParameters", OnKeyDown = "$event.keyCode === 13 && searchFormSubmit()", FilterGroupHelper = "filterGroupHelper", EditPlaceholder = false, AppendTo = "#repository-map-toolbar" }));

#line default
#line hidden
#nullable disable
            // The context menu has no toggle button, and its menu starts with an inline display of
            // none, so only script opens it. Its id carries {{$id}}, so each instance has its own
            // menu. The header describes currentItem and is shown only while an item is set.
            WriteLiteral(@"
            </div>
        </div>
    </div>

    <div class=""svg-container"">
        <div class=""dropdown map-context-dropdown"" id=""map-dropdown{{$id}}"">
            <div class=""dropdown-menu"" style=""display:none;"">
                <div class=""dropdown-item-text"" ng-show=""currentItem"">
                    <div class=""d-flex align-items-center"" style=""gap:6px;"">
                        <component-type-icon ng-if=""currentItem.iconReference"" source=""currentItem.iconSource"" reference=""currentItem.iconReference"" size=""16""></component-type-icon>
                        <span class=""text-truncate d-inline-block"" style=""max-width:240px;"" title=""{{currentItem.name}}"">{{currentItem.name}}</span>
                    </div>
                    <div class=""badge badge-secondary"">
                        <span ng-bind-html=""nodeTypeIcon(currentItem)""></span>
                        {{nodeTypeName(currentItem)}}, Id: {{currentItem.id}}
                    </div>
                </div>
                <di");
            // The relation checkboxes here are bound to the same filters.edges entries as the
            // toolbar's Relations menu, so both menus always show the same state. Unlike the
            // toolbar rows, they have no ng-change.
            WriteLiteral(@"v class=""dropdown-divider"" ng-show=""currentItem""></div>

                <div class=""dropdown-item dropdown-submenu dropdown-submenu-auto dropright"" ng-show=""editable"">
                    <div class=""d-flex""><div><i class=""far fa-fw fa-diagram-project""></i> Items &amp; Relations</div> <span class=""ml-auto pl-2""><i class=""fas fa-caret-right""></i></span></div>
                    <div class=""dropdown-menu dropright"">
                        <div class=""dropdown-item-text text-black-50 map-filter-description text-wrap"">
                            Toggle which relations of this type are shown. Changes apply when you close the menu.
                        </div>
                        <div class=""dropdown-item item-link"" ng-repeat=""e in currentItemRelations"" ng-click=""onSubmenuRelationToggle($event)"">
                            <div class='custom-control custom-checkbox d-inline-block'>
                                <input type='checkbox' class='custom-con");
            // Checkbox ids use the MapSubmenuEdge prefix so they never collide with the toolbar's
            // MapEdgeFilter ids for the same relation key.
            WriteLiteral(@"trol-input' id=""MapSubmenuEdge{{e.key}}_{{$id}}"" ng-model='filters.edges[e.key]'>
                                <label class='custom-control-label' for='MapSubmenuEdge{{e.key}}_{{$id}}'>
                                    <span class=""toolbar-icon"" ng-style=""{'background-color':getBGColor(e.infoFrom),'color':getTextColor(e.infoFrom)}"" ng-bind-html=""getIcon(e.infoFrom)""></span> {{MapHelper.getPlural(e.from)}}
                                    <span ng-show=""e.to"">
                                        <i class=""far fa-arrows-left-right""></i>
                                        <span class=""toolbar-icon"" ng-style=""{'background-color':getBGColor(e.infoTo),'color':getTextColor(e.infoTo)}"" ng-bind-html=""getIcon(e.infoTo)""></span> {{MapHelper.getPlural(e.to)}}
                                    </span>
                                </label>
                            </div>
                        </div>
                        <div class=""dropdown-item-text text-black-50"" ng-show=""currentItemRelations.length === 0"">
             ");
            // The "No relations" text appears only when currentItemRelations is an empty array.
            // Remove calls removeNodeType with the click event and names the type through
            // MapHelper.getName.
            WriteLiteral(@"               No relations for this type.
                        </div>
                        <div class=""dropdown-divider""></div>
                        <div class=""dropdown-item clickable"" ng-click=""removeNodeType($event)"">
                            <i class=""far fa-fw fa-eye-slash""></i> Remove {{MapHelper.getName(currentItem.type)}}
                        </div>
                    </div>
                </div>

                <div class=""dropdown-item dropdown-submenu dropdown-submenu-auto dropright"" ng-show=""editable"">
                    <div class=""d-flex""><div><i class=""far fa-fw fa-filter""></i> Filter</div> <span class=""ml-auto pl-2""><i class=""fas fa-caret-right""></i></span></div>
                    <div class=""dropdown-menu dropright"">
                        <div class=""dropdown-item clickable"" ng-click=""$event.stopPropagation(); filterAdd(currentItem)"">
                            <i class=""far fa-fw fa-magnifying-glass-plus""></i> Add to Filter
                        </div");
            // Add to Filter and Set Filter stop the click from bubbling up before they call the
            // scope function. The two Exclude entries are guarded by canExclude in their click
            // handlers as well as styled as disabled, and the note explaining why shows only when
            // canExclude is false.
            WriteLiteral(@">
                        <div class=""dropdown-item clickable"" ng-click=""$event.stopPropagation(); filterExact(currentItem)"">
                            <i class=""far fa-fw fa-magnifying-glass""></i> Set Filter
                        </div>
                        <div class=""dropdown-divider""></div>
                        <div class=""dropdown-item clickable"" ng-class=""{'disabled': !canExclude}"" ng-click=""canExclude && excludeType($event)"">
                            <i class=""far fa-fw fa-ban""></i> Exclude Type
                        </div>
                        <div class=""dropdown-item clickable"" ng-class=""{'disabled': !canExclude}"" ng-click=""canExclude && excludeName($event)"">
                            <i class=""far fa-fw fa-ban""></i> Exclude Name
                        </div>
                        <div class=""dropdown-item-text text-black-50 map-filter-description"" ng-show=""!canExclude"">
                            Can't be combined with an exact-match filter.
                    ");
            WriteLiteral("    </div>\r\n                    </div>\r\n                </div>\r\n\r\n");
            WriteLiteral("                ");
#nullable restore
#line 253 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
           // Four copies of the same menu partial are written, each gated by its own ng-show
           // string. This one shows only the Mapify entry, in Mapify mode, where a click moves the
           // view to the current item.
           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart() { ShowMapify = true, ShowMermaid = false, NgShow = "mapifyMode", MapifyNgClick = "mapifyNavigate(currentItem)" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 254 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
           // This Mapify entry is shown while the map is editable. It opens the Mapify dialog for
           // the item's type and id and passes applyMapifySettings as the function to call with
           // the result.
           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart() { ShowMapify = true, ShowMermaid = false, NgShow = "editable", MapifyNgClick = "openMapifyModal(currentItem.type, currentItem.id, applyMapifySettings)" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 255 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
           // This Mapify entry is shown only when canEnterMapifyFromSavedMap() returns true. It
           // enters Mapify mode from the saved map, focused on the current item.
           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart() { ShowMapify = true, ShowMermaid = false, NgShow = "canEnterMapifyFromSavedMap()", MapifyNgClick = "enterMapifyFromSavedMap(currentItem)" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 256 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
           // This copy turns Mapify off and shows only the Mermaid entry, whenever an item is set.
           // It opens the Mermaid dialog for that item's type and id.
           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart() { ShowMapify = false, NgShow = "currentItem", MermaidNgClick = "openMermaidModal(currentItem.type, currentItem.id)" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // The divider follows hasItemActions(). View uses ng-if, so AngularJS removes the
            // entry from the DOM, rather than just hiding it, when canViewItem is false.
            WriteLiteral(@"                <div class=""dropdown-divider"" ng-show=""hasItemActions()""></div>

                <div class=""dropdown-item clickable"" ng-if=""canViewItem(currentItem)"" ng-click=""openViewModal(currentItem)"">
                    <i class=""far fa-fw fa-eye""></i> View
                </div>

");
            // This entry opens the metadata dialog that is written near the end of the page only
            // for permitted users, so canDynamicEdit must not be true when that dialog is absent.
            // External links are listed only when their hasPermission flag is set, and each opens
            // in a new tab.
            WriteLiteral(@"                <div class=""dropdown-item clickable"" ng-if=""canDynamicEdit"" ng-click=""openDynamicEditModal(currentItem)"">
                    <i class=""far fa-fw fa-tags""></i> Edit Custom Metadata
                </div>

                <a class=""dropdown-item""
                    ng-repeat=""url in currentUrls""
                    ng-if=""url.hasPermission"" 
                    href=""{{url.url}}"" target=""_blank"">
                    <span ng-bind-html=""url.icon""></span> {{url.label}} <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
                </a>
            </div>
        </div>
");
            // The overlay has a left stack (view controls, pagination and Mapify history) and a
            // right-hand button group; the CSS above decides how these wrap. Choosing an item in
            // the finder calls findNode with it. allow-clear lets the user empty the choice, which
            // also triggers ng-change.
            WriteLiteral(@"        <div class=""map-overlay-toolbar"">
        <div class=""map-top-left-stack"">
        <div class=""map-top-left-controls"">
            <div class=""map-view-controls"">
                <div class=""map-node-search-group"">
                    <ui-select ng-model=""nodeFinder.selected""
                               ng-change=""findNode(nodeFinder.selected)""
                               theme=""bootstrap""
                               class=""map-node-search form-control-sm"">
                        <ui-select-match placeholder=""Find Item"" allow-clear=""true"" title=""{{$select.selected.typeName}}, Id: {{$select.selected.id}}"">
                            <div class=""d-flex justify-content-between align-items-center w-100"" ng-if=""$select.selected != null"" style=""gap:8px; min-width:0;"">
                                <div class=""d-flex align-items-center flex-grow-1"" style=""gap:6px; min-width:0; overflow:hidden;"">
                                    <span ng-bind-html=""MapHelper.getIcon($select.selecte");
            // Choices are tracked by item.key, so two items that share a name stay separate
            // entries. The refresh delay of 0 calls nodeFinderSelect.load on every change to the
            // search text, with no debounce. Scrolling the list calls loadMore to fetch more
            // results.
            WriteLiteral(@"d.type)""></span>
                                    <span class=""text-truncate d-inline-block"" style=""min-width:0;"">{{$select.selected.name}}</span>
                                </div>
                                <sup class=""badge badge-light badge-50 badge-sm flex-shrink-0"">{{MapHelper.getName($select.selected.type)}}, Id: {{$select.selected.id}}</sup>
                            </div>
                        </ui-select-match>
                        <ui-select-choices repeat=""item in nodeFinderSelect.values track by item.key""
                            refresh=""nodeFinderSelect.load($select)""
                            refresh-delay=""0""
                            data-when-scrolled=""nodeFinderSelect.loadMore()"">
							<div class=""d-flex justify-content-between align-items-center w-100"" style=""gap:8px; min-width:0;"">
								<div class=""d-flex align-items-center flex-grow-1"" style=""gap:6px; min-width:0; overflow:hidden;"">
									<span ng-bind-html=""MapHelper.getIcon(item.type)""></");
            // The search text is highlighted inside each name through the highlightHtmlSafe
            // filter. The no-choice message carries d-none, so an empty search result shows
            // nothing.
            WriteLiteral(@"span>
                                    <span class=""text-truncate"" ng-bind-html=""item.name | highlightHtmlSafe: $select.search""></span>
								</div>
								<sup class=""badge badge-light badge-50 badge-sm flex-shrink-0"">{{MapHelper.getName(item.type)}}, Id: {{item.id}}</sup>
							</div>
                        </ui-select-choices>
                        <ui-select-no-choice class=""d-none"">
                            Could not find any Item <span ng-show=""$select.search!=''"">like</span> <span class=""ui-select-highlight"">{{$select.search}}</span>
                        </ui-select-no-choice>
                    </ui-select>
                </div>

                <div class=""btn-group"">
                    <div class=""btn btn-xs btn-secondary map-filter-btn""
                         ng-click=""toggleSetting('labels')""
                         title=""Toggle Labels""
                         ng-class=""{'active':settings.labels}"">

                        <div class='custom-control custom");
            // Labels and Size are plain toggles through toggleSetting. Their checkboxes only
            // mirror settings.labels and settings.sizeByRelations, because the button's CSS sends
            // the click to the button.
            WriteLiteral(@"-checkbox d-inline-block'>
                            <input type='checkbox' autocomplete='off' class='custom-control-input' id=""SettingsLabels{{$id}}"" ng-model='settings.labels'>
                            <label class='custom-control-label' for='SettingsLabels{{$id}}'></label>
                        </div>

                        Labels
                    </div>
                    <div class=""btn btn-xs btn-secondary map-filter-btn""
                         ng-click=""toggleSetting('sizeByRelations')""
                         title=""Toggle size by number of relations""
                         ng-class=""{'active':settings.sizeByRelations}"">

                        <div class='custom-control custom-checkbox d-inline-block'>
                            <input type='checkbox' autocomplete='off' class='custom-control-input' id=""SettingsSizeByRelations{{$id}}"" ng-model='settings.sizeByRelations'>
                            <label class='custom-control-label' for='SettingsSizeByRelations{{$id");
            // zoomInOut takes true to zoom in and false to zoom out. Zoom to fit passes 20 to
            // zoomToFit.
            WriteLiteral(@"}'></label>
                        </div>

                        Size
                    </div>
                </div>

                <div class=""btn-group"">
                    <div class=""btn btn-xs btn-secondary""
                         ng-click=""zoomInOut(false)""
                         title=""Zoom out"">
                        <i class=""far fa-magnifying-glass-minus""></i>
                    </div>
                    <div class=""btn btn-xs btn-secondary""
                         ng-click=""zoomInOut(true)""
                         title=""Zoom in"">
                        <i class=""far fa-magnifying-glass-plus""></i>
                    </div>
                    <div class=""btn btn-xs btn-secondary""
                         ng-click=""zoomToFit(20)""
                         title=""Zoom to fit"">
                         <i class=""far fa-arrows-maximize""></i>
                    </div>
                </div>

                <!-- Mapify mode only: include deleted + relation d");
            // These Mapify copies bind to the same settings fields as the toolbar's controls, so a
            // change in either place shows in both. Their ids use a Mapify prefix so the labels
            // never target the toolbar's inputs.
            WriteLiteral(@"epth + allow back-traversal, shown to the right of zoom-to-fit -->
                <div class=""d-flex align-items-center"" style=""gap:4px;"" ng-show=""mapifyMode"">
                    <div class=""btn btn-xs btn-secondary map-filter-btn text-nowrap""
                         ng-click=""toggleSetting('includeDeleted')""
                         ng-class=""{'active':settings.includeDeleted}""
                         title=""If enabled, include all deleted items."">
                        <div class='custom-control custom-checkbox d-inline-block'>
                            <input type='checkbox'
                                   class='custom-control-input'
                                   id=""MapifyIncludeDeleted{{$id}}""
                                   ng-model=""settings.includeDeleted""
                                   aria-label=""Include Deleted"">
                            <label class='custom-control-label' for='MapifyIncludeDeleted{{$id}}'></label>
                        </div>
            ");
            // Unlike the toolbar's depth input, this one is never disabled by Include Related. It
            // uses the same change and blur handlers to keep settings.searchDepth in range.
            WriteLiteral(@"            Include Deleted
                    </div>
                    <div class=""input-group input-group-xs text-nowrap"" style=""width:120px;"" title=""How many relation hops to traverse from the focal item."">
                        <div class=""input-group-prepend"">
                            <label class=""input-group-text"" for=""MapifyDepth{{$id}}"">Depth</label>
                        </div>
                        <input type=""number""
                               class=""form-control""
                               id=""MapifyDepth{{$id}}""
                               ng-model=""settings.searchDepth""
                               ng-change=""searchDepthChanged()""
                               ng-blur=""normalizeSearchDepthSetting()""
                               min=""1""
                               step=""1""
                               inputmode=""numeric""
                               aria-label=""Search depth"">
                    </div>
                    <div class=""btn btn-x");
            // As in the toolbar, the click handler checks settings.includeRelated, so this button
            // does nothing while related search is off.
            WriteLiteral(@"s btn-secondary map-filter-btn text-nowrap""
                         ng-click=""settings.includeRelated && toggleSetting('allowBackwardsTraversal')""
                         ng-class=""{'active':settings.allowBackwardsTraversal, 'disabled':!settings.includeRelated}""
                         title=""If enabled, allow switching direction when the items are being traversed to find related items. For example, if you find one Integration->System pair, backwards traversal may allow it to find other Integrations by changing direction and going back from System->Integration."">
                        <div class='custom-control custom-checkbox d-inline-block'>
                            <input type='checkbox'
                                   class='custom-control-input'
                                   id=""MapifyAllowBackwardsTraversal{{$id}}""
                                   ng-model=""settings.allowBackwardsTraversal""
                                   ng-disabled=""!settings.includeRelated""
            ");
            // The pill shows while more pages exist or while a page is being appended. Load more
            // is disabled during either kind of load so it cannot start a second append, and it
            // swaps its label for a spinner while appending.
            WriteLiteral(@"                       aria-label=""Allow backwards traversal"">
                            <label class='custom-control-label' for='MapifyAllowBackwardsTraversal{{$id}}'></label>
                        </div>
                        Allow back-traversal
                    </div>
                </div>
            </div>

            <div class=""map-pagination ng-hide"" ng-show=""pagination.hasMorePages || pagination.isAppending"">
                <div class=""alert alert-light border shadow-sm pagination-pill"">
                    <span>{{pagination.visibleCount}} of {{pagination.totalAvailable}} items visible</span>
                    <button type=""button""
                            class=""btn btn-xs btn-success""
                            ng-click=""loadMore()""
                            ng-disabled=""loading || pagination.isAppending""
                            ng-show=""pagination.hasMorePages"">
                        <span ng-hide=""pagination.isAppending"">Load more</span>
              ");
            // The history pill needs both Mapify mode and a current entry. Back appears only when
            // mapifyHistoryIndex is above 0. For example, with three entries and index 1, both
            // Back and Forward show.
            WriteLiteral(@"          <span class=""ng-hide"" ng-show=""pagination.isAppending"">
                            <i class=""far fa-code-commit fa-spin""></i> Loading...
                        </span>
                    </button>
                </div>
            </div>
        </div>

        <div class=""map-mapify-history"" ng-show=""mapifyMode && mapifyCurrent"">
            <div class=""alert alert-light border shadow-sm mapify-history-pill"">
                <button type=""button"" class=""btn btn-xs btn-light""
                        ng-show=""mapifyHistoryIndex > 0""
                        ng-click=""mapifyBack()"" title=""Back"">
                    <i class=""far fa-chevron-left""></i>
                </button>

                <div class=""dropdown mapify-history-current"" ng-show=""mapifyHistory.length > 1"">
                    <button type=""button"" class=""btn btn-xs btn-light dropdown-toggle""
                            data-toggle=""dropdown"" data-boundary=""window""
                            title=""{{mapifyCurrent");
            // The dropdown of past entries appears only when the history holds more than one
            // entry. Entries are tracked by $index, so the same item visited twice can appear
            // twice, and the active entry is the one at mapifyHistoryIndex.
            WriteLiteral(@".name}} - {{MapHelper.getName(mapifyCurrent.type)}}, Id: {{mapifyCurrent.id}}"">
                        <span class=""d-inline-flex align-items-center"" style=""gap:6px; min-width:0; max-width:100%; overflow:hidden; vertical-align:middle;"">
                            <span ng-bind-html=""MapHelper.getIcon(mapifyCurrent.type)""></span>
                            <span class=""text-truncate"" style=""min-width:0;"">{{mapifyCurrent.name}}</span>
                            <sup class=""badge badge-light badge-50 badge-sm flex-shrink-0"">{{MapHelper.getName(mapifyCurrent.type)}}, Id: {{mapifyCurrent.id}}</sup>
                        </span>
                    </button>
                    <div class=""dropdown-menu"">
                        <a class=""dropdown-item clickable""
                           ng-repeat=""item in mapifyHistory track by $index""
                           ng-class=""{'active': $index === mapifyHistoryIndex}""
                           ng-click=""mapifyJumpTo($index)"">
                     ");
            // History entries take their icon and type name from mapifyEntryIcon and
            // mapifyEntryTypeName, not from MapHelper as the current-entry label does.
            WriteLiteral(@"       <div class=""d-flex justify-content-between align-items-center w-100"" style=""gap:8px; min-width:0;"">
                                <div class=""d-flex align-items-center flex-grow-1"" style=""gap:6px; min-width:0; overflow:hidden;"">
                                    <span ng-bind-html=""mapifyEntryIcon(item)""></span>
                                    <span class=""text-truncate d-inline-block"" style=""min-width:0;"">{{item.name}}</span>
                                </div>
                                <sup class=""badge badge-light badge-50 badge-sm flex-shrink-0"">{{mapifyEntryTypeName(item)}}, Id: {{item.id}}</sup>
                            </div>
                        </a>
                    </div>
                </div>

                <span class=""mapify-history-text px-1"" ng-show=""mapifyHistory.length <= 1"">
                    <span class=""d-inline-flex align-items-center"" style=""gap:6px; min-width:0; max-width:100%; overflow:hidden; vertical-align:middle;"">
                 ");
            // With one entry or fewer, a plain label replaces the dropdown. Forward shows only
            // while the index is below the last position, history length minus one, so at the
            // newest entry it is hidden.
            WriteLiteral(@"       <span ng-bind-html=""MapHelper.getIcon(mapifyCurrent.type)""></span>
                        <span class=""text-truncate"" style=""min-width:0;"">{{mapifyCurrent.name}}</span>
                        <sup class=""badge badge-light badge-50 badge-sm flex-shrink-0"">{{MapHelper.getName(mapifyCurrent.type)}}, Id: {{mapifyCurrent.id}}</sup>
                    </span>
                </span>

                <button type=""button"" class=""btn btn-xs btn-light""
                        ng-show=""mapifyHistoryIndex < mapifyHistory.length - 1""
                        ng-click=""mapifyForward()"" title=""Forward"">
                    <i class=""far fa-chevron-right""></i>
                </button>
            </div>
        </div>
        </div>
        <div class=""map-top-right-controls"">
            <div class=""btn btn-light btn-xs"" ng-show=""canApplyMapifyToEdit()"" ng-click=""applyMapifyToEditAndClose()"" title=""Close this Mapify view and apply these settings to the map you are editing"">
                <i clas");
            // Apply-to-edit depends on canApplyMapifyToEdit(). Create-map needs both Mapify mode
            // and canCreateMaps, and opens a new tab loaded with the current Mapify settings.
            WriteLiteral(@"s=""far fa-down-to-bracket""></i>
            </div>
            <div class=""btn btn-light btn-xs"" ng-show=""mapifyMode && canCreateMaps"" ng-click=""openCreateMapFromMapify()"" title=""Open the create map page in a new tab, pre-loaded with the current Mapify settings"">
                <i class=""far fa-plus""></i><sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
            </div>
            <div class=""dropdown"">
                <div class=""btn btn-light btn-xs dropdown-toggle"" data-toggle=""dropdown"" data-boundary=""window"" title=""Download / Print"">
                    <i class=""far fa-download""></i>
                </div>
                <div class=""dropdown-menu dropdown-menu-right"">
                    <a class=""dropdown-item clickable"" ng-click=""downloadImage('png', false)"">PNG (<i class=""far fa-eye""></i> Visible)</a>
                    <a class=""dropdown-item clickable"" ng-click=""downloadImage('jpg', false)"">JPG (<i class=""far fa-eye""></i> Visible)</a>
                    <a class=""dropd");
            // Each export passes a format, png or jpg, and a flag: false keeps the visible area
            // and true fits the whole diagram. Print takes the same flag.
            WriteLiteral(@"own-item clickable"" ng-click=""downloadImage('png', true)"">PNG (<i class=""far fa-arrows-maximize""></i> Fit)</a>
                    <a class=""dropdown-item clickable"" ng-click=""downloadImage('jpg', true)"">JPG (<i class=""far fa-arrows-maximize""></i> Fit)</a>
                    <div class=""dropdown-divider""></div>
                    <a class=""dropdown-item clickable"" ng-click=""printDiagram(false)"">Print (<i class=""far fa-eye""></i> Visible)</a>
                    <a class=""dropdown-item clickable"" ng-click=""printDiagram(true)"">Print (<i class=""far fa-arrows-maximize""></i> Fit)</a>
                </div>
            </div>
");
#nullable restore
#line 520 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
             // Decided on the server: inside a modal the fullscreen toggle is never written, so
             // maximizeToggle cannot be reached there.
             if (!Model.InModal)
            {

#line default
#line hidden
#nullable disable
            // The two icons swap on the scope's maximized flag, so the button shows expand or
            // compress to match.
            WriteLiteral("                <div class=\"btn btn-light btn-xs\" ng-click=\"maximizeToggle()\" title=\"Toggle Fullscreen\">\r\n                    <span ng-hide=\"maximized\"><i class=\"far fa-expand\"></i></span>\r\n                    <span class=\"ng-hide\" ng-show=\"maximized\"><i class=\"far fa-compress\"></i></span>\r\n                </div>\r\n");
#nullable restore
#line 524 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
            }

#line default
#line hidden
#nullable disable
            // The centred loading notice is hidden while a page is being appended, because Load
            // more shows its own spinner then. The circle and preview canvas are shown and placed
            // only by script. The list appears once the lens has at least one node.
            WriteLiteral(@"        </div>
        </div>
        <div class=""diagram-center loading-notice alert alert-info ng-hide"" ng-show=""loading && !pagination.isAppending"">
            <i class=""far fa-code-commit fa-spin""></i> Loading...
        </div>
        <div class=""map-inspection-source-circle""></div>
        <div class=""map-inspection-panel"">
            <div class=""map-inspection-preview-frame"">
                <div class=""map-inspection-preview-surface"">
                    <canvas class=""map-inspection-preview-canvas""></canvas>
                </div>
            </div>
            <div class=""map-inspection-list card shadow-sm ng-hide"" ng-show=""inspectionLens.totalCount > 0"" ng-class=""{'locked': inspectionLens.locked}"">
                <div class=""card-body p-0"">
                    <div class=""d-flex align-items-center justify-content-between small text-muted p-2"">
                        <span ng-hide=""inspectionLens.searchText"">{{inspectionLens.totalCount}} node<span ng-show=""inspectionLens.totalCoun");
            // The plural "s" is dropped only when the count is exactly 1, so 1 gives "1 node in
            // focus" and 3 gives "3 nodes in focus". While filter text is set, the header shows
            // filtered of total instead.
            WriteLiteral(@"t != 1"">s</span> in focus</span>
                        <span class=""ng-hide"" ng-show=""inspectionLens.searchText"">{{inspectionLens.filteredCount}} of {{inspectionLens.totalCount}} shown</span>
                        <span ng-hide=""inspectionLens.locked"">Click to lock</span>
                        <span class=""ng-hide"" ng-show=""inspectionLens.locked"">Locked</span>
                    </div>
                    <div class=""px-2 pb-2"">
                        <input type=""text""
                               class=""form-control form-control-sm map-inspection-search""
                               ng-model=""inspectionLens.searchText""
                               placeholder=""Filter by name""
                               aria-label=""Filter nodes by name""
                               autocomplete=""off"" />
                    </div>
                    <div class=""map-inspection-list-scroll"" ng-show=""inspectionLens.locked"">
                        <div class=""small text-muted px-2 py-3 ng-hide""");
            // The rows are shown only while the lens is locked. Each row handles click and
            // mousedown through separate scope functions, and returning false from oncontextmenu
            // blocks the browser's own context menu on the rows.
            WriteLiteral(@" ng-show=""inspectionLens.filteredCount == 0"">
                            No matching nodes
                        </div>
                        <div class=""list-group list-group-flush"">
                            <div
                                class=""list-group-item list-group-item-action clickable py-1 px-2""
                                ng-repeat=""node in inspectionLens.nodes track by node.key""
                                ng-click=""inspectionLensSelectNode(node, $event)""
                                ng-mousedown=""inspectionLensHandleNodePointer(node, $event)""
                                oncontextmenu=""return false;""
                            >
                                <div class=""d-flex align-items-center flex-grow-1"" style=""gap:6px; min-width:0; overflow:hidden;"">
									<span ng-bind-html=""MapHelper.getIcon(node.type)""></span> 
                                    <span class=""text-truncate d-inline-block"" style=""min-width:0;"" title=""{{node.name}}"" ng-bind-htm");
            // The surface and canvas ids carry {{$id}}, so script can find this instance's canvas.
            // The canvas comes last in the document and has no z-index, so the overlay and lens,
            // at z-index 2 and 3, stay on top of it.
            WriteLiteral(@"l=""node.name | highlightHtmlSafe: inspectionLens.searchText""></span>
								</div>
                                <sup class=""badge badge-light badge-50 badge-sm flex-shrink-0"" style=""height:fit-content;"">{{node.typeName}}, Id: {{node.id}}</sup>
                            </div>
                        </div>
                    </div>
                </div>
            </div>
        </div>
        <div id=""map-diagram-surface{{$id}}"" class=""map-diagram-surface"">
            <canvas id=""map-diagram-webgl{{$id}}"" class=""map-diagram-canvas""></canvas>
        </div>
    </div>

");
            WriteLiteral("\r\n");
#nullable restore
#line 609 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
     // Decided on the server: administrators skip the IsPermitted call because of the
     // short-circuit. Everyone else needs permission to modify other users' items, checked against
     // the scoped settings.
     if (Html.IsAdministrator() || Html.IsPermitted(PermissionObjectTypes.ModifyOtherUsersItemsOfKinds, _scopedSettings.Settings))
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        ");
#nullable restore
#line 611 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
   // The NgManager suffix makes the modal id unique for each map instance. For example, "map1"
   // gives MapDiagramDynamicEditModal_map1, and a null NgManager leaves just the prefix. The modal
   // is driven by the scope member dynamicEditModalManager.
   Write(await Html.PartialAsync("Modals/DynamicEditModal", new StandardEditModal() { ModalId = "MapDiagramDynamicEditModal_" + Model.NgManager, AriaLabelledBy = "MapDiagramDynamicEditModal_" + Model.NgManager, Title = "Edit Custom Metadata", Icon = "<i class=\"far fa-fw fa-tags\"></i>", JSManager = "dynamicEditModalManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 612 "C:\Program Files\Gallerel\WebClient\Views\Repository\MapDiagram.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Closes the controller container opened before the init attributes. Because the modal
            // is written inside it, the modal's bindings resolve against the mapDiagramController
            // scope.
            WriteLiteral("</div>\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
