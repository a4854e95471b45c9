/*
 * Renders the edit page for one Integration: a toolbar and the IntegrationPartial body inside an
 * AngularJS integrationController block. ExecuteAsync first computes the create/modify permission
 * object and stores it on the model, because the toolbar branches below and the partial read it
 * from there. Server-side helper checks decide which buttons are written at all. Angular
 * expressions over scope values such as integrationId, addIntegration, pristine and
 * integrationArticle then decide in the browser whether each button is shown or enabled.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Dynamic;
    using System.Linq;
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
    
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Integration.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Integration : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryIntegrationViewModel>
    {
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page in markup order, and each awaited PartialAsync lands exactly where its
        /// Write sits. Moving a step therefore moves its HTML.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (2,4)-(2,34) 1 "/Views/Admin/Integration.cshtml"
// Must run before any toolbar output, because NgShowCreatedOrModify and the IsPermitted* flags
// read further down all come from this object. The helper is given the scope names
// "addIntegration" and "integrationAvailable". addIntegration is the same flag the toolbar's
// ng-show and ng-if expressions test.
Model.PermittedCreateOrModify = Html.IsPermittedCreateOrModify(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Integration, "addIntegration", "integrationAvailable");

#line default
#line hidden
#nullable disable

#nullable restore
#line (4,2)-(4,45) 1 "/Views/Admin/Integration.cshtml"
  
    ViewBag.Title = "Admin - Integration";
    Layout = "~/Views/Shared/_Layout.cshtml";
    string currentLayout = Html.CurrentController();

#line default
#line hidden
#nullable disable

            // Every Angular expression written below, including those inside the partials, is
            // evaluated against integrationController's scope.
            WriteLiteral("\r\n<div ng-controller=\"integrationController\">\r\n    ");
#nullable restore
#line (12,5)-(12,31) 1 "/Views/Admin/Integration.cshtml"
// Write passes IHtmlContent through as-is and HTML-encodes anything else. A breadcrumb set as a
// plain string would therefore appear as escaped text, not markup.
Write(ViewBag.Breadcrumb);

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line (13,5)-(21,9) 1 "/Views/Admin/Integration.cshtml"
// This check and the one in the toolbar use the same helper. The partial's NgInit calls
// integrationArticle.enable(integrationId), which sets up the object that the Edit routes and
// Refresh buttons call into, so both blocks must appear or be absent together.
if (Html.CanRegenerateFromBizTalk())
    {
        

#line default
#line hidden
#nullable disable

#nullable restore
#line (15,9)-(15,101) 1 "/Views/Admin/Integration.cshtml"
   // Runner "integrationArticle" is the scope name that the toolbar's ng-click and ng-disabled
   // expressions refer to.
   Write(await Html.PartialAsync("Parts/_BizTalkArticleRun", new BizTalkArticleRunPart { Runner = "integrationArticle", TestIdPrefix = "integration-article", NgInit = "integrationArticle.enable(integrationId)" }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (15,103)-(16,9) 35 "/Views/Admin/Integration.cshtml"
 
    }

#line default
#line hidden
#nullable disable

            // The ng-hide class keeps the View link hidden until Angular evaluates ng-show, so it
            // never flashes on screen in add mode.
            WriteLiteral("    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-puzzle-piece\"></i> Integration\r\n            <div class=\"small\">Manage information about Integration</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <div class=\"btn-group\">\r\n                <a class=\"btn btn-primary ng-hide\" ng-show=\"!addIntegration\"");
            // The href has two parts: the server-resolved action URL and the literal
            // /{{integrationId}}, which Angular fills in. For example, if Url.Action returns
            // /Repository/Integration, integration 42 links to /Repository/Integration/42.
            BeginWriteAttribute("href", " href=\"", 1816, "\"", 1880, 2);
#nullable restore
#line (28,125)-(28,174) 1 "/Views/Admin/Integration.cshtml"
// isLiteral false makes the URL HTML-encoded inside the attribute.
WriteAttributeValue("", 1823, Url.Action("Integration", "Repository"), 1823, 39, false);

#line default
#line hidden
#nullable disable
            // Written raw (isLiteral true), so the {{ }} braces reach the browser for Angular to
            // interpolate.
            WriteAttributeValue("", 1862, "/{{integrationId}}", 1862, 18, true);
            EndWriteAttribute();
            WriteLiteral(@" title=""View"">
                    <i class=""far fa-fw fa-eye""></i><span class=""n-btn-label""> View</span>
                </a>
            </div>
            ");
#nullable restore
#line (31,13)-(31,140) 1 "/Views/Admin/Integration.cshtml"
       // The partial receives the item type "Integration" and the scope variable "integrationId",
       // and hides its buttons in add mode.
       Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new MapifyMermaidButtonsPart("Integration", "integrationId") { NgShow = "!addIntegration" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line (32,17)-(35,21) 1 "/Views/Admin/Integration.cshtml"
            if (Html.CanRegenerateFromBizTalk())
            {

#line default
#line hidden
#nullable disable

            // Both buttons need !addIntegration and a non-empty integrationArticle.articles. Both
            // are disabled while integrationArticle.busy is set, so neither can be clicked again
            // until the running action finishes.
            WriteLiteral("                <div class=\"btn-group ng-hide\" ng-show=\"!addIntegration && integrationArticle.articles.length\">\r\n                    <button type=\"button\" class=\"btn btn-success\" ng-click=\"integrationArticle.editRoutes(integrationId)\" ng-disabled=\"integrationArticle.busy\" title=\"Change the BizTalk routes the Integration Article documents: the route picker opens with every route it holds\" data-testid=\"integration-edit-biztalk-routes\">\r\n                        <i class=\"far fa-fw fa-route\"></i><span class=\"n-btn-label\"> Edit BizTalk routes</span>\r\n                    </button>\r\n                    <button type=\"button\" class=\"btn btn-success\" ng-click=\"integrationArticle.refresh(integrationId)\" ng-disabled=\"integrationArticle.busy\" title=\"Regenerate the Integration Article from BizTalk now; an Article that is up to date is not written\" data-testid=\"integration-refresh-from-biztalk\">\r\n                        <i class=\"far fa-fw fa-arrows-rotate\"></i><span class=\"n-btn-label\"> Refresh from BizTalk</span>\r\n                    </button>\r\n                </div>\r\n");
#nullable restore
#line (41,17)-(42,1) 42 "/Views/Admin/Integration.cshtml"
            }

#line default
#line hidden
#nullable disable

            WriteLiteral("            <div class=\"btn-group ng-hide\" ");
#nullable restore
#line (42,46)-(42,97) 1 "/Views/Admin/Integration.cshtml"
// This output is placed inside the opening div tag, so it must be attribute text or empty.
Write(Model.PermittedCreateOrModify.NgShowCreatedOrModify);

#line default
#line hidden
#nullable disable

            WriteLiteral(">\r\n");
#nullable restore
#line (43,17)-(53,21) 1 "/Views/Admin/Integration.cshtml"
                // The server only writes the Add button for users with create rights. ng-if also
                // removes it in the browser while a new integration is being added.
                if (Model.PermittedCreateOrModify.IsPermittedCreate)
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <a class=\"btn btn-primary\" ng-if=\"!addIntegration\"");
            // target="_self" makes AngularJS perform a full page load instead of a client-side
            // route change.
            BeginWriteAttribute("href", "\r\n                       href=\"", 3640, "\"", 3728, 1);
#nullable restore
#line (46,24)-(46,90) 1 "/Views/Admin/Integration.cshtml"
WriteAttributeValue("", 3671, Html.GetUrl(Url, Html.CurrentController(),"Integration"), 3671, 57, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_self\" title=\"Add Integration\">\r\n                        <i class=\"fas fa-fw fa-plus\"></i><span class=\"n-btn-label\"> Add Integration</span>\r\n                    </a>\r\n");
#nullable restore
#line (49,21)-(50,1) 50 "/Views/Admin/Integration.cshtml"
                }

#line default
#line hidden
#nullable disable

#nullable restore
#line (50,17)-(58,21) 1 "/Views/Admin/Integration.cshtml"
                // Landscape access is checked against the request's scoped settings, not against
                // the create/modify permission object.
                if (Html.IsPermittedViewLandscape(_scopedSettings.Settings))
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <a class=\"btn btn-primary\" ng-if=\"!addIntegration\"");
            // Built the same way as the View link: the server action URL followed by
            // /{{integrationId}}.
            BeginWriteAttribute("href", "\r\n                       href=\"", 4094, "\"", 4192, 2);
#nullable restore
#line (53,23)-(53,89) 1 "/Views/Admin/Integration.cshtml"
WriteAttributeValue("", 4125, Url.Action("IntegrationLandscape", "Repository"), 4125, 49, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4174, "/{{integrationId}}", 4174, 18, true);
            EndWriteAttribute();
            WriteLiteral(" target=\"_self\" title=\"Landscape\">\r\n                        <i class=\"far fa-fw fa-map\"></i><span class=\"n-btn-label\"> Landscape</span>\r\n                    </a>\r\n");
#nullable restore
#line (56,21)-(57,1) 57 "/Views/Admin/Integration.cshtml"
                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                \r\n                ");
#nullable restore
#line (58,17)-(58,97) 1 "/Views/Admin/Integration.cshtml"
           Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("integration", false)));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line (59,17)-(63,21) 1 "/Views/Admin/Integration.cshtml"
                if (Model.PermittedCreateOrModify.IsPermitted)
                {

#line default
#line hidden
#nullable disable

            // The strict comparisons matter. Duplicate is disabled only when pristine is exactly
            // false (unsaved edits) or addIntegration is exactly true. If pristine is still
            // undefined, pristine === false is false, so the button stays enabled outside add
            // mode.
            WriteLiteral("                    <button ng-disabled=\"pristine === false || addIntegration === true\"\r\n                            ng-if=\"!addIntegration\" class=\"btn btn-primary\"\r\n                            ng-click=\"duplicateManager.modal.show()\" title=\"Duplicate\">\r\n                        <i class=\"fal fa-fw fa-clone\"></i><span class=\"n-btn-label\"> Duplicate</span>\r\n                    </button>\r\n");
#nullable restore
#line (66,21)-(67,1) 67 "/Views/Admin/Integration.cshtml"
                }

#line default
#line hidden
#nullable disable

#nullable restore
#line (67,17)-(71,21) 1 "/Views/Admin/Integration.cshtml"
                if (Model.PermittedCreateOrModify.IsPermittedCreateOrModify)
                {

#line default
#line hidden
#nullable disable

            // Save is disabled while the form is exactly pristine or a name check is pending. If
            // pristine is undefined, Save stays enabled. Both the server check and the InputNgIf
            // output must allow the button for it to appear.
            WriteLiteral("                    <button ng-disabled=\"pristine === true || nameCheckPending\" class=\"btn btn-success\"\r\n                            ng-click=\"save()\" ");
#nullable restore
#line (69,47)-(69,105) 1 "/Views/Admin/Integration.cshtml"
Write(Html.InputNgIf(Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable

            WriteLiteral(" title=\"Save\">\r\n                        <i class=\"fas fa-fw fa-check\"></i><span class=\"n-btn-label\"> Save</span>\r\n                    </button>\r\n");
#nullable restore
#line (71,21)-(72,1) 72 "/Views/Admin/Integration.cshtml"
                }

#line default
#line hidden
#nullable disable

            WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n\r\n    <hr />\r\n\r\n    ");
#nullable restore
#line (79,5)-(79,108) 1 "/Views/Admin/Integration.cshtml"
// Model is passed on so the partial sees the PermittedCreateOrModify value set at the top of
// ExecuteAsync.
Write(await Html.PartialAsync("Admin/Repository/IntegrationPartial", Model));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n</div>\r\n");
        }
        #pragma warning restore 1998

#nullable restore
#line (82,1)-(92,2) 4 "/Views/Admin/Integration.cshtml"

  /// <summary>
  /// For "Admin", returns the repoItem action on Admin with an empty id route value. Otherwise it
  /// appends /{repoItem}/add to Url.Action("", controller). For example, "/Repository" and
  /// "Integration" give "/Repository/Integration/add". A null Url.Action result concatenates as
  /// empty, which gives "/Integration/add".
  /// </summary>
  public string GetLinkHref(string controller, string repoItem)
  {
      if (controller == "Admin")
      {
          return Url.Action(repoItem, controller, new { id = "" });
      }
      else
      {
          return Url.Action("", controller) + "/" + repoItem + "/add";
      }
  }

#line default
#line hidden
#nullable disable

        /// <summary>
        /// The injected scoped settings are handed to IsPermittedViewLandscape in the toolbar.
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
        /// Typed to the page model, so the helper extensions called here can see
        /// RepositoryIntegrationViewModel.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryIntegrationViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
