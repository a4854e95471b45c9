#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_AlarmPlugins), @"mvc.1.0.view", @"/Views/Admin/AlarmPlugins.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor;
    using global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.Libraries.Authorization.Policies;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Panels;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Models.Parts.Filters;
    using global::Gallerel.WebClientCore.Models.Parts.Tables;
    using global::System.Threading.Tasks;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/AlarmPlugins.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_AlarmPlugins : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            ViewBag.Title = "Alarm Plugins";
            Layout = "~/Views/Shared/_Layout.cshtml";
            WriteLiteral(@"
<div class=""page-title-flex"">
    <div class=""page-title"">
        <i class=""far fa-fw fa-plug-circle-bolt""></i> Alarm Plugins
        <div class=""small"">Alarm Plugins distribute Alerts from Monitor Views</div>
    </div>
    <div class=""page-btn-toolbar"" n-compact-toolbar>
");
            if (global::Gallerel.WebClientCore.Extensions.HtmlExtensions.IsAdministrator(Html))
            {
                WriteLiteral("            <a class=\"btn btn-success\"");
                BeginWriteAttribute("href", " href=\"", 453, "\"", 495, 1);
                WriteAttributeValue("", 460, global::Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(Url, "AlarmPlugin", "Admin"), 460, 35, false);
                EndWriteAttribute();
                WriteLiteral(" title=\"Add Alarm\">\r\n                <i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add Alarm</span>\r\n            </a>\r\n");
            }
            WriteLiteral("    </div>\r\n</div>\r\n<hr />\r\n\r\n");
            Write(await Html.PartialAsync("Admin/AlarmPlugins/AlarmPluginsPartial"));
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
