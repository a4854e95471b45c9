/*
 * Writes the detail lines shown under one linked-item row as fixed HTML that AngularJS binds in
 * the browser. Nothing in it depends on server data, so every request gets the same markup. It
 * reads row and rowType from the scope of the row that includes it; the linked items card sets
 * rowType from row.mapType. It also reads vm, MapTypeEnum and directionHelper from outer scopes.
 * After an optional subtitle, at most one block applies, chosen by rowType: a Service shows its
 * System, a Resource shows agent, category and application, and a TransportContract lists message
 * types and end points. Each name is a link only where vm.canNavigate allows that map type.
 */
#pragma warning restore 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Net.Mail;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using System.Web;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Diagnostics;
    using Microsoft.AspNetCore.Diagnostics.HealthChecks;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Http.Features;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.RazorPages;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.OutputCaching;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.AspNetCore.StaticFiles;
    using Microsoft.CSharp.RuntimeBinder;
    using Microsoft.Extensions.AI;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Configuration.Json;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Diagnostics.HealthChecks;
    using Microsoft.Extensions.FileProviders;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Http;
    using Microsoft.Extensions.Options;
    using Microsoft.Extensions.Primitives;
    using ModelContextProtocol.Server;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using AngleSharp;
    using Ganss.Xss;
    using LazyCache;
    using LazyCache.Providers;
    using Markdig;
    using ICSharpCode.SharpZipLib.Core;
    using ICSharpCode.SharpZipLib.Zip;
    using Gallerel;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Controllers;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Filters;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Middlewares;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.ViewComponents;
    using Newtonsoft.Json.Linq;
    using Microsoft.AspNetCore.Mvc.Razor;
#line default
#line hidden
#nullable restore
#line 1 "/src/WebClient_core/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/src/WebClient_core/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/src/WebClient_core/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/src/WebClient_core/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Cards;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/src/WebClient_core/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/src/WebClient_core/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Models.Generic;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "/src/WebClient_core/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    // The identifier is the view path that PartialAsync resolves. The linked items card asks for
    // Modals/EntityView/_LinkedItemRowDetails, which lands here, so moving or renaming the view
    // breaks that call.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityView/_LinkedItemRowDetails.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_EntityView__LinkedItemRowDetails : Microsoft.AspNetCore.Mvc.Razor.RazorPage<
#nullable restore
#line default
#line hidden
#nullable disable
    dynamic
