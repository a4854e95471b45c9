/*
 * Shows one property value in the entity dialog, picking its markup in the browser by field.kind
 * through ng-switch. Everything it shows comes from a field object in the surrounding scope: kind,
 * text, value, title, flags such as infinite or danger, and an optional ref. The code that builds
 * fields therefore decides the look. A kind with no case falls to the default branch, which shows
 * field.iconHtml and field.text. The server decides only whether the Mapify feature is active,
 * which controls whether component-type icons are sent. Entity references navigate through
 * vm.canNavigate and vm.navigate.
 */
#pragma warning restore 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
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
    // Looked up by its view path; callers must pass the matching partial name.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityView/_PropertyValue.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_EntityView__PropertyValue : Microsoft.AspNetCore.Mvc.Razor.RazorPage<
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
        /// Writes every case once in fixed order, and ng-switch keeps only the case matching
        /// field.kind in the browser. The Mapify check below runs once per render, not once per
        /// field.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The componentType case shows an optional icon followed by field.text on one wrapping
            // line.
            WriteLiteral("<span ng-switch=\"field.kind\">\r\n    <span ng-switch-when=\"componentType\" class=\"d-inline-flex align-items-center flex-wrap\">\r\n");
#nullable restore
#line 35 "/src/WebClient_core/Views/Shared/Modals/EntityView/_PropertyValue.cshtml"
         // When Mapify is not active, the icon span is never sent, whatever field.hasIcon says.
         if (Html.IsPartActive(GallerelFeatures.Mapify))
        {

#line default
#line hidden
#nullable disable
            // The icon is drawn from field.source, not field.text, with size 16, and only where
            // field.hasIcon is truthy.
            WriteLiteral("            <span class=\"d-inline-block mr-1 align-middle\" ng-if=\"field.hasIcon\">\r\n                <component-type-icon type=\"field.source\" size=\"16\"></component-type-icon>\r\n            </span>\r\n");
#nullable restore
#line 39 "/src/WebClient_core/Views/Shared/Modals/EntityView/_PropertyValue.cshtml"
        }

#line default
#line hidden
#nullable disable
            // days shows the text, or an infinity icon titled 'Kept forever' when field.infinite
            // is truthy. bytes shows the same text, wrapped in a red warning badge when
            // field.danger is truthy, so the size comparison happens wherever danger is set, not
            // here. date shows field.title on hover beside field.text. url uses ng-href, so no
            // link target exists until the value is bound, and the link opens in a new tab.
            WriteLiteral(@"        <span>{{field.text}}</span>
    </span>
    <span ng-switch-when=""days"">
        <span ng-if=""!field.infinite"">{{field.text}}</span>
        <span ng-if=""field.infinite"" title=""Kept forever""><i class=""far fa-infinity""></i></span>
    </span>
    <span ng-switch-when=""bytes"">
        <span ng-if=""!field.danger"">{{field.text}}</span>
        <span ng-if=""field.danger"" class=""badge badge-danger"" title=""Larger than the System Parameter 'MessageProcessingMaxBodySize' allows"">
            <i class=""fas fa-fw fa-triangle-exclamation""></i> {{field.text}}
        </span>
    </span>
    <span ng-switch-when=""date"" class=""informational-alt-title"" ng-attr-title=""{{field.title}}"">{{field.text}}</span>
    <a ng-switch-when=""url"" ng-href=""{{field.text}}"" target=""_blank"">{{field.text}} <sup><i class=""far fa-arrow-up-right-from-square""></i></sup></a>
");
            // pre hands the text to the read-more directive. code puts it in a scrollable pre
            // block as escaped text. html inserts field.text as markup through ng-bind-html, which
            // in AngularJS needs the value to pass $sanitize or be marked trusted, otherwise the
            // binding fails.
            WriteLiteral("    <span ng-switch-when=\"pre\"><span valrito-read-more valrito-text=\"{{field.text}}\"></span></span>\r\n    <pre ng-switch-when=\"code\" class=\"mb-0 small pre-scrollable\">{{field.text}}</pre>\r\n    <span ng-switch-when=\"html\" ng-bind-html=\"field.text\"></span>\r\n    <span ng-switch-when=\"tags\">\r\n        ");
#nullable restore
#line 59 "/src/WebClient_core/Views/Shared/Modals/EntityView/_PropertyValue.cshtml"
   // Tags bind to field.value, not field.text, so for this kind the field must carry the tag
   // collection itself.
   Write(await Html.PartialAsync("Parts/_TagBadges", new TagBadgesPart { NgModel = "field.value" }));

#line default
#line hidden
#nullable disable
            // entityRef shows the reference when field.ref is set, with a deleted badge and its
            // icon. Without a ref, it falls back to field.text in muted style, with no link.
            WriteLiteral("\r\n    </span>\r\n    <span ng-switch-when=\"entityRef\">\r\n        <span ng-if=\"field.ref\">\r\n            <span class=\"badge badge-warning\" ng-if=\"field.ref.isDeleted\" title=\"This item is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n            <span ng-bind-html=\"field.ref.iconHtml\"></span>\r\n            <a");
            // Empty href, so AngularJS keeps the click on the page and vm.navigate does the move.
            BeginWriteAttribute("href", " href=\"", 2425, "\"", 2432, 0);
            EndWriteAttribute();
            // Navigation takes the map type, id and name all from field.ref, and canNavigate with
            // its negation makes the link and the plain name exclusive. The default case shows the
            // icon only when iconHtml is set, but always shows the text.
            WriteLiteral(" ng-if=\"vm.canNavigate(field.ref.mapType)\" ng-click=\"vm.navigate(field.ref.mapType, field.ref.id, field.ref.name)\">{{field.ref.name}}</a>\r\n            <span ng-if=\"!vm.canNavigate(field.ref.mapType)\">{{field.ref.name}}</span>\r\n        </span>\r\n        <span ng-if=\"!field.ref\" class=\"text-black-50\">{{field.text}}</span>\r\n    </span>\r\n    <span ng-switch-default>\r\n        <span ng-if=\"field.iconHtml\" ng-bind-html=\"field.iconHtml\"></span> {{field.text}}\r\n    </span>\r\n</span>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Property-injected before ExecuteAsync runs; the private setters keep the page body from
        /// replacing them.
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
