/*
 * Renders the diagram-sets admin page. It sets the title and layout, then works out which add
 * controls to offer from the active features, the page permission and administrator status. It
 * writes markup bound to the c4diagramSetsController AngularJS controller. The flags computed at
 * the start drive both the toolbar branch and, at the end, whether the import wizard modals are
 * rendered, so the dropdown entry and the modal it opens always appear together. The set list
 * comes from the C4DiagramSetsPartial partial, placed between the toolbar and the modals.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "Views/Admin/C4DiagramSets.cshtml"
using Gallerel.Libraries.Core.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "Views/Admin/C4DiagramSets.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "Views/Admin/C4DiagramSets.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "Views/Admin/C4DiagramSets.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Ties this page type to the /Views/Admin/C4DiagramSets.cshtml path. The dynamic model means
    /// the page reads no typed model and relies only on ViewBag and injected services.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/C4DiagramSets.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_C4DiagramSets : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// All permission checks finish before any markup is written, and each partial render is
        /// awaited in turn, so the output follows document order.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            ViewBag.Title = "Admin - Diagram Sets";
            // The breadcrumb is hidden here because the page writes its own breadcrumb nav below,
            // linking back to /Repository.
            ViewBag.HideBreadcrumb = true;
            Layout = "~/Views/Shared/_Layout.cshtml";

            // isMapifyActive only feeds the wizard flag; adding plain sets does not depend on this
            // feature.
            var isMapifyActive = Html.IsPartActive(GallerelFeatures.Mapify);
            // Checks Page_C4DiagramSets against the request-scoped settings in _scopedSettings;
            // when false, neither add button is written and the toolbar div stays empty.
            var canAddSets = Html.IsPermitted(PermissionObjectTypes.Page_C4DiagramSets, _scopedSettings.Settings);
            // All three conditions are required, so the wizard is a strict subset of canAddSets.
            // For example, an administrator without the page permission gets no buttons, and a
            // permitted non-administrator gets only the plain button.
            var showBizTalkWizard = canAddSets
                                    && isMapifyActive
                                    && Html.IsAdministrator();

            // ng-cloak hides AngularJS bindings until they are compiled. This opening div is
            // closed only by the final literal, so every partial below sits inside the
            // controller's scope.
            WriteLiteral("\r\n<div ng-controller=\"c4diagramSetsController\" ng-cloak>\r\n    <nav aria-label=\"breadcrumb\" data-testid=\"sets-breadcrumb\">\r\n        <ol class=\"breadcrumb mb-3\">\r\n            <li class=\"breadcrumb-item\">\r\n                <a href=\"/Repository\">Repository</a>\r\n            </li>\r\n            <li class=\"breadcrumb-item active\" aria-current=\"page\">Diagram Sets</li>\r\n        </ol>\r\n    </nav>\r\n\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-diagram-nested\"></i> Diagram Sets\r\n            <div class=\"small\">Manage your Architecture Diagram Sets. Each set groups related diagrams together.</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n");
#nullable restore
#line 27 "Views/Admin/C4DiagramSets.cshtml"
            // Exactly one toolbar variant is written: the split button when the wizard is allowed,
            // otherwise the single button if adding is allowed.
            if (showBizTalkWizard)
            {

#line default
#line hidden
#nullable disable

            // The dropdown item opens #BizTalkC4WizardModal through Bootstrap data attributes, and
            // that modal is rendered further down under this same flag.
            WriteLiteral("                <div class=\"btn-group\">\r\n                    <button class=\"btn btn-success\" ng-click=\"openCreateSetModal()\" title=\"Add Diagram Set\">\r\n                        <i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add Diagram Set</span>\r\n                    </button>\r\n                    <button type=\"button\" class=\"btn btn-success dropdown-toggle dropdown-toggle-split\" data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\">\r\n                        <span class=\"sr-only\">Toggle Dropdown</span>\r\n                    </button>\r\n                    <div class=\"dropdown-menu dropdown-menu-right\">\r\n                        <a class=\"dropdown-item\" href=\"#\" data-toggle=\"modal\" data-target=\"#BizTalkC4WizardModal\">\r\n                            <i class=\"far fa-fw fa-server\"></i> From BizTalk Application\r\n                        </a>\r\n                    </div>\r\n                </div>\r\n");
#nullable restore
#line 40 "Views/Admin/C4DiagramSets.cshtml"
            }
            else if (canAddSets)
            {

#line default
#line hidden
#nullable disable

            // Both variants call openCreateSetModal(), so the create flow is the same whichever
            // toolbar is shown.
            WriteLiteral("                <button class=\"btn btn-success\" ng-click=\"openCreateSetModal()\" title=\"Add Diagram Set\">\r\n                    <i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add Diagram Set</span>\r\n                </button>\r\n");
#nullable restore
#line 45 "Views/Admin/C4DiagramSets.cshtml"
            }

#line default
#line hidden
#nullable disable

            WriteLiteral("        </div>\r\n    </div>\r\n    <hr />\r\n\r\n    ");
            // The set list is rendered for every viewer, including those with no add rights.
            Write(await Html.PartialAsync("Admin/Repository/C4DiagramSetsPartial"));
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 55 "Views/Admin/C4DiagramSets.cshtml"
    // The wizard and its route-picker modal are written together and only under the same flag as
    // the dropdown entry, keeping trigger and target in step.
    if (showBizTalkWizard)
    {
        Write(await Html.PartialAsync("Admin/Repository/_BizTalkC4WizardModal"));
        Write(await Html.PartialAsync("Modals/Repository/BizTalkRoutePickerModal"));
    }

#line default
#line hidden
#nullable disable

            // Closes the controller div opened at the top.
            WriteLiteral("</div>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
            /// <summary>
            /// Request-scoped settings passed to Html.IsPermitted; injected as a property before
            /// ExecuteAsync runs.
            /// </summary>
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
            /// <summary>
            /// Html carries the IsPartActive, IsPermitted and IsAdministrator calls that decide the
            /// three flags above.
            /// </summary>
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IHtmlHelper<dynamic> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