#nullable restore
#line default
#line hidden
#nullable disable
    >
    {
        #pragma warning disable 1998
        /// <summary>
        /// Emits the markup top to bottom in one pass with no awaits, so it finishes synchronously.
        /// The order of the writes is the order of the HTML, and the blocks are chosen by ng-if in
        /// the browser, not here.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The Service block needs both rowType Service and a truthy row.raw.System, so a
            // service without a system shows nothing. A deleted system keeps its name and gets a
            // warning badge in front of it.
            WriteLiteral("<div class=\"small text-black-50\" ng-if=\"row.subtitle\">{{row.subtitle}}</div>\r\n\r\n<div class=\"ml-3\" ng-if=\"rowType === MapTypeEnum.Service && row.raw.System\" title=\"System of the Service\">\r\n    <i class=\"far fa-fw fa-cube\"></i>\r\n    <span class=\"badge badge-warning\" ng-if=\"row.raw.System.IsDeleted\" title=\"This System is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n    <a");
            // Writes href="" with no value, so the browser treats the anchor as a link.
            // AngularJS's anchor handling keeps a click on an empty href from loading a page,
            // which leaves vm.navigate on ng-click to do the move.
            BeginWriteAttribute("href", " href=\"", 725, "\"", 732, 0);
            EndWriteAttribute();
            // canNavigate is tested twice, once negated, so exactly one of the link or the plain
            // name appears. In the Resource block each span is guarded by its own object: a
            // resource with only a Category shows just that span, and the .Name reads never touch
            // a missing object. orderBy:'Name' sorts only what is displayed; row.raw.MessageTypes
            // keeps its own order.
            WriteLiteral(" ng-if=\"vm.canNavigate(MapTypeEnum.System)\" ng-click=\"vm.navigate(MapTypeEnum.System, row.raw.System.SystemId, row.raw.System.Name)\">{{row.raw.System.Name}}</a>\r\n    <span ng-if=\"!vm.canNavigate(MapTypeEnum.System)\">{{row.raw.System.Name}}</span>\r\n</div>\r\n\r\n<div class=\"d-flex flex-row flex-wrap small\" ng-if=\"rowType === MapTypeEnum.Resource\">\r\n    <span class=\"mr-3 text-nowrap\" ng-if=\"row.raw.MonitorAgent\" title=\"Monitoring Agent\"><i class=\"far fa-monitor-waveform text-50\"></i> {{row.raw.MonitorAgent.Name}}</span>\r\n    <span class=\"mr-3 text-nowrap\" ng-if=\"row.raw.Category\" title=\"Category\"><i class=\"far fa-folder text-50\"></i> {{row.raw.Category.Name}}</span>\r\n    <span class=\"mr-3 text-nowrap\" ng-if=\"row.raw.Application\" title=\"Application\"><i class=\"far fa-box-open text-50\"></i> {{row.raw.Application.Name}}</span>\r\n</div>\r\n\r\n<div class=\"small\" ng-if=\"rowType === MapTypeEnum.TransportContract\">\r\n    <div ng-repeat=\"messageType in row.raw.MessageTypes | orderBy:'Name'\" title=\"Message Type\">\r\n        <i class");
            // A deleted message type stays in the list with a badge rather than being left out.
            WriteLiteral("=\"far fa-fw fa-file\"></i>\r\n        <span class=\"badge badge-warning\" ng-if=\"messageType.IsDeleted\" title=\"The Message Type is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n        <a");
            // Same empty href as the System link, written once for each message type.
            BeginWriteAttribute("href", " href=\"", 1962, "\"", 1969, 0);
            EndWriteAttribute();
            // End points follow the message types, and each list is sorted by Name on its own. The
            // direction icon comes back from directionHelper.getSpanIcon(DirectionId) as markup
            // and is placed with ng-bind-html, so it is inserted as HTML, not as text.
            WriteLiteral(" ng-if=\"vm.canNavigate(MapTypeEnum.MessageType)\" ng-click=\"vm.navigate(MapTypeEnum.MessageType, messageType.MessageTypeId, messageType.Name)\">{{messageType.Name}}</a>\r\n        <span ng-if=\"!vm.canNavigate(MapTypeEnum.MessageType)\">{{messageType.Name}}</span>\r\n    </div>\r\n    <div ng-repeat=\"endPoint in row.raw.EndPoints | orderBy:'Name'\" title=\"End Point\">\r\n        <span ng-bind-html=\"directionHelper.getSpanIcon(endPoint.DirectionId)\"></span>\r\n        <span class=\"badge badge-warning\" ng-if=\"endPoint.IsDeleted\" title=\"The End Point is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n        <a");
            // Empty href for the end point link, for the same reason as above.
            BeginWriteAttribute("href", " href=\"", 2590, "\"", 2597, 0);
            EndWriteAttribute();
            // The end point link passes MapTypeEnum.EndPoint, EndPointId and Name, so vm.navigate
            // gets type, id and name in the same order as the other links.
            WriteLiteral(" ng-if=\"vm.canNavigate(MapTypeEnum.EndPoint)\" ng-click=\"vm.navigate(MapTypeEnum.EndPoint, endPoint.EndPointId, endPoint.Name)\">{{endPoint.Name}}</a>\r\n        <span ng-if=\"!vm.canNavigate(MapTypeEnum.EndPoint)\">{{endPoint.Name}}</span>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Filled by the view activator through property injection before ExecuteAsync runs; the
        /// private setters keep the page body from replacing these services.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
