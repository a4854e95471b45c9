/*
 * Adds the message type and end point statistics panels to the entity dialog, each only for users
 * permitted to see that object type. Permission is checked on the server with Html.IsPermitted
 * against the injected scoped settings, so a user without it receives no markup for that panel at
 * all. In the browser, each sent panel shows only when vm.pagePart names it and vm.state is
 * 'ready'. Both panels hand the same vm.item expression to their statistics partials, each with
 * its own date-range and chart ids, so the element ids stay distinct when both are on one page.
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityView/_Statistics.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_EntityView__Statistics : Microsoft.AspNetCore.Mvc.Razor.RazorPage<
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
        /// Makes two independent checks, so a user may get both panels, one, or none; when both are
        /// denied, the method writes no output.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Statistics.cshtml"
 // Checked on the server on each render against _scopedSettings.Settings. A user without
 // MessageTypes permission gets no markup for this panel, so no value of vm.pagePart can bring it
 // up in the browser.
 if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.MessageTypes, _scopedSettings.Settings))
{

#line default
#line hidden
#nullable disable
            // ng-hide in the sent HTML keeps the panel hidden until AngularJS applies ng-show, and
            // both conditions must hold. With pagePart 'messageTypeStatistics' and state
            // 'loading', it stays hidden; it becomes visible once state is 'ready'.
            WriteLiteral("    <div class=\"mt-3 ng-hide\" ng-show=\"vm.pagePart === \'messageTypeStatistics\' && vm.state === \'ready\'\" data-testid=\"entity-view-message-type-statistics\">\r\n        ");
#nullable restore
#line 3 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Statistics.cshtml"
   // The partial binds to vm.item in the browser. Its DateRangePickerId and ChartId differ from
   // the end point panel's, which matters because both panels can be in the page at once and
   // element ids must stay unique.
   Write(await Html.PartialAsync("Repository/MessageTypes/MessageTypeStatisticsPartial", new MessageTypeStatisticsPart { NgModel = "vm.item", ShowInformation = false, DateRangePickerId = "entityViewMessageTypeDateRange", ChartId = "entityViewMessageTypeChart", OpenLinksInViewModal = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 5 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Statistics.cshtml"
}

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Statistics.cshtml"
 // Same check for EndPoints, made on its own, so MessageTypes permission does not grant this
 // panel.
 if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.EndPoints, _scopedSettings.Settings))
{

#line default
#line hidden
#nullable disable
            // Shown for pagePart 'endPointStatistics' once vm.state is 'ready'. Since pagePart
            // holds one value at a time, at most one of the two panels is visible.
            WriteLiteral("    <div class=\"mt-3 ng-hide\" ng-show=\"vm.pagePart === 'endPointStatistics' && vm.state === 'ready'\" data-testid=\"entity-view-end-point-statistics\">\r\n        ");
#nullable restore
#line 17 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Statistics.cshtml"
   // Uses the same vm.item as the message type panel but its own date range and chart ids; keep
   // these different from the message type ids.
   Write(await Html.PartialAsync("Repository/EndPoints/EndPointStatisticsPartial", new EndPointStatisticsPart { NgModel = "vm.item", ShowInformation = false, DateRangePickerId = "entityViewEndPointDateRange", ChartId = "entityViewEndPointChart", OpenLinksInViewModal = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 19 "/src/WebClient_core/Views/Shared/Modals/EntityView/_Statistics.cshtml"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the settings that both permission checks read; it is set by property injection
        /// before ExecuteAsync, so it is available when the checks run.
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
        /// <summary>
        /// Typed to the dynamic model of this page; both permission checks go through IsPermitted
        /// on this helper.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
