/*
 * Renders the server side of one AngularJS ng-table that lists permissions for each monitor view
 * or log view. Model.ViewType picks the column set and the name of the client table-params object.
 * Model.ReadOnly picks, cell by cell, between a static permit icon with its label and a permit
 * selector drawn by the Parts/Select2/Permit partial. Only one row template is written, and
 * ng-repeat copies it for every item on the current page. The tableParams name chosen at the top
 * feeds both the ng-table attribute and the pagination count below the table, so both bind to the
 * same client object.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.Libraries;
    using Gallerel.Libraries.Model;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.WebClientCore.Controllers;
    using Gallerel.Libraries.Core;
    using Newtonsoft.Json;
#line 1 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System;

#line default
#line hidden
#nullable restore
#line 2 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Collections.Concurrent;

#line default
#line hidden
#nullable restore
#line 4 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.ComponentModel;

#line default
#line hidden
#nullable restore
#line 5 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 6 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 7 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 8 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 9 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 10 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Linq.Expressions;

#line default
#line hidden
#nullable restore
#line 11 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Net;

#line default
#line hidden
#nullable restore
#line 12 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Net.Http;

#line default
#line hidden
#nullable restore
#line 13 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Net.Http.Headers;

#line default
#line hidden
#nullable restore
#line 14 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 15 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Runtime.Loader;

#line default
#line hidden
#nullable restore
#line 16 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Security.Cryptography;

#line default
#line hidden
#nullable restore
#line 17 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Security.Claims;

#line default
#line hidden
#nullable restore
#line 18 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Security.Principal;

#line default
#line hidden
#nullable restore
#line 19 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 20 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Text.Json;

#line default
#line hidden
#nullable restore
#line 21 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Text.Json.Serialization;

#line default
#line hidden
#nullable restore
#line 22 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 23 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Threading.Tasks;

#line default
#line hidden
#nullable restore
#line 24 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 25 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 26 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Xml.Serialization;

#line default
#line hidden
#nullable restore
#line 28 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable restore
#line 29 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable restore
#line 30 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable restore
#line 32 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.Libraries;

#line default
#line hidden
#nullable restore
#line 33 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 34 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 35 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable restore
#line 36 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 37 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#nullable restore
#line 38 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 39 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 40 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 41 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 42 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 43 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 44 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.WebClientCore.Controllers;

#line default
#line hidden
#nullable restore
#line 45 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 46 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 47 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 48 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.Libraries.Core;

#line default
#line hidden
#nullable restore
#line 51 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using WebOptimizer;

#line default
#line hidden
#nullable restore
#line 52 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 53 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable restore
#line 54 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable restore
#line 61 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Microsoft.Extensions.Caching.Memory;

#line default
#line hidden
#nullable restore
#line 62 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 71 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using LazyCache;

#line default
#line hidden
#nullable restore
    /// <summary>
    /// Maps this class to the view path /Views/Shared/Parts/PermissionsPart.cshtml, which is what a
    /// partial lookup for that path finds. The page is typed to PermissionsPart, and of that model
    /// it reads only ViewType and ReadOnly.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/PermissionsPart.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_PermissionsPart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.PermissionsPart>
    {
        /// <summary>
        /// Writes the markup strictly top to bottom. Literals, attributes and the awaited partials
        /// reach the output in the order they run, so each selector lands inside the cell opened
        /// just before it. Both branches below emit the Name cell first, then the access permit
        /// cell, then the dependent permits. The dependent cells read the access value that sits on
        /// the same row item.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (1,1)-(4,6) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"

    // Holds the name of the client-side table-params object. The empty start value never reaches
    // the output because both branches overwrite it. ViewType Monitor gives tableParamsMonitor,
    // and every other value, not only a log type, gives tableParamsLog. The name must match an
    // object that the surrounding AngularJS scope defines.
    string tableParams = "";
    // The same comparison is made again before the row cells and in the pagination call. All three
    // must keep the same test, or a monitor table could end up with log columns or the wrong item
    // count.
    if (Model.ViewType == MessageViewType.Monitor)
        tableParams = "tableParamsMonitor";
    else
        tableParams = "tableParamsLog";

#line default
#line hidden
#nullable disable
            // Opens the responsive wrapper and the table tag; the ng-table attribute is built next
            // from tableParams.
            WriteLiteral("<div class=\"table-responsive\">\r\n    <table");
            // Starts the ng-table attribute. The final argument 1 says that one value part follows
            // before EndWriteAttribute; the other numbers are positions in the view source, not
            // output data.
            BeginWriteAttribute("ng-table", " ng-table=\"", 360, "\"", 383, 1);
#nullable restore
#line (7,39)-(7,51) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
// Writes tableParams as a non-literal value, so it is HTML-encoded. With the two fixed names
// above, the result is ng-table="tableParamsMonitor" or ng-table="tableParamsLog".
WriteAttributeValue("", 371, tableParams, 371, 12, false);

#line default
#line hidden
#nullable disable
            // Closes the attribute; a missing close would leave the following literal inside the
            // attribute quotes.
            EndWriteAttribute();
            // Finishes the table tag and opens the single row template. ng-repeat walks $data, the
            // page of items that ng-table exposes. Each item whose Permission.Object.IsDeleted is
            // true gets the text-50 class. The pager is drawn from the custom pager-card template.
            WriteLiteral(" class=\"table table-sm table-hover border-bottom border-top-0\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n        <tr ng-repeat=\"item in $data\" ng-class=\"{\'text-50\': item.Permission.Object.IsDeleted}\">\r\n");
#nullable restore
#line (9,9)-(31,10) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
            // Monitor columns are Name, then the access permit p210, then p2100, p2104, p2101,
            // p2102 and p2103. Each permit cell binds to item.pNNN.value, so the row items must
            // carry those properties.
            if (Model.ViewType == MessageViewType.Monitor)
            {

#line default
#line hidden
#nullable disable
            // The Deleted badge is always written and only shown by ng-show, so the name link
            // stays in place for deleted views as well.
            WriteLiteral("                <td data-title=\"\'Name\'\" sortable=\"\'Name\'\">\r\n                    <span class=\"badge badge-danger\" ng-show=\"item.Permission.Object.IsDeleted\" title=\"This Monitor View is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                    <a");
            // The href is built from two parts: an action URL resolved on the server and a literal
            // that AngularJS fills in for each row. For example, if Url.Action yields
            // /Admin/MonitorView and the item has ObjectId 42, the link becomes
            // /Admin/MonitorView/42.
            BeginWriteAttribute("href", " href=\"", 982, "\"", 1053, 2);
#nullable restore
#line (11,25)-(11,70) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
// Url.Action runs once on the server, so every row shares the same base path and only the appended
// ObjectId differs.
WriteAttributeValue("", 989, Url.Action("MonitorView", "Admin"), 989, 35, false);

#line default
#line hidden
#nullable disable
            // Marked literal, so the braces are written as they stand and left for AngularJS
            // interpolation instead of being evaluated here.
            WriteAttributeValue("", 1024, "/{{item.Permission.ObjectId}}", 1024, 29, true);
            EndWriteAttribute();
            // Closes the name cell and opens the access column, whose header markup comes from the
            // client template named by the header attribute.
            WriteLiteral(">{{item.Name}}</a>\r\n                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-access.html\'\">\r\n");
#nullable restore
#line (13,21)-(19,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    // ReadOnly is fixed for the whole render, so every permit cell in the table is
                    // either a label or a selector; rows never mix the two.
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            // Read-only form: getPermitIcon returns markup that ng-bind-html inserts, followed by
            // the permit's displayName. Nothing here writes back to item.p210.
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p210.value)\"></span>{{item.p210.value.displayName}}</div>\r\n");
#nullable restore
#line (15,25)-(19,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            // The access selector uses selectDirectorMainPermits, the only monitor column that
            // does. It gets no Disabled expression, so it is always editable, and it drives the
            // state of the five columns after it.
            Write(
#nullable restore
#line (17,33)-(17,148) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p210.value", SelectDirector = "selectDirectorMainPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 18 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // Closes the access cell and opens the execute-action column.
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-execute-action.html\'\">\r\n");
#nullable restore
#line (21, 21)-(25, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p2100.value)\"></span>{{item.p2100.value.displayName}}</div>\r\n");
#nullable restore
#line (23, 25)-(25, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            // Disabled while item.p210.value.value == false. The AngularJS == is loose, and null
            // or undefined do not equal false, so when the access permit has no value the
            // dependent selector stays enabled; only a false value locks it. The same condition
            // guards p2104, p2101, p2102 and p2103.
            Write(
#nullable restore
#line (24,33)-(24,200) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p2100.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.p210.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 25 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // Closes the execute cell and opens the metrics column, bound to item.p2104.
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-metrics.html\'\">\r\n");
#nullable restore
#line (27, 21)-(31, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p2104.value)\"></span>{{item.p2104.value.displayName}}</div>\r\n");
#nullable restore
#line (29, 25)-(31, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            // Same gate as the execute column: editable unless the row's access value compares
            // equal to false.
            Write(
#nullable restore
#line (30,33)-(30,200) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p2104.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.p210.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 31 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // Opens the history column, bound to item.p2101. The columns do not follow the numeric
            // order of their permit keys, so match cells by key, not by position.
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-history.html\'\">\r\n");
#nullable restore
#line (33, 21)-(37, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p2101.value)\"></span>{{item.p2101.value.displayName}}</div>\r\n");
#nullable restore
#line (35, 25)-(37, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            Write(
#nullable restore
#line (36,33)-(36,200) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p2101.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.p210.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 37 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // Opens the repository column, bound to item.p2102.
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-repository.html\'\">\r\n");
#nullable restore
#line (39, 21)-(43, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p2102.value)\"></span>{{item.p2102.value.displayName}}</div>\r\n");
#nullable restore
#line (41, 25)-(43, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            Write(
#nullable restore
#line (42,33)-(42,200) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p2102.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.p210.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 43 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // Opens the articles column, bound to item.p2103, the last cell of a monitor row.
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-monitor-view-articles.html\'\">\r\n");
#nullable restore
#line (45, 21)-(49, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p2103.value)\"></span>{{item.p2103.value.displayName}}</div>\r\n");
#nullable restore
#line (47, 25)-(49, 24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            Write(
#nullable restore
#line (48,33)-(48,200) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p2103.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.p210.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 49 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // Closes the last monitor cell; the else branch below writes the log column set
            // instead.
            WriteLiteral("                </td>\r\n");
#nullable restore
#line (50,16)-(108,17) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
            // Log columns are Name, the access permit p110, then p1101, p1100, p1104, p1102 and
            // p1103. This name cell matches the monitor one apart from the badge title and the
            // link target.
            WriteLiteral("                <td data-title=\"\'Name\'\" sortable=\"\'Name\'\">\r\n                    <span class=\"badge badge-danger\" ng-show=\"item.Permission.Object.IsDeleted\" title=\"This Log View is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                    <a");
            BeginWriteAttribute("href", " href=\"", 6352, "\"", 6419, 2);
#nullable restore
#line (52,25)-(52,66) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
// Resolves the LogView action on the server, and the row's ObjectId is appended on the client. For
// example, an action path of /Admin/LogView and ObjectId 7 give /Admin/LogView/7.
WriteAttributeValue("", 6359, Url.Action("LogView", "Admin"), 6359, 31, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6390, "/{{item.Permission.ObjectId}}", 6390, 29, true);
            EndWriteAttribute();
            WriteLiteral(">{{item.Name}}</a>\r\n                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-view-access.html\'\">\r\n");
#nullable restore
#line (54,21)-(60,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    // Same read-only switch as the monitor cells, applied to the log access permit
                    // p110.
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p110.value)\"></span>{{item.p110.value.displayName}}</div>\r\n");
#nullable restore
#line (56,25)-(60,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            // Unlike the monitor access cell, this selector is disabled when
            // item.Permission.ObjectId == 0. Every later log selector repeats that test, so a row
            // with object id 0 cannot change any log permit.
            Write(
#nullable restore
#line (58,33)-(58,195) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p110.value", SelectDirector = "selectDirectorMainPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.Permission.ObjectId == 0" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 59 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-view-context.html\'\">\r\n");
#nullable restore
#line (62,21)-(66,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p1101.value)\"></span>{{item.p1101.value.displayName}}</div>\r\n");
#nullable restore
#line (64,25)-(66,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            // The context column is disabled when ObjectId is 0 or when the row's p110 access
            // value compares equal to false; an unset access value leaves it enabled.
            Write(
#nullable restore
#line (65,33)-(65,240) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p1101.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.Permission.ObjectId == 0 || item.p110.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 66 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-view-body.html\'\">\r\n");
#nullable restore
#line (68,21)-(72,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p1100.value)\"></span>{{item.p1100.value.displayName}}</div>\r\n");
#nullable restore
#line (70,25)-(72,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            // The body column uses the same two conditions as the context column.
            Write(
#nullable restore
#line (71,33)-(71,235) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p1100.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.Permission.ObjectId == 0 || item.p110.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 72 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-view-transformed.html\'\">\r\n");
#nullable restore
#line (74,21)-(78,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p1104.value)\"></span>{{item.p1104.value.displayName}}</div>\r\n");
#nullable restore
#line (76,25)-(78,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            // The transformed column uses the same two conditions.
            Write(
#nullable restore
#line (77,33)-(77,240) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p1104.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.Permission.ObjectId == 0 || item.p110.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 78 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-resend.html\'\">\r\n");
#nullable restore
#line (80,21)-(84,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p1102.value)\"></span>{{item.p1102.value.displayName}}</div>\r\n");
#nullable restore
#line (82,25)-(84,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            // The resend column p1102 follows the same gate, and its value also gates the repair
            // column next to it.
            Write(
#nullable restore
#line (83,33)-(83,235) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p1102.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.Permission.ObjectId == 0 || item.p110.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 84 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </td>\r\n                <td class=\"table-col-permit\" header-class=\"\'table-col-permit\'\" header=\"\'permissions-table/col-log-repair.html\'\">\r\n");
#nullable restore
#line (86,21)-(90,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    if (Model.ReadOnly)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getPermitIcon(item.p1103.value)\"></span>{{item.p1103.value.displayName}}</div>\r\n");
#nullable restore
#line (88,25)-(90,24) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <div>");
            // Repair has the longest chain: it is disabled when ObjectId is 0, when access p110 is
            // false, or when resend p1102 is false. For example, with ObjectId 5, p110 true and
            // p1102 false, the repair selector is locked; once p1102 is set to true it opens.
            Write(
#nullable restore
#line (89,33)-(89,310) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "item.p1103.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "item.Permission.ObjectId == 0 || item.p110.value.value == false || item.p1102.value.value == false" })
);
            WriteLiteral("</div>\r\n");
#nullable restore
#line 90 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // Closes the last log cell.
            WriteLiteral("                </td>\r\n");
#nullable restore
#line 91 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Closes the row template and the table, then opens the wrapper for the item count.
            WriteLiteral("        </tr>\r\n    </table>\r\n</div>\r\n<div class=\"pl-2\">\r\n    ");
#nullable restore
#line (112,5)-(116,158) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsPart.cshtml"
// Passes the caption Monitor View or Log View and binds the count to the same table object. For a
// monitor table, NgModel becomes tableParamsMonitor.TotalNumberOfItems and NgTable becomes
// tableParamsMonitor. The ViewType test here must stay in step with the one at the top.
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart(Model.ViewType == MessageViewType.Monitor ? "Monitor View" : "Log View") { NgModel = tableParams + ".TotalNumberOfItems", NgTable = tableParams })
);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are set when the page is activated, before ExecuteAsync
        /// runs; the private setters keep other code from replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Url supplies the MonitorView and LogView action paths used in the name links.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html, typed to the page model, renders the Permit selector partials and the pagination
        /// count partial.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.PermissionsPart> Html { get; private set; }
    }
}
#pragma warning restore 1591
