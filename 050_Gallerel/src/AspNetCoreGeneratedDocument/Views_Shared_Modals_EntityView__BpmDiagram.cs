/*
 * Adds a read-only process diagram to the entity view only when the BPM feature part is active and
 * the user holds the APIUtilisationAndStatistics permission. If either check fails, nothing is
 * written and the browser never receives the diagram element. When it does render, the block stays
 * hidden until the controller sets vm.pagePart to 'bpmDiagram' and vm.state to 'ready', so both
 * values decide visibility.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::System.Threading.Tasks;

#line 1 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable restore
#line 2 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable restore
#line 3 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Options;

#line default
#line hidden
[Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityView/_BpmDiagram.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_EntityView__BpmDiagram : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 1 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_BpmDiagram.cshtml"
 // Both checks run on the server for each render, and the && means the permission check is skipped
 // when the feature part is off.
 if (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.BPM) && Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.APIUtilisationAndStatistics, _scopedSettings.Settings))
{

#line default
#line hidden
            // The data-testid gives a stable hook for finding this block, whatever its visibility.
            WriteLiteral("    <div class=\"mt-2 ng-hide\" ng-show=\"vm.pagePart === \'bpmDiagram\' && vm.state === \'ready\'\" data-testid=\"entity-view-bpm-diagram\">\r\n        ");
            // The diagram part gets fixed settings: not editable, a 600px height, and fixed ids
            // for the diagram and its status modal. Because these ids are constant strings,
            // rendering this partial twice on one page would produce duplicate ids.
            Write(
#nullable restore
#line 3 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_BpmDiagram.cshtml"
   await Html.PartialAsync("Parts/BPMDiagram", new Gallerel.WebClientCore.Models.Parts.BPMDiagramPart() { Editable = false, DiagramId = "entityViewBpmDiagram", StatusModalId = "entityViewResourceStatusModal", FixedHeight = "600px" })

#line default
#line hidden
#nullable disable
            );
            // Closes the wrapper opened inside the if block, so both tags are written only
            // together.
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 5 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_BpmDiagram.cshtml"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Passed to IsPermitted so the permission check uses the current user's settings.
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
