/*
 * Renders the admin list page for end points inside the endPointsController scope. It writes a
 * copy-URL modal, a toolbar with the Copy button and an optional Add link, and then the list
 * partial. The modal's values are client expressions (apiURL, apiURL2, filters.*) evaluated in
 * that scope. The server only supplies templates, and the current filters are filled in on the
 * client. The Add link depends on the EndPoint_List permission checked against the injected scoped
 * settings.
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
    using global::Gallerel.WebClientCore.Models.Modals;
    using global::Gallerel.WebClientCore.Services;
    using global::Gallerel.WebClientCore.Extensions;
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/EndPoints.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_EndPoints : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "/Views/Admin/EndPoints.cshtml"
    ViewBag.Title = "Admin - End Points";
    Layout = "~/Views/Shared/_Layout.cshtml";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div ng-controller=\"endPointsController\">\r\n\r\n    ");
#nullable restore
#line 6 "/Views/Admin/EndPoints.cshtml"
// The modal offers two links: apiURL for the current filtered results and apiURL2 for the complete
// result set. Each filter note has its own show condition. For example, typing "abc" makes
// filters.filter != '' true, so the note reads "filtered by 'abc'". Choosing a direction makes
// filters.direction non-null, so the note shows its data.Name and id, and type and logAgent work
// the same way.
Write(await Html.PartialAsync("Modals/CopyValueAdvancedModal", new CopyValueModal
    {
        ModalId = "CopySearchUrl",
        AriaLabelledBy = "copySearchUrlModal",
        Title = "Copy API URL",
        Text = "Use the URI link in your preferred reporting tool to import the JSON data.",
        Label = "URL - Current resultset",
        Value = "{{apiURL}}",
        ShowFilter = "filters.filter != ''",
        Filter = "<b>Note:</b> End Points are filtered by '{{filters.filter}}'",
        ShowFilterDirection = "filters.direction != null",
        FilterDirection = "<b>Note:</b> End Points are filtered by Direction='{{filters.direction.data.Name}}' (direction={{filters.direction.id}})",
        ShowFilterType = "filters.type != null",
        FilterType = "<b>Note:</b> End Points are filtered by EndPointType='{{filters.type.data.Name}}' (type={{filters.type.id}})",
        ShowFilterLogAgent = "filters.logAgent != null",
        FilterLogAgent = "<b>Note:</b> End Points are filtered by LogAgent='{{filters.logAgent.data.Name}}' (logAgent={{filters.logAgent.id}})",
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
            // The button's data-target "#CopySearchUrl" must match the modal's ModalId above. If
            // only one of them is renamed, the button no longer opens the modal.
            WriteLiteral("\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-right-to-bracket\"></i> End Points\r\n            <div class=\"small\">Select an End Point to manage</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <button class=\"btn btn-primary\" data-toggle=\"modal\" data-target=\"#CopySearchUrl\" title=\"Copy API URL\"><i class=\"fal fa-copy\"></i><span class=\"n-btn-label\"> Copy API URL</span></button>\r\n");
#nullable restore
#line 27 "/Views/Admin/EndPoints.cshtml"
             // Only the Add link is gated. The Copy API URL button above is rendered for every
             // viewer of the page.
             if (Html.IsPermitted(Permissions.PermissionObjectTypes.EndPoint_List, _scopedSettings.Settings))
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"btn btn-success\"");
            BeginWriteAttribute("href", " href=\"", 2293, "\"", 2354, 1);
#nullable restore
#line 29 "/Views/Admin/EndPoints.cshtml"
// Links to the EndPoint action of the current controller without an id, which opens an empty
// entry.
WriteAttributeValue("", 2300, Html.GetUrl(Url, Html.CurrentController(), "EndPoint"), 2300, 54, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" title=\"Add End Point\">\r\n                    <i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add End Point</span>\r\n                </a>\r\n");
#nullable restore
#line 31 "/Views/Admin/EndPoints.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n    </div>\r\n    <hr />\r\n    ");
#nullable restore
#line 35 "/Views/Admin/EndPoints.cshtml"
// The list is rendered inside the controller div, so its bindings share the scope that fills
// apiURL and filters.
Write(await Html.PartialAsync("Admin/Repository/EndPointsPartial"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// This is set by injection before ExecuteAsync runs, and the permission check on the Add
        /// link reads its Settings.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
