/*
 * Renders the Integrations list page: an AngularJS integrationsController block started by init(),
 * a Copy API URL modal, a toolbar and the list from IntegrationsPartial. The server decides only
 * which toolbar buttons are written. The modal's {{apiURL}}, {{apiURL2}} and filters.filter values
 * are filled in by the Angular controller in the browser. The copy button opens the modal through
 * Bootstrap's data-toggle and data-target attributes, so its target id must match the modal's
 * ModalId.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Dynamic;
    using System.Net.Http;
    using System.Runtime.CompilerServices;
    using System.Runtime.Loader;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using Microsoft.CSharp.RuntimeBinder;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Abstractions;
    using Microsoft.AspNetCore.Mvc.ActionConstraints;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Routing;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.RazorPages;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Http;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http.Features;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Diagnostics.HealthChecks;
    using Microsoft.AspNetCore.OutputCaching;
    using Microsoft.AspNetCore.Authentication.OpenIdConnect;
    using Microsoft.AspNetCore.Authentication;
    using Gallerel.Libraries;
    using Gallerel.Libraries.Core.Extensions;
    using Gallerel.Libraries.Common;
    using Newtonsoft.Json;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Services;
    using Gallerel.WebClientCore.Components;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Models.Generic;
    using Gallerel.Libraries.Contracts;
    using Gallerel.Libraries.Agent;
    using Gallerel.Libraries.Authorization.Services;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Model;
    using Microsoft.AspNetCore.Mvc.Razor.Infrastructure;
    using Gallerel.WebClientCore.Models.Landscape;
    #line default
    #line hidden
    using global::System.Threading.Tasks;
    
    /// <summary>
    /// The page model is dynamic, and none of the shown markup reads Model.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Integrations.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Integrations : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (5,2)-(5,42) 1 "/Views/Admin/Integrations.cshtml"
  
    // The shared layout wraps this output, and the title is passed to it through ViewBag.
    ViewBag.Title = "Admin - Integrations";
    Layout = "~/Views/Shared/_Layout.cshtml";

#line default
#line hidden
#nullable disable

            // ng-init runs init() once the controller is created. The {{apiURL}} values used in
            // the modal depend on what that controller sets.
            WriteLiteral("\r\n<div ng-controller=\"integrationsController\" ng-init=\"init()\">\r\n    ");
#nullable restore
#line (9,5)-(9,610) 1 "/Views/Admin/Integrations.cshtml"
// The modal shows two URLs. Value binds apiURL for the current, filtered resultset, and Value2
// binds apiURL2 for the complete one. ShowFilter shows the note only when filters.filter is not
// empty. For example, the filter "orders" makes the note read: Integrations are filtered by
// 'orders'. ModalId "CopySearchUrl" is what the toolbar button's data-target="#CopySearchUrl"
// opens.
Write(await Html.PartialAsync("Modals/CopyValueAdvancedModal", new CopyValueModal {ModalId="CopySearchUrl", AriaLabelledBy="copySearchUrlModal", Title="Copy API URL", Text="Use the URI link in your preferred reporting tool to import the JSON data.", Label="URL - Current resultset", Value="{{apiURL}}", ShowFilter="filters.filter != ''", Filter="<b>Note:</b> Integrations are filtered by \'{{filters.filter}}\'", ConfirmModalId2="CopySearchUrl", AriaLabelledBy2="copySearchUrlModal", Title2="Copy API URL", Text2="Use the URI link in your preferred reporting tool to import the JSON data.", Label2="URL - Complete resultset", Value2="{{apiURL2}}"}));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-puzzle-piece\"></i> Integrations\r\n            <div class=\"small\">Select an Integration to manage</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n");
#nullable restore
#line (17,17)-(19,21) 1 "/Views/Admin/Integrations.cshtml"
            // The copy button is written only in the administration area, but the modal above is
            // always rendered.
            if (Html.IsAdministrationArea())
            {

#line default
#line hidden
#nullable disable

            // Plain Bootstrap data attributes open the modal, with no Angular click handler
            // involved.
            WriteLiteral("                <button class=\"btn btn-primary\" data-toggle=\"modal\" data-target=\"#CopySearchUrl\" title=\"Copy API URL\"><i class=\"fal fa-copy\"></i><span class=\"n-btn-label\"> Copy API URL</span></button>\r\n");
#nullable restore
#line (19,21)-(20,1) 20 "/Views/Admin/Integrations.cshtml"
            }

#line default
#line hidden
#nullable disable

#nullable restore
#line (20,17)-(22,21) 1 "/Views/Admin/Integrations.cshtml"
            // Add is gated on Integration permission evaluated with the request's scoped settings.
            // This is a different check from the create/modify object used on the
            // single-Integration page.
            if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Integration, _scopedSettings.Settings))
            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                <a class=\"btn btn-success\"");
            BeginWriteAttribute("href", " href=\"", 1876, "\"", 1940, 1);
#nullable restore
#line (21,44)-(21,111) 1 "/Views/Admin/Integrations.cshtml"
// This uses the same GetUrl call as the single-Integration page's Add button, so both point to the
// same address. isLiteral false HTML-encodes it.
WriteAttributeValue("", 1883, Html.GetUrl(Url, Html.CurrentController(),"Integration"), 1883, 57, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" title=\"Add Integration\">\r\n                    <i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add Integration</span>\r\n                </a>\r\n");
#nullable restore
#line (23,21)-(24,1) 24 "/Views/Admin/Integrations.cshtml"
            }

#line default
#line hidden
#nullable disable

            WriteLiteral("        </div>\r\n    </div>\r\n    <hr />\r\n    ");
#nullable restore
#line (27,5)-(27,66) 1 "/Views/Admin/Integrations.cshtml"
// No model is passed, so the partial gets its data from integrationsController on the client side.
Write(await Html.PartialAsync("Admin/Repository/IntegrationsPartial"));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the Settings that the Add permission check reads.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed over dynamic to match the page model, so calls like IsPermitted and
        /// CurrentController resolve against a dynamic model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
