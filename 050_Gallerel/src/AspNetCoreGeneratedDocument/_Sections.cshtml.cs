/*
 * Renders the lower sections of the entity dialog: a Custom Metadata card, an optional custom
 * fields card, and one card per entry of vm.specialSections. The metadata card is always in the
 * markup but starts hidden until vm.hasCustomMetaData is true. The server leaves out the custom
 * fields block when ViewBag.DisableCustomFields is exactly true. Special sections are chosen by
 * name in the browser through ng-switch, and only 'articleContent' and 'customMetaDataDefinition'
 * produce output. All shown data comes from vm.item and vm.special, which the client controller
 * fills.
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityView/_Sections.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_EntityView__Sections : Microsoft.AspNetCore.Mvc.Razor.RazorPage<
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
        /// Writes three blocks in fixed order: metadata card, custom fields, special sections. Only
        /// the custom fields block is decided here; the rest is shown or hidden in the browser.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The card carries ng-hide in the sent HTML, so it stays hidden before AngularJS
            // compiles, and ng-show then ties it to vm.hasCustomMetaData. Its collapse is driven
            // by Bootstrap's data-toggle, not by vm state, and the body starts open with collapse
            // show.
            WriteLiteral("<div class=\"card mt-2 ng-hide\" ng-show=\"vm.hasCustomMetaData\">\r\n    <div class=\"card-header clickable\" data-target=\"card\" data-toggle=\"collapse\">\r\n        <div class=\"card-title mb-0\">\r\n            <div class=\"float-right accordion-icon collapseClosed ml-2\">\r\n                <i class=\"fa fa-chevron-right fa-fw fa-w-10\"></i>\r\n            </div>\r\n            <div class=\"float-right accordion-icon collapseOpened ml-2\">\r\n                <i class=\"fa fa-chevron-down fa-fw fa-w-10\"></i>\r\n            </div>\r\n            <i class=\"far fa-fw fa-tags\"></i> Custom Metadata\r\n        </div>\r\n    </div>\r\n    <div class=\"collapse show\">\r\n        ");
#nullable restore
#line 30 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Sections.cshtml"
   // The metadata partial is always rendered on the server, so its markup is present even while
   // the card stays hidden. The constructor arguments are positional; check
   // CustomMetaDataViewItemModel before changing them.
   Write(await Html.PartialAsync("Log/CustomMetaDatas", new CustomMetaDataViewItemModel("entityView", false, false)));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n</div>\r\n\r\n");
#nullable restore
#line 34 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Sections.cshtml"
 // Only a boolean true disables custom fields, because ViewBag is dynamic and the is true test
 // fails for null, false or any other type. Example: ViewBag.DisableCustomFields = "true" (a
 // string) still renders the card, while the bool true leaves it out of the response.
 if (!(ViewBag.DisableCustomFields is true))
{

#line default
#line hidden
#nullable disable
            // Unlike the metadata card, ng-if removes this block from the page when
            // vm.hasCustomFields is falsy instead of hiding it.
            WriteLiteral("    <div class=\"mt-2\" ng-if=\"vm.hasCustomFields\">\r\n        ");
#nullable restore
#line 36 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Sections.cshtml"
   // The card binds to vm.item.CustomFields as a client expression, so it follows whatever item
   // the dialog has loaded.
   Write(await Html.PartialAsync("Cards/CustomFieldsCard", new RepositoryExtentionsEditCard { NgModel = "vm.item.CustomFields" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 38 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Sections.cshtml"
}

#line default
#line hidden
#nullable disable
            // One block per entry of vm.specialSections, switched on the entry's string; a value
            // matching neither case leaves an empty spaced div. The strings are repeated without
            // track by, so a duplicate entry makes ng-repeat raise its duplicates error.
            WriteLiteral("\r\n<div class=\"mt-2\" ng-repeat=\"section in vm.specialSections\" ng-switch=\"section\">\r\n");
            // The time-to-read and slug badges each need their own value. The loading line shows
            // while vm.special is falsy, so the article waits for that object, not for vm.item.
            WriteLiteral("    <div class=\"card\" ng-switch-when=\"articleContent\">\r\n        <div class=\"card-header\">\r\n            <span class=\"badge badge-secondary\" ng-if=\"vm.special.timeToRead\"><i class=\"fal fa-clock\"></i> {{vm.special.timeToRead}}</span>\r\n            <span class=\"ml-2\" ng-if=\"vm.item.Slug\">\r\n                <span class=\"small text-black-50\">Slug: </span>\r\n                <span class=\"badge badge-secondary\">\r\n                    <i class=\"far fa-fw fa-link text-black-50\"></i>\r\n                    <code class=\"mb-0 ml-1\">{{vm.item.Slug}}</code>\r\n                </span>\r\n            </span>\r\n        </div>\r\n        <div class=\"card-body\">\r\n            <div ng-if=\"!vm.special\"><i class=\"far fa-fw fa-spinner fa-spin\"></i> Loading...</div>\r\n");
            // articleHtml is inserted as HTML with ng-bind-html, so it must pass AngularJS
            // sanitizing or be marked trusted. While vm.special is unset, this element stays empty
            // beside the loading line.
            WriteLiteral("            <div ng-bind-html=\"vm.special.articleHtml\" data-entity-view-article-body></div>\r\n        </div>\r\n    </div>\r\n\r\n");
            // The Repository Types row always shows its label, even when there are no types, and a
            // lock marks the required ones. Values appears only when there is at least one, and it
            // uses track by $index, so repeated values such as two 'A' entries both render.
            WriteLiteral("    <div class=\"card\" ng-switch-when=\"customMetaDataDefinition\">\r\n        <div class=\"card-header\">\r\n            <i class=\"far fa-fw fa-tags\"></i> Definition\r\n        </div>\r\n        <div class=\"card-body\">\r\n            <div class=\"repository-item-other\">\r\n                <span class=\"text-black-50\">Repository Types:</span>\r\n                <span class=\"badge badge-secondary mr-1\" ng-repeat=\"type in vm.special.repositoryTypes\">\r\n                    <span ng-bind-html=\"type.iconHtml\"></span> {{type.name}}\r\n                    <span ng-if=\"type.required\" title=\"Required\"><i class=\"far fa-fw fa-lock\"></i></span>\r\n                </span>\r\n            </div>\r\n            <div class=\"repository-item-other\" ng-if=\"vm.special.values.length > 0\">\r\n                <span class=\"text-black-50\">Values:</span>\r\n                <span class=\"badge badge-secondary mr-1\" ng-repeat=\"value in vm.special.values track by $index\">{{value}}</span>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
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
