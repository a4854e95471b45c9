/*
 * Renders a small Navigate dropdown that lists related C4 diagrams to jump to. It is shown only
 * when the AngularJS scope reports scopeNavigation.available. ExecuteAsync writes static markup in
 * order: a toggle button, filter pills for Active (1) and Draft (2), a Landscape section of parent
 * targets, one section per scope group, and an Other section. Each list is handed to a row or
 * level-group partial as an AngularJS expression string. No model value is read and no tag helpers
 * run.
 */
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using System;
    using System.Buffers;
    using System.Text.Encodings.Web;
    using System.Runtime.CompilerServices;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line (1,2)-(15,20) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line (2,2)-(2,39) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line (3,2)-(3,23) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries;

#line default
#line hidden
#nullable disable
#nullable restore
#line (4,2)-(4,27) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Core;

#line default
#line hidden
#nullable disable
#nullable restore
#line (5,2)-(5,29) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable
#nullable restore
#line (6,2)-(6,36) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,2)-(7,43) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.ProductKeysCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line (8,2)-(8,37) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.SecretManagement;

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,2)-(9,34) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,2)-(10,24) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (11,2)-(11,48) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (13,2)-(13,35) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The page's dynamic model is never accessed. All data arrives on the client through
    /// scopeNavigation.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_C4DiagramNavigateDropdown.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__C4DiagramNavigateDropdown : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the dropdown literally, interleaved with three partial renders. The order fixes
        /// the section order in the menu.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Each toggle click calls reloadScopeNavigation($event) to refresh the lists.
            // data-boundary="viewport" lets the menu position against the viewport instead of a
            // clipping parent. The menu's stopPropagation keeps clicks on the filter pills from
            // closing the dropdown.
            WriteLiteral(@"<div class=""btn-group btn-group-sm dropdown c4-scope-navigation-dropdown"" ng-if=""scopeNavigation.available"">
    <button type=""button""
            class=""btn btn-secondary dropdown-toggle""
            data-toggle=""dropdown""
            data-boundary=""viewport""
            ng-click=""reloadScopeNavigation($event)""
            aria-haspopup=""true""
            aria-expanded=""false""
            title=""Navigate to parent, sibling and child diagrams"">
        <i class=""far fa-fw fa-route""></i> Navigate
    </button>
    <div class=""dropdown-menu"" ng-click=""$event.stopPropagation()"">
        <h6 class=""dropdown-header""><i class=""far fa-fw fa-route""></i> Navigate</h6>

        <div class=""px-3 pb-2"" data-testid=""navigate-state-filters"">
            <div tooltip=""Click on the badges to filter the list of diagrams by selected states"">
                <i class=""far fa-fw fa-filter""></i><div class=""small text-muted mb-1"">Filter badges</div>
            </div>
            <button type=""button""
          ");
            // Each pill toggles its state number through toggleScopeNavigationState and switches
            // between the coloured selected badge and badge-light by
            // isScopeNavigationStateSelected. Only states 1 and 2 are offered, so Archived cannot
            // be filtered in here.
            WriteLiteral(@"          class=""border-0 shadow-none mr-1 c4-status-pill-btn""
                    ng-class=""isScopeNavigationStateSelected(1) ? 'badge badge-success c4-status-pill c4-status-pill-selected' : 'badge badge-light c4-status-pill'""
                    ng-click=""toggleScopeNavigationState(1, $event)"">
                <i class=""far fa-check-circle""></i> Active
            </button>
            <button type=""button""
                    class=""border-0 shadow-none c4-status-pill-btn""
                    ng-class=""isScopeNavigationStateSelected(2) ? 'badge badge-warning c4-status-pill c4-status-pill-selected' : 'badge badge-light c4-status-pill'""
                    ng-click=""toggleScopeNavigationState(2, $event)"">
                <i class=""far fa-pencil-alt""></i> Draft
            </button>
        </div>

        <div ng-if=""scopeNavigation.parentTargets.length > 0"">
            <div class=""dropdown-divider""></div>
            <h6 class=""dropdown-header"">Landscape</h6>
            ");
#nullable restore
#line (37,13)-(37,135) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramNavigateDropdown.cshtml"
// Parent targets use the single-row partial, while the scope and Other sections use the
// level-group partial. The section is rendered only when parentTargets is non-empty.
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4NavigateDiagramRow", new Gallerel.WebClientCore.Models.Parts.C4NavigateListPart() { Collection = "scopeNavigation.parentTargets" }));

#line default
#line hidden
#nullable disable
            // track by scopeGroup.scopeKey reuses DOM nodes across reloads. Two groups sharing a
            // scopeKey make ngRepeat raise a duplicate-key error. The current scope's header is
            // highlighted with text-primary.
            WriteLiteral(@"
        </div>

        <div ng-repeat=""scopeGroup in scopeNavigation.scopeGroups track by scopeGroup.scopeKey"">
            <div class=""dropdown-divider""></div>
            <h6 class=""dropdown-header"" ng-class=""{'text-primary': scopeGroup.isCurrentScope}"">
                <i class=""far fa-fw fa-crosshairs""></i> {{scopeGroup.scopeName}}
            </h6>

            ");
#nullable restore
#line (50,13)-(50,128) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramNavigateDropdown.cshtml"
// The collection string refers to the repeat variable scopeGroup, so this partial's output must
// stay inside the ng-repeat block to resolve.
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4NavigateLevelGroups", new Gallerel.WebClientCore.Models.Parts.C4NavigateListPart() { Collection = "scopeGroup.levels" }));

#line default
#line hidden
#nullable disable
            // The Other section appears only when otherGroups has entries.
            WriteLiteral(@"
        </div>

        <div ng-if=""scopeNavigation.otherGroups.length > 0"">
            <div class=""dropdown-divider""></div>
            <h6 class=""dropdown-header"">Other</h6>

            ");
#nullable restore
#line (58,13)-(58,135) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramNavigateDropdown.cshtml"
// Reuses the level-group partial with a top-level collection instead of a per-group one.
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4NavigateLevelGroups", new Gallerel.WebClientCore.Models.Parts.C4NavigateListPart() { Collection = "scopeNavigation.otherGroups" }));

#line default
#line hidden
#nullable disable
            // Closes the menu and the dropdown wrapper opened at the start of the page.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The injected helpers are assigned by the view activator before ExecuteAsync. This page
        /// uses only Html.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Html is typed to dynamic to match the page model and is used only for PartialAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
