#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Hosting;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Routing;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
#line (1,2)-(1,52) "C:\Users\builder\source\repos\Gallerel4\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Controllers;
    using global::Gallerel.WebClientCore.Models;

#nullable restore
#line (3,9)-(3,56) "C:\Users\builder\source\repos\Gallerel4\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/Parts/CommunicationDownloadErrorWebApi.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Error_Parts_CommunicationDownloadErrorWebApi : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
    {
        #line hidden
        #pragma warning disable 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral(@"<div class=""container"">
    <div class=""row"">
        <div class=""col-12 col-sm-1 text-center"">
        </div>
        <div class=""col-12 col-sm-2 text-center"">
            <span class=""fa-layers fa-fw fa-3x"">
                <i class=""far fa-browser text-black-50"" data-fa-transform=""shrink-2 up-2""></i>
                <i class=""fas fa-circle text-white"" data-fa-transform=""shrink-8 down-4""></i>
                <i class=""fas fa-circle-check text-success"" data-fa-transform=""shrink-8 down-4""></i>
            </span>
            <div>You</div>
        </div>
        <div class=""col-12 col-sm-1 text-center"">
            <span class=""far fa-fw fa-3x fa-arrows-left-right text-50""></span>
        </div>
        <div class=""col-12 col-sm-2 text-center"">
            <span class=""fa-layers fa-fw fa-3x"">
                <i class=""far fa-globe text-black-50"" data-fa-transform=""shrink-2 up-2""></i>
                <i class=""fas fa-circle text-white"" data-fa-transform=""shrink-8 down-4""></i>
               ");
            WriteLiteral(@" <i class=""fas fa-circle-check text-success"" data-fa-transform=""shrink-8 down-4""></i>
            </span>
            <div>Web Client</div>
        </div>
        <div class=""col-12 col-sm-1 text-center"">
            <span class=""far fa-fw fa-3x fa-arrows-left-right text-50""></span>
        </div>
        <div class=""col-12 col-sm-2 text-center"">
            <span class=""fa-layers fa-fw fa-3x"">
                <i class=""far fa-cloud-sun text-black-50"" data-fa-transform=""shrink-2 up-2""></i>
                <i class=""fas fa-circle text-white"" data-fa-transform=""shrink-8 down-4""></i>
                <i class=""fas fa-circle-xmark text-danger"" data-fa-transform=""shrink-8 down-4""></i>
            </span>
            <div>Web API</div>
        </div>
        <div class=""col-12 col-sm-1 text-center"">
            <span class=""far fa-fw fa-3x fa-arrows-left-right text-50""></span>
        </div>
        <div class=""col-12 col-sm-2 text-center"">
            <span class=""fa-layers fa-fw fa-3x"">
       ");
            WriteLiteral(@"         <i class=""far fa-monitor-waveform text-black-50"" data-fa-transform=""shrink-2 up-2""></i>
                <i class=""fas fa-circle text-white"" data-fa-transform=""shrink-8 down-4""></i>
                <i class=""fas fa-circle-question text-warning"" data-fa-transform=""shrink-8 down-4""></i>
            </span>
            <div>Monitoring Agent</div>
        </div>
    </div>
</div>
<hr />");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
