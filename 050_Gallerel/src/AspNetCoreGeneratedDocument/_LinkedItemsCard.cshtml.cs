/*
 * Renders the linked-items area of the entity dialog: one card per entry of vm.cards, each with a
 * header that may collapse, a body chosen by card.state, and a list of rows. The card objects,
 * their states and the collapse rules belong to the client controller (vm). The server makes one
 * choice, whether the Mapify feature is active, which decides whether component-type icons are
 * emitted at all. Each row sets rowType from row.mapType with ng-init, then renders the map links,
 * the name, the description and the row-details partial, which reads rowType and row from that
 * same scope.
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
    // Looked up by its view path; the identifier must match the partial name callers pass to
    // PartialAsync.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityView/_LinkedItemsCard.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_EntityView__LinkedItemsCard : Microsoft.AspNetCore.Mvc.Razor.RazorPage<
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
        /// Writes the card template once, and AngularJS repeats it per card and per row in the
        /// browser. The server-side feature check below therefore runs once per render, not once
        /// per row.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // A card is dropped when its state is 'forbidden', or when hideWhenEmpty is set and it
            // is 'ready' with no items. Example: with hideWhenEmpty true and state 'loading', the
            // card shows a spinner; once it turns 'ready' with 0 items it disappears, while an
            // 'error' card stays visible. role, tabindex and aria-expanded are set only on
            // collapsible cards, because an ng-attr value of undefined leaves the attribute out.
            // The #count shows only above zero.
            WriteLiteral("<div class=\"card list-edit wrap-badges\" ng-repeat=\"card in vm.cards\" ng-if=\"card.state !== \'forbidden\' && !(card.hideWhenEmpty && card.state === \'ready\' && card.items.length === 0)\">\r\n    <div class=\"card-header\" ng-attr-role=\"{{vm.canCollapseCard(card) ? \'button\' : undefined}}\" ng-attr-tabindex=\"{{vm.canCollapseCard(card) ? 0 : undefined}}\" ng-attr-aria-expanded=\"{{vm.canCollapseCard(card) ? !vm.isCardCollapsed(card) : undefined}}\" ng-class=\"{clickable: vm.canCollapseCard(card), collapsed: vm.isCardCollapsed(card)}\" ng-click=\"vm.toggleCard(card)\" ng-keydown=\"vm.cardHeaderKeydown($event, card)\">\r\n        <div class=\"card-title mb-0 d-flex\">\r\n            <h6 class=\"mr-auto\"><span ng-bind-html=\"card.iconHtml\"></span> {{card.title}}</h6>\r\n            <div class=\"d-flex align-items-center\" ng-show=\"card.items.length > 0\">#{{card.items.length}}</div>\r\n            <div class=\"accordion-icon collapseClosed align-self-center ml-2\" ng-if=\"vm.canCollapseCard(card)\">\r\n                <i class=\"fa fa-chevron-right fa-fw\"");
            // Both chevron blocks are present only for collapsible cards. The body keeps the
            // collapse class and gets show only while the card is open. The four bodies cover
            // loading, error, empty and filled. A 'ready' card with no items and no emptyText
            // shows an empty body, and any state outside the four shows no body at all.
            WriteLiteral(@"></i>
            </div>
            <div class=""accordion-icon collapseOpened align-self-center ml-2"" ng-if=""vm.canCollapseCard(card)"">
                <i class=""fa fa-chevron-down fa-fw""></i>
            </div>
        </div>
    </div>
    <div class=""collapse"" ng-class=""{show: !vm.isCardCollapsed(card)}"">
        <div class=""card-body p-3"" ng-if=""card.state === 'loading'"">
            <i class=""far fa-fw fa-spinner fa-spin""></i> Loading...
        </div>
        <div class=""card-body p-3 text-danger"" ng-if=""card.state === 'error'"">
            <i class=""far fa-fw fa-triangle-exclamation""></i> Could not be loaded
        </div>
        <div class=""card-body p-3 text-black-50"" ng-if=""card.state === 'ready' && card.items.length === 0 && card.emptyText"">
            {{card.emptyText}}
        </div>
        <div class=""card-body p-3"" ng-if=""card.state === 'ready' && card.items.length > 0"">
            <div class=""item-selected"" ng-repeat=""row in card.items"" ng-init=""rowType = row.mapType"">
");
            WriteLiteral("                ");
#nullable restore
#line 35 "/src/WebClient_core/Views/Shared/Modals/EntityView/_LinkedItemsCard.cshtml"
           // The part's properties are AngularJS expressions passed as strings and evaluated per
           // row in the browser, so they must use the row scope names rowType and row. NgIf
           // "rowType" hides the links for rows without a map type. openMermaidModal has no vm
           // prefix, so it is looked up through the scope chain.
           Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new MapifyMermaidItemLinksPart { NgIf = "rowType", MapifyNgIf = "vm.canOpenInMapify()", MapifyNgClick = "vm.openInMapify(rowType, row.id, row.name)", MermaidNgClick = "openMermaidModal(rowType, row.id)" }));

#line default
#line hidden
#nullable disable
            // The deleted badge is added beside the name, not in place of it; row.iconHtml is
            // inserted as HTML only when it is set.
            WriteLiteral("\r\n                <div class=\"item-wordwrap item-edit-delete item-fulledit-delete-lg\">\r\n                    <span class=\"badge badge-warning\" ng-if=\"row.isDeleted\" title=\"This item is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n                    <span ng-if=\"row.iconHtml\" ng-bind-html=\"row.iconHtml\"></span>\r\n");
#nullable restore
#line 40 "/src/WebClient_core/Views/Shared/Modals/EntityView/_LinkedItemsCard.cshtml"
                     // Checked on the server: when Mapify is not active, the component-type-icon
                     // element is never sent, so the browser never creates it for any row.
                     if (Html.IsPartActive(GallerelFeatures.Mapify))
                    {

#line default
#line hidden
#nullable disable
            // Even with Mapify active, the icon appears only for rows whose raw object carries
            // ComponentTypeIconReference or IconReference, drawn with size 16.
            WriteLiteral("                        <span class=\"d-inline-block mr-1 align-middle\" ng-if=\"row.raw.ComponentTypeIconReference || row.raw.IconReference\">\r\n                            <component-type-icon type=\"row.raw\" size=\"16\"></component-type-icon>\r\n                        </span>\r\n");
#nullable restore
#line 44 "/src/WebClient_core/Views/Shared/Modals/EntityView/_LinkedItemsCard.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // The type-specific icons read different fields. A Service uses raw.Direction, an
            // EndPoint uses raw.DirectionId, and a Resource gets a status icon from
            // statusCodeHelper with iconColor set. Other map types get none of these.
            WriteLiteral("                    <span ng-if=\"rowType === MapTypeEnum.Service\" ng-bind-html=\"directionHelper.getSpanIcon(row.raw.Direction)\"></span>\r\n                    <span ng-if=\"rowType === MapTypeEnum.EndPoint\" ng-bind-html=\"directionHelper.getSpanIcon(row.raw.DirectionId)\"></span>\r\n                    <span ng-if=\"rowType === MapTypeEnum.Resource\" ng-bind-html=\"statusCodeHelper.getIcon(row.raw, null, { iconColor: true })\"></span>\r\n                    <a");
            // Empty href, so the anchor acts as a link while vm.navigate on ng-click does the
            // move.
            BeginWriteAttribute("href", " href=\"", 4242, "\"", 4249, 0);
            EndWriteAttribute();
            // The shown name is artifactRenaming when that is truthy, otherwise name, and a
            // renamed row also shows the real name as a badge. Example: artifactRenaming 'Orders
            // In' with name 'ORD_IN_01' gives the link text 'Orders In' followed by an 'ORD_IN_01'
            // badge; with artifactRenaming empty, only 'ORD_IN_01' appears.
            WriteLiteral(" ng-if=\"vm.canNavigate(rowType)\" ng-click=\"vm.navigate(rowType, row.id, row.name)\">{{row.artifactRenaming || row.name}}</a>\r\n                    <span ng-if=\"!vm.canNavigate(rowType)\">{{row.artifactRenaming || row.name}}</span>\r\n                    <span class=\"badge badge-secondary\" ng-if=\"row.artifactRenaming\" title=\"Artifact renamed; this is its name\">{{row.name}}</span>\r\n                    ");
#nullable restore
#line 48 "/src/WebClient_core/Views/Shared/Modals/EntityView/_LinkedItemsCard.cshtml"
               // CardDescription receives the client expression "row.description" as a string. The
               // server has no row, so the value is bound only in the browser.
               Write(Html.CardDescription("row.description"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    ");
#nullable restore
#line 49 "/src/WebClient_core/Views/Shared/Modals/EntityView/_LinkedItemsCard.cshtml"
               // The row-details partial sits inside the row's ng-repeat, so its bindings to row
               // and rowType resolve against the current row. Placed outside the repeat, they
               // would find no row.
               Write(await Html.PartialAsync("Modals/EntityView/_LinkedItemRowDetails"));

#line default
#line hidden
#nullable disable
            // A divider follows every row except the last, using ng-repeat's $last.
            WriteLiteral(@"
                </div>
                <hr ng-if=""!$last"" class=""clearfix my-1"" />
            </div>
        </div>
    </div>
</div>
");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Property-injected before ExecuteAsync runs; the private setters keep the page body from
        /// replacing these services.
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
