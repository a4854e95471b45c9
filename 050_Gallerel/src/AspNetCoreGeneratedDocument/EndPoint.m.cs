/*
 * Renders the admin detail page for one end point. It first works out the create/modify
 * permissions and whether integration documentation may be offered. It then writes toolbar markup
 * and partial views inside the endPointController scope, where client values such as addEndPoint,
 * endPoint.EndPointId, pristine and nameCheckPending decide which buttons show at runtime. The
 * server-side checks decide which buttons exist at all: Add needs create permission, Save needs
 * create or modify, and the documentation controls need both the administrator role and the Mapify
 * feature. The partials are awaited one by one, so they appear in page order.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Permissions = global::Gallerel.Libraries.Model.Config.Permissions;
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Services;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Helpers;
    using global::Gallerel.Libraries.Model.Config;
    using global::System.Net.Http;
    using global::Microsoft.AspNetCore.Html;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.Extensions.Configuration;
    using global::Microsoft.Extensions.Hosting;

    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/EndPoint.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_EndPoint : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryItemViewModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "/Views/Admin/EndPoint.cshtml"

    // This must be assigned before any output, because three later steps read it: the wrapper's
    // ng-show text, the Add check and the Save check. The two strings are client scope names,
    // passed on as they stand.
    Model.PermittedCreateOrModify = Html.IsPermittedCreateOrModify(Permissions.PermissionObjectTypes.EndPoint, "addEndPoint", "endPointAvailable");

    
    ViewBag.Title = "Admin - End Point";
    Layout = "~/Views/Shared/_Layout.cshtml";
    // Computed once and reused for the two documentation buttons and the article-run partial, so
    // all three are present or absent together. It is false unless the user is an administrator
    // and Mapify is active.
    var canDocumentInArticle = Html.IsAdministrator() && Html.IsPartActive(GallerelFeatures.Mapify);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n<div ng-controller=\"endPointController\">\r\n    ");
#nullable restore
#line 9 "/Views/Admin/EndPoint.cshtml"
Write(ViewBag.Breadcrumb);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-right-to-bracket\"></i> End Point\r\n            <div class=\"small\">End Point information</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <div class=\"btn-group\">\r\n                <a class=\"btn btn-primary ng-hide\" ng-show=\"!addEndPoint\"");
            // The href is joined from two values: the server-resolved action path, then the
            // literal "/{{endPoint.EndPointId}}", which the client fills in. For example, if the
            // action path is /Repository/EndPoint and the id is 42, the browser gets
            // /Repository/EndPoint/42.
            BeginWriteAttribute("href", " href=\"", 1045, "\"", 1112, 2);
#nullable restore
#line 15 "/Views/Admin/EndPoint.cshtml"
WriteAttributeValue("", 1052, Url.Action("EndPoint", "Repository"), 1052, 36, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1088, "/{{endPoint.EndPointId}}", 1088, 24, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"View\">\r\n                    <i class=\"far fa-fw fa-eye\"></i><span class=\"n-btn-label\"> View</span>\r\n                </a>\r\n            </div>\r\n            ");
#nullable restore
#line 19 "/Views/Admin/EndPoint.cshtml"
       // The diagram buttons get the key "EndPoint" and the client expression for the id. They are
       // hidden under the same !addEndPoint condition as the View link.
       Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new MapifyMermaidButtonsPart("EndPoint", "endPoint.EndPointId") { NgShow = "!addEndPoint" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 20 "/Views/Admin/EndPoint.cshtml"
             // This server check decides whether the documentation group is written at all. When
             // it is written, the client still hides the group while adding or when
             // endPointArticle.canDocument(endPoint) is false.
             if (canDocumentInArticle)
            {

#line default
#line hidden
#nullable disable
            // Both buttons pass the current EndPointId: runPort documents the port itself, and run
            // starts the article for its routes. Both are disabled while endPointArticle.busy is
            // true, so a second run cannot start during one in progress.
            WriteLiteral("                <div class=\"btn-group ng-hide\" ng-show=\"!addEndPoint && endPointArticle.canDocument(endPoint)\">\r\n                    <button type=\"button\" class=\"btn btn-success\" ng-click=\"endPointArticle.runPort(endPoint.EndPointId)\" ng-disabled=\"endPointArticle.busy\" title=\"Generate the Snippet that documents this port: its configuration, shared by every Integration Article whose routes go through it\" data-testid=\"endpoint-document-port\">\r\n                        <i class=\"far fa-fw fa-block-quote\"></i><span class=\"n-btn-label\"> Document this port</span>\r\n                    </button>\r\n                    <button type=\"button\" class=\"btn btn-success\" ng-click=\"endPointArticle.run(endPoint.EndPointId)\" ng-disabled=\"endPointArticle.busy\" title=\"Define and generate the BizTalk Integration Article of the routes through this End Point, or change the routes of an existing one\" data-testid=\"endpoint-document-in-article\">\r\n                        <i class=\"far fa-fw fa-file-circle-plus\"></i><span class=\"n-btn-label");
            WriteLiteral("\"> Document the integration</span>\r\n                    </button>\r\n                </div>\r\n");
#nullable restore
#line 28 "/Views/Admin/EndPoint.cshtml"
            }

#line default
#line hidden
#nullable disable
            // The wrapper starts hidden through ng-hide. Its visibility then comes from the
            // expression written next.
            WriteLiteral("            <div class=\"btn-group ng-hide\" ");
#nullable restore
#line 29 "/Views/Admin/EndPoint.cshtml"
                                    // The expression is written raw between the class attribute
                                    // and the closing bracket, so it must be a complete attribute
                                    // such as ng-show="...".
                                    Write(Model.PermittedCreateOrModify.NgShowCreatedOrModify);

#line default
#line hidden
#nullable disable
            WriteLiteral(">\r\n");
#nullable restore
#line 30 "/Views/Admin/EndPoint.cshtml"
                 // The Add link is rendered only with create permission. On the client, ng-if
                 // removes it while a new entry is already being added.
                 if (Model.PermittedCreateOrModify.IsPermittedCreate)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <a class=\"btn btn-primary\" ng-if=\"!addEndPoint\"");
            BeginWriteAttribute("href", "\r\n                       href=\"", 3013, "\"", 3098, 1);
#nullable restore
#line 32 "/Views/Admin/EndPoint.cshtml"
// Links to the EndPoint action of the current controller without an id, which opens an empty
// entry.
WriteAttributeValue("", 3044, Html.GetUrl(Url, Html.CurrentController(), "EndPoint"), 3044, 54, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" title=\"Add End Point\">\r\n                        <i class=\"fas fa-fw fa-plus\"></i><span class=\"n-btn-label\"> Add End Point</span>\r\n                    </a>\r\n");
#nullable restore
#line 35 "/Views/Admin/EndPoint.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                \r\n                ");
#nullable restore
#line 37 "/Views/Admin/EndPoint.cshtml"
           // The export button is rendered for every viewer, whatever the permissions, and is
           // bound to the client name "endPoint".
           Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("endPoint", false)));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 38 "/Views/Admin/EndPoint.cshtml"
                 // Save needs either permission, because the same button stores both new and
                 // changed entries.
                 if (Model.PermittedCreateOrModify.IsPermittedCreateOrModify)
                {

#line default
#line hidden
#nullable disable
            // Save stays disabled until the form is changed, and while a name check is pending, so
            // a name still being checked cannot be saved.
            WriteLiteral("                    <button ng-disabled=\"pristine === true || nameCheckPending\" class=\"btn btn-success\"\r\n                            ng-click=\"save()\" ");
#nullable restore
#line 40 "/Views/Admin/EndPoint.cshtml"
                                                                        // The helper derives an extra attribute for the
                                                                        // button from the permission object.
                                                                        Write(Html.InputNgIf(Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable
            WriteLiteral(" title=\"Save\">\r\n                        <i class=\"fas fa-fw fa-check\"></i><span class=\"n-btn-label\"> Save</span>\r\n                    </button>\r\n");
#nullable restore
#line 43 "/Views/Admin/EndPoint.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n    <hr />\r\n");
#nullable restore
#line 48 "/Views/Admin/EndPoint.cshtml"
     // The same flag as the toolbar buttons, so the run area never appears without the buttons
     // that start it.
     if (canDocumentInArticle)
    {
        
#line default
#line hidden
#nullable disable
#nullable restore
#line 49 "/Views/Admin/EndPoint.cshtml"
   Write(await Html.PartialAsync("Parts/_BizTalkArticleRun", new BizTalkArticleRunPart()));

#line default
#line hidden
#nullable disable
#nullable restore
#line 49 "/Views/Admin/EndPoint.cshtml"
                                                                                         
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    ");
#nullable restore
#line 51 "/Views/Admin/EndPoint.cshtml"
// No model is passed, so the form partial receives this page's view model, including the
// PermittedCreateOrModify set at the top.
Write(await Html.PartialAsync("Repository/EndPoints/EndPointPartial"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled by injection before ExecuteAsync runs, so the page code can
        /// use Url and Html without null checks.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryItemViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
