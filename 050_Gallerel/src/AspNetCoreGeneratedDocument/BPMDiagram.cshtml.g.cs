#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using System.Security.Claims;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using System.Security.Principal;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Authentication;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Core;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Models.Generic;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.ProductKeysCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Localization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using WebOptimizer.Taghelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 34 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 35 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 39 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 41 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 42 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 43 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 44 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 45 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 46 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 47 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 48 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 49 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 50 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 51 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 52 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 53 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 54 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 55 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 56 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 57 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 58 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 59 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 60 "D:\Repositories\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/BPMDiagram.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_BPMDiagram : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.BPMDiagramPart>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div class=\"control-section w-100 h-100\" ng-controller=\"bpmDiagramController\" ");
#nullable restore
#line 3 "D:\Repositories\Gallerel\WebClientCore\Views\Shared\Parts\BPMDiagram.cshtml"
Write(Model.GenerateNgInit(Html.IsPermitted(PermissionObjectTypes.IsManager, _scopedSettings.Settings),Html.IsPermitted(PermissionObjectTypes.BPMsEdit, _scopedSettings.Settings),Html.IsPermitted(PermissionObjectTypes.BPMsDelete, _scopedSettings.Settings),Html.IsPermitted(PermissionObjectTypes.ResourcesFiltersHighlightingEdit, _scopedSettings.Settings)));

#line default
#line hidden
#nullable disable
            WriteLiteral(" >\r\n");
#nullable restore
#line 4 "D:\Repositories\Gallerel\WebClientCore\Views\Shared\Parts\BPMDiagram.cshtml"
     if (Model.Editable) {

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "D:\Repositories\Gallerel\WebClientCore\Views\Shared\Parts\BPMDiagram.cshtml"
   Write(await Html.PartialAsync("Modals/Repository/SelectServiceModal", new SelectServiceModal {
            ModalId = "SelectServiceModal" + Model.BpmId.ToString(),
            AriaLabelledBy = "selectServiceModal",
            Title = "Service to use in BPM",
            Text = "Service",
            JSManager = "selectServiceManager",
            Icon = "<i class=\"far fa-fw fa-gear\"></i>",
            FiltersDisabled = false
            }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "D:\Repositories\Gallerel\WebClientCore\Views\Shared\Parts\BPMDiagram.cshtml"
   Write(await Html.PartialAsync("Modals/Repository/SelectDomainModal", new EditRepositoryItemModal {
            ModalId = "SelectDomainModal" + Model.BpmId.ToString(),
            AriaLabelledBy = "selectDomainModal",
            Title = "Domain to use in BPM",
            Text = "Domain",
            JSManager = "selectDomainManager",
            Icon = "<i class=\"far fa-fw fa-gear\"></i>"
            }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "D:\Repositories\Gallerel\WebClientCore\Views\Shared\Parts\BPMDiagram.cshtml"
   Write(await Html.PartialAsync("Modals/Repository/SelectBPMModal", new EditRepositoryItemModal {
            ModalId = "SelectBPMModal" + Model.BpmId.ToString(),
            AriaLabelledBy = "selectBPMModal",
            Title = "BPM to use in a sub-process of another BPM",
            Text = "BPM",
            JSManager = "selectBPMManager",
            Icon = "<i class=\"far fa-fw fa-arrow-progress\"></i>"
            }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "D:\Repositories\Gallerel\WebClientCore\Views\Shared\Parts\BPMDiagram.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 31 "D:\Repositories\Gallerel\WebClientCore\Views\Shared\Parts\BPMDiagram.cshtml"
Write(await Html.PartialAsync("Modals/Repository/LandscapeStatusModal", new StandardViewModal {
        ModalId = "ResourceStatusModal",
        AriaLabelledBy = "resourceStatusModal",
        Title = "Resources for the '{{name}}' {{what}}",
        JSManager = "resourceStatusModalManager"
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"

    <div id=""swimlaneDiagram"" ng-style=""diagramStyle"">
        <div class=""d-flex flex-row w-100 h-100"">
            <div id=""palette-space"" class=""sb-mobile-palette"" ng-show=""editable"">
                <div id=""toolbar""></div>
			    <div id=""symbolpalette""></div>
            </div>
            <div id=""diagram-container"" class=""sb-mobile-diagram"" ng-style=""diagramContainerStyle"">
			    <div id=""diagram""></div>
            </div>
        </div>
    </div>
</div>
<style>
    /* These styles are used for aligning palette and diagram, side by side in a flex row */
    .sb-mobile-palette {
        /* the palette keeps its width at any window size, the diagram gets the rest */
        flex-shrink: 0;
        width: 140px;
        height: 570px;
    }

    .sb-mobile-diagram {
        /* lets the diagram shrink with the window, instead of keeping its last width and squeezing the palette */
        min-width: 0;
        border: 1px solid #eee;
        border-left: none;
    }

    .");
            WriteLiteral(@"e-accordion .e-acrdn-item.e-selected.e-select > .e-acrdn-header {
        background: #8c8b8a !important;
    }

    .e-accordion .e-acrdn-item.e-selected.e-select > .e-acrdn-header > .e-acrdn-header-content {
        color:white !important;
    }

    .bpm-item-blinking {
        transition: fill 0.5s ease, stroke 0.5s ease;
    }

    .bpm-item-blinking.bpm-item-blink {
        fill: #f39655  !important;
        stroke: #fff !important;
    }

    .bpm_diagram_eventcount {
        border: 1px solid black;
        background-color:white;
        border-radius:8px;
        width:16px;
        height:16px;
        color:black;
        font-size:10px;
        text-align:center;
        line-height:10px;
        padding-top:1px;
    }
    
    .bpm_diagram_eventcount.smallFont {font-size:8px; line-height:12px;}
    .bpm_diagram_eventcount.smallerFont {font-size:6px; line-height:14px;}
    .bpm_diagram_eventcount.hidden {display:none;}
</style>

");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c319d3cacacfbd5e3c76302d3d30906abe91ef8451afdd3340debb3b1bc7fac99522", async() => {
                WriteLiteral("\r\n");
#nullable restore
#line 166 "D:\Repositories\Gallerel\WebClientCore\Views\Shared\Parts\BPMDiagram.cshtml"
    if (ViewBag.SystemModel != null) {
        WriteLiteral("var systemModel = " + ViewBag.SystemModel + ";");
    }

#line default
#line hidden
#nullable disable
            }
            );
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
        }
        #pragma warning restore 1998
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.BPMDiagramPart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
