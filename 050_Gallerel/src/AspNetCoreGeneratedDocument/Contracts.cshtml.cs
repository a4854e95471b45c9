/*
 * Renders the admin Contracts page as HTML into the view output. ExecuteAsync first sets the page
 * title and shared layout. It then writes, in document order, a copy-API-URL modal whose values
 * are Angular expressions resolved in the browser by the contractsController scope, and a toolbar
 * with a copy button. An Add Contract link follows only when the user's settings permit Contract
 * objects, and the contracts list partial comes last. The injected properties are set before
 * ExecuteAsync runs: _scopedSettings supplies the settings the permission check reads, while Url
 * and Html build the link and render the partials.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 5 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Diagnostics;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Diagnostics.HealthChecks;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http.Abstractions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Razor;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewEngines;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Options;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using WebOptimizer;

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Services;

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using ModelContextProtocol.Server;

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Markdig;

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "C:\Projects\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\Projects\Gallerel\WebClientCore\Views\Admin\Contracts.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable

    /// <summary>
    /// The identifier binds this class to the view path /Views/Admin/Contracts.cshtml, which is how
    /// the view engine finds it. CreateNewOnMetadataUpdate makes a hot reload replace the type
    /// rather than patch it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Contracts.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Contracts : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// The body is written here first, and the layout named below wraps it afterwards. That is
        /// why values put in ViewBag in this method are already set when the layout renders.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "C:\Projects\Gallerel\WebClientCore\Views\Admin\Contracts.cshtml"
  
    ViewBag.Title = "Admin - Contracts";
    // The "~" makes the layout path relative to the application root, so it resolves the same from
    // any view folder.
    Layout = "~/Views/Shared/_Layout.cshtml";

#line default
#line hidden
#nullable disable
            // Everything up to the closing div at the end of this method sits inside the
            // contractsController scope. That scope is what gives apiURL, apiURL2 and filters
            // their values in the modal and partial below.
            WriteLiteral("\r\n\r\n<div ng-controller=\"contractsController\">\r\n\r\n    ");
            // None of these strings is evaluated on the server. "{{apiURL}}" and the Show*
            // conditions go out as Angular expressions and are evaluated in the browser. The first
            // Label/Value pair describes the current filtered resultset, and the *2 pair the
            // complete one. For example, with filters.filter set to "abc", ShowFilter is true and
            // the note reads "Contracts are filtered by 'abc'". ModalId must stay equal to the
            // copy button's data-target "#CopySearchUrl", or the button opens nothing.
            Write(await Html.PartialAsync("Modals/CopyValueAdvancedModal", new Gallerel.WebClientCore.Models.Modals.CopyValueModal()
       {
           ModalId = "CopySearchUrl",
           AriaLabelledBy = "copySearchUrlModal",
           Title = "Copy API URL",
           Text = "Use the URI link in your preferred reporting tool to import the JSON data.",
           Label = "URL - Current resultset",
           Value = "{{apiURL}}",
           ShowFilter = "filters.filter != ''",
           Filter = "<b>Note:</b> Contracts are filtered by '{{filters.filter}}'",
           ShowFilterSystem = "filters.system != null",
           FilterSystem = "<b>Note:</b> Contracts are filtered by System='{{filters.system.Name}}' (systemId={{filters.system.SystemId}})",
           ShowFilterService = "filters.service != null",
           FilterService = "<b>Note:</b> Services are filtered by Service='{{filters.service.Name}}' (serviceId={{filters.service.ServiceId}})",
           ConfirmModalId2 = "CopySearchUrl",
           AriaLabelledBy2 = "copySearchUrlModal",
           Title2 = "Copy API URL",
           Text2 = "Use the URI link in your preferred reporting tool to import the JSON data.",
           Label2 = "URL - Complete resultset",
           Value2 = "{{apiURL2}}"
       }));

#line default
#line hidden
#nullable disable
            // The literal stops inside the open toolbar div, so the conditional Add link below is
            // placed within the same toolbar.
            WriteLiteral("\r\n\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-handshake\"></i> Contracts\r\n            <div class=\"small\">Manage Contracts</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <button class=\"btn btn-primary\" data-toggle=\"modal\" data-target=\"#CopySearchUrl\" title=\"Copy API URL\"><i class=\"fal fa-copy\"></i><span class=\"n-btn-label\"> Copy API URL</span></button>\r\n");
#nullable restore
#line 34 "C:\Projects\Gallerel\WebClientCore\Views\Admin\Contracts.cshtml"
             // The permission is decided on the server. When IsPermitted returns false for
             // Contract, the Add link is left out of the HTML entirely rather than hidden in the
             // browser.
             if (Html.IsPermitted(PermissionObjectTypes.Contract, _scopedSettings.Settings))
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"btn btn-success\"");
            // The attribute has a single value part, so href is exactly the URL built on the next
            // statement.
            BeginWriteAttribute("href", " href=\"", 2135, "\"", 2196, 1);
#nullable restore
#line 36 "C:\Projects\Gallerel\WebClientCore\Views\Admin\Contracts.cshtml"
// The target comes from the controller of the current request plus "Contract". The link therefore
// follows whichever controller rendered this view. isLiteral is false, so the URL is HTML-encoded
// as it is written.
WriteAttributeValue("", 2142, Html.GetUrl(Url, Html.CurrentController(), "Contract"), 2142, 54, false);

#line default
#line hidden
#nullable disable
            // Writes the closing quote; every BeginWriteAttribute needs this matching call or the
            // tag stays open.
            EndWriteAttribute();
            WriteLiteral(" title=\"Add Contract\"><i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add Contract</span></a>\r\n");
#nullable restore
#line 37 "C:\Projects\Gallerel\WebClientCore\Views\Admin\Contracts.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Written on both branches, so the toolbar and title divs are closed whether or not
            // the Add link was emitted.
            WriteLiteral("        </div>\r\n    </div>\r\n    <hr />\r\n    ");
            // The list partial is rendered inside the controller div, so its Angular bindings
            // share the contractsController scope.
            Write(await Html.PartialAsync("Admin/Repository/ContractsPartial"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Source of the Settings that IsPermitted checks. The private setter means the property
        /// can only be assigned through injection before rendering.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Used by Html.GetUrl to build the Add Contract link.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// The helper is typed on dynamic because the page has no declared model. It provides
        /// PartialAsync, IsPermitted, CurrentController and GetUrl.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
