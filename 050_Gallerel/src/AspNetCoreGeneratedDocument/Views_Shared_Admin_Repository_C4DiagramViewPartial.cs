/*
 * Renders the frame around a C4 architecture diagram that is drawn in the browser. It emits an API
 * message panel, a loading spinner that alternates with the loaded content, a breadcrumb, a
 * warning banner for non-latest versions, and a header with navigation, Mermaid, sequence, export
 * and print controls. Below these sits a pan-and-zoom container for the Mermaid markup.
 * ExecuteAsync writes literal HTML and awaited partial views in order, so the page order is the
 * call order. The only server-side decision is canModifyC4, which is computed once and decides
 * whether the Edit and Designer buttons are emitted. Everything else is toggled on the client by
 * AngularJS expressions such as isLoading, diagram and mermaidSource, which the enclosing scope
 * must supply.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.AspNetCore.SignalR;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using Microsoft.JSInterop;
    using Gallerel;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Authorization;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Filters;
    using Gallerel.WebClientCore.Models.Parts.Tables;
    using Gallerel.WebClientCore.Services;
    using System.Security.Claims;
    #line default

    /// <summary>
    /// Represents a Razor page associated with the Admin repository C4 diagram view partial in the WebClient Core application.
    /// </summary>
    /// <remarks>This page is responsible for rendering the C4 diagram view within the admin repository. The Mermaid
    /// diagram itself is rendered on the client, while the surrounding markup (loading spinner, breadcrumb, header,
    /// buttons, etc.) is rendered server-side by Razor.
    /// The _scopedSettings field is injected at runtime by the ASP.NET Core framework and should not be
    /// instantiated directly.</remarks>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/C4DiagramViewPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_C4DiagramViewPartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Each awaited PartialAsync finishes rendering before the next literal is written. Moving
        /// a statement therefore moves that block in the page.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // A caller can force the edit controls through ViewBag.CanModifyC4. The permission
            // check runs only when that entry is missing or is not a bool, because "as bool?"
            // yields null for any other type. For example, ViewBag.CanModifyC4 = false hides Edit
            // and Designer even for a permitted user. A string "true" is ignored, and the decision
            // falls back to the C4 repository permission checked against _scopedSettings.Settings.
            bool canModifyC4 = (ViewBag.CanModifyC4 as bool?) ?? Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.GallerelRepositoryC4, _scopedSettings.Settings);

            #nullable restore
#line 1 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
// JSManager names the client-side object whose API call messages this panel displays.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel() { JSManager = "apiCalls" }));

#nullable disable
    // The spinner and the loaded content use opposite ng-if conditions on isLoading. Exactly one
    // of them is in the DOM at any time.
    WriteLiteral(@"

<!-- Loading spinner -->
<div ng-if=""isLoading"" class=""text-center py-5"">
    <i class=""far fa-fw fa-spin fa-code-commit fa-2x""></i>
    <div class=""mt-2"">Loading diagram…</div>
</div>

<!-- Diagram loaded -->
<div ng-if=""!isLoading"">

    <!-- Breadcrumb -->
    ");

#nullable restore
#line 12 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
// ShowVersionContext asks the breadcrumb partial to include version context for the diagram being
// viewed.
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4Breadcrumb", new C4BreadcrumbPart() { ShowVersionContext = true }));

#line default
#line hidden
#nullable disable

    // The banner needs DiagramMode to equal 1 and IsLatestVersion to be strictly false, so an
    // undefined or null flag shows no banner. A missing branch name displays as 'unnamed'. The
    // version suffix appears only when VersionNumber is truthy, so version 0 is not shown.
    WriteLiteral(@"

    <!-- Non-Latest version awareness banner (Layered mode) -->
    <div class=""alert alert-warning d-flex align-items-start"" role=""alert""
         data-testid=""diagram-non-latest-banner""
         ng-if=""diagram.DiagramMode === 1 && diagram.IsLatestVersion === false"">
        <i class=""far fa-fw fa-clock-rotate-left mt-1 mr-2"" style=""flex-shrink:0;""></i>
        <div>
            <strong>You are viewing a non-latest version.</strong>
            <div class=""small mt-1"">
                This diagram is on branch <strong>{{diagram.VersionBranch || 'unnamed'}}</strong><span ng-if=""diagram.VersionNumber""> (version {{diagram.VersionNumber}})</span> and is not the latest working head. Changes here may be superseded.
            </div>
        </div>
    </div>

    <div class=""card mb-3"">
        <div class=""card-header"">
            <div class=""float-right"">
                ");

#nullable restore
#line 27 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
            // Rendered without a model; the dropdown relies on the client scope.
            Write(await Html.PartialAsync("Admin/Repository/_C4DiagramNavigateDropdown"));

#line default
#line hidden
#nullable disable

    WriteLiteral("\r\n                ");

#nullable restore
#line 28 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
            // The Mapify button is suppressed. The Mermaid button calls openMermaidView() and
            // stays disabled while mermaidSource is empty.
            Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new MapifyMermaidButtonsPart()
                                        {
                                            ButtonClass = "btn-sm",
                                            MermaidButtonClass = "n-mermaid-button",
                                            ShowMapify = false,
                                            MermaidNgClick = "openMermaidView()",
                                            MermaidNgDisabled = "!mermaidSource"
                                        }));

#line default
#line hidden
#nullable disable

    // Shown only when isDynamicDiagram(diagram) is true. It opens the same Mermaid modal with
    // diagramType 'sequence', passing this diagram's C4DiagramId.
    WriteLiteral("\r\n                <button type=\"button\" class=\"btn btn-sm btn-primary n-mermaid-button\" ng-if=\"isDynamicDiagram(diagram)\" ng-click=\"openMermaidModal(MapTypeEnum.C4Diagram, diagram.C4DiagramId, { diagramType: \'sequence\' })\" title=\"Show the numbered steps as a Mermaid sequence diagram\" aria-label=\"Show the steps as a sequence\" data-testid=\"c4-open-sequence-btn\">\r\n                    <img src=\"/api/icons/mermaid/mermaid/mermaid.live.logo.svg\" alt=\"Mermaid\" class=\"n-mermaid-fw\" /> Sequence\r\n                </button>\r\n                ");

#nullable restore
#line 38 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
            Write(await Html.PartialAsync("Admin/Repository/_C4ExportDropdown", new C4ExportDropdownPart()));

#line default
#line hidden
#nullable disable

    // Printing is disabled until mermaidSource is present, like the Mermaid button.
    WriteLiteral(@"
                <button class=""btn btn-sm btn-primary"" ng-click=""printDiagram()"" ng-disabled=""!mermaidSource"" title=""Print the C4 diagram"">
                    <i class=""far fa-fw fa-print""></i> Print
                </button>
");

#nullable restore
#line 42 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
                 // This check runs on the server. When canModifyC4 is false, the Edit and Designer
                 // markup is never sent to the browser, rather than being hidden by AngularJS.
                 if (canModifyC4)
                {

#line default
#line hidden
#nullable disable

    // The Designer link is built in the browser from setId and diagramId through
    // c4Routes.diagramDesign.
    WriteLiteral(@"                    <button class=""btn btn-sm btn-success"" ng-click=""openEditPropertiesModal()"" data-testid=""view-edit-properties-btn"">
                        <i class=""far fa-fw fa-pen-to-square""></i> Edit
                    </button>
                    <a class=""btn btn-sm btn-success"" ng-href=""{{c4Routes.diagramDesign(setId, diagramId)}}"" data-testid=""view-open-designer-btn"">
                        <i class=""far fa-fw fa-pen-ruler""></i> Designer
                    </a>
");

#nullable restore
#line 48 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
                }

#line default
#line hidden
#nullable disable

    WriteLiteral("            </div>\r\n            ");

#nullable restore
#line 50 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
       // The title and the badges below come from their own partials, which read the client scope.
       Write(await Html.PartialAsync("Admin/Repository/Parts/_C4DiagramHeaderTitle"));

#line default
#line hidden
#nullable disable

    WriteLiteral(@"
            <div class=""extra-buttons-container"">
                ");

#nullable restore
#line 52 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
            Write(await Html.PartialAsync("Admin/Repository/Parts/_C4DiagramHeaderBadges"));

#line default
#line hidden
#nullable disable

    // overflow hidden clips the diagram while it is panned or zoomed, and position relative gives
    // its children a positioning context. The height is the viewport minus a fixed 280px
    // allowance.
    WriteLiteral(@"
            </div>
        </div>
        <div class=""card-body p-0"">

    <!-- Static Mermaid diagram with pan & zoom -->
    <div ng-if=""mermaidSource"">
        <div id=""c4-view-container"" class=""c4-view-pan-container"" style=""min-height: calc(100vh - 280px); overflow: hidden; position: relative;"">
            ");

#nullable restore
#line 59 "C:\projects\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramViewPartial.cshtml"
            Write(await Html.PartialAsync("Admin/Repository/Parts/_C4ZoomOverlay", new C4ZoomOverlayPart()));

#line default
#line hidden
#nullable disable

    // The diagram div holds the interpolated mermaidSource text. The info alert appears only once
    // loading has finished and no source was produced.
    WriteLiteral(@"
            <div id=""mermaid-c4-view"" class=""mermaid"">{{mermaidSource}}</div>
        </div>
    </div>

    <div ng-if=""!mermaidSource && !isLoading"" class=""alert alert-info m-3"">
        <i class=""far fa-fw fa-circle-info""></i> No Mermaid diagram markup is available for this C4 diagram. Use the designer to add entities, or import a Mermaid C4 diagram.
    </div>
        </div><!-- /card-body -->
    </div><!-- /card -->
</div>

");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the Settings used by the permission check that sets canModifyC4.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html renders every partial on this page and provides the IsPermitted check.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
