#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Identity;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using System.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using System.Net;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using WebOptimizer;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Core;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Repository/Integrations/LandscapeTemplates/relation.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Repository_Integrations_LandscapeTemplates_relation : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<gallerel-toolbox-relation on-click=\"setActiveConnection(relation)\" ng-model=\"relation\" repository-items=\"repositoryItems\">\r\n    <div class=\"dropdown gallerel-toolbox-relation-edit\" ng-class=\"{\'gallerel-toolbox-relation-edit-internal\': relation.internal}\">\r\n        <i class=\"far fa-fw fa-gears\"></i>\r\n        <div class=\"dropdown-content dropdown-menu\">\r\n            <a class=\"dropdown-item\" ng-if=\"relation.isRemovable\" ng-click=\"onRemoveConnection(relation, endpoint)\" title=\"Removes this relation\"><i class=\"far fa-fw fa-trash-can\"></i> Delete relation</a>\r\n            <a class=\"dropdown-item\" ng-if=\"!relation.isRemovable\" style=\"text-decoration: line-through;\" title=\"This relation is used in several Integrations and is therefore not allowed to be removed\">\r\n                <span class=\"fa-layers fa-fw\">\r\n                    <i class=\"far fa-trash-can text-black-50\"></i>\r\n                    <i class=\"fas fa-ban text-danger\" data-fa-transform=\"shrink-2 down-1\"></i>\r\n                </span> Delete relation\r\n            </a>\r\n        </div>\r\n    </div>\r\n</gallerel-toolbox-relation>");
        }
        #pragma warning restore 1998
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;

#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
