/*
 * Renders the administration landing page as a row-wrapping deck of Bootstrap cards, each holding
 * a list of links built with Url.Action to Admin or Repository actions. ExecuteAsync writes the
 * markup strictly top to bottom. Some cards, and some links inside always-present cards, appear
 * only when a part or feature is active, when a ViewBag flag is set, or when the configured
 * authentication type matches. The repository links come from a helper over the injected scoped
 * settings. A local counter, count, tracks the position of the cards that take part in layout;
 * after several of them it emits breaker divs that force a new row every third card on large
 * screens and every second card on small ones. A final filler card evens out an odd last row. The
 * warning suppression covers missing XML doc comments on the public members below.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line 1 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using System;

    #line default
    #line hidden
    using System.Collections.Generic;

    #line 2 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"

    #line default
    #line hidden

    #line 3 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using System.Threading.Tasks;

    #line default
    #line hidden

    #line 4 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Microsoft.AspNetCore.Mvc;

    #line default
    #line hidden

    #line 5 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Microsoft.AspNetCore.Mvc.Rendering;

    #line default
    #line hidden

    #line 6 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    #line default
    #line hidden

    #line 7 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Microsoft.AspNetCore.Razor.TagHelpers;

    #line default
    #line hidden

    #line 9 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Microsoft.Extensions.Configuration;

    #line default
    #line hidden

    #line 10 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Microsoft.Extensions.Options;

    #line default
    #line hidden

    #line 11 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.Libraries.AspNetCore;

    #line default
    #line hidden

    #line 12 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.Libraries.AspNetCore.SettingsModels;

    #line default
    #line hidden

    #line 13 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.Libraries.Authorization;

    #line default
    #line hidden

    #line 14 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.Libraries.Authorization.Policies;

    #line default
    #line hidden

    #line 15 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.Libraries.Core;

    #line default
    #line hidden

    #line 16 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.Libraries.Core.Extensions;

    #line default
    #line hidden

    #line 17 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.Libraries.Model.Config;

    #line default
    #line hidden
    using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;

    #line 18 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.WebClientCore;

    #line default
    #line hidden

    #line 19 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"

    #line default
    #line hidden

    #line 20 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.WebClientCore.Extensions;

    #line default
    #line hidden

    #line 21 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.WebClientCore.Helpers;

    #line default
    #line hidden

    #line 22 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
    using Gallerel.WebClientCore.Models;

    #line default
    #line hidden

    /// <summary>
    /// The Identifier metadata ties this class to the view path /Views/Admin/Index.cshtml, which is
    /// how the view engine finds it. CreateNewOnMetadataUpdate makes hot reload swap in a new type
    /// instead of patching this one in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Builds the whole response body by calling WriteLiteral, the attribute writers and Write
        /// in document order, so moving a block moves it in the HTML. The body contains no await,
        /// so all of it runs synchronously before the returned task completes; the restored 1998
        /// warning after the method is the "async without await" warning.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line 3 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
  
    // The title goes through ViewBag so that the shared layout, which renders after this body, can
    // read it.
    ViewBag.Title = "Admin";
    // The layout named here wraps this page's output, so the page itself writes only the title
    // area and the card deck.
    Layout = "~/Views/Shared/_Layout.cshtml";


#line default
#line hidden
#nullable disable
            // Opens the title block, the fluid container and the card-deck div. Both the container
            // and the deck stay open until the final literal at the end of the method closes them.
            WriteLiteral("\r\n<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-gears\"></i> Administration\r\n        <div class=\"small\">Configure Gallerel</div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"container-fluid p-0\">\r\n    <div class=\"card-deck\">\r\n");
#nullable restore
#line 15 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
          // count is the 1-based position of the card being laid out. Each breaker check runs
          // after a card's markup and before count++, so it tests that card's own position. Trace
          // with both optional parts active: Log ends at 2; Monitor tests 2 (small break) and ends
          // at 3; CMDB tests 3 (large break) and ends at 4; Customize tests 4 (small break);
          // Settings tests 5; Tools ends on 6. The Repository, Mapify and Access Management cards
          // never read or change count.
          int count = 1;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
         // The Log Management card renders only when the helper reports that part active. When it
         // is skipped, count stays at 1 for the next card that is counted.
         if (Html.IsPartActive(IntegrationManagerLight.LogManagement))
        {

#line default
#line hidden
#nullable disable
            // The header carries two icon variants. Under AngularJS, ng-hide="true" hides the
            // plain search icon and ng-show="true" reveals the layered icon. Before Angular runs,
            // the ng-hide class keeps the layered icon hidden, so exactly one icon shows either
            // way.
            WriteLiteral("            <div class=\"card bg-light mb-4\">\r\n                <div class=\"card-header d-flex align-items-center\">\r\n                    <div class=\"mr-auto break-word\">\r\n                        <h5 class=\"card-title\">Log Management</h5>\r\n                        <span class=\"small\">Manage the log features</span>\r\n                    </div>\r\n                    <div>\r\n                        <span ng-hide=\"true\"><i class=\"far fa-fw fa-2x fa-search text-black-20\"></i></span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\">\r\n                            <span class=\"fa-layers fa-fw fa-2x text-black-20\">\r\n                                <i class=\"fas fa-circle\" data-fa-mask=\"far fa-search\" data-fa-transform=\"shrink-4 right-5 up-3\"></i>\r\n                                <i class=\"far fa-gear\" data-fa-transform=\"shrink-6 right-5 up-3\"></i>\r\n                            </span>\r\n                        </span>\r\n                    </div>\r\n                </div>\r\n                <div class=\"card-body\">\r\n                    <ul class=\"list-group list-group-flush\">\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            // Starts an href attribute that expects exactly one value, as the last argument says.
            // EndWriteAttribute then closes it after the single Url.Action value.
            BeginWriteAttribute("href", " href=\"", 1910, "\"", 1949, 1);
#nullable restore
#line 34 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// The value comes from routing, and the final false makes it HTML-encoded. Because this is the
// attribute's only value, a null from Url.Action (no matching route) drops the whole href
// attribute instead of writing an empty one.
WriteAttributeValue("", 1917, Url.Action("LogViews", "Admin"), 1917, 32, false);

#line default
#line hidden
#nullable disable
            // The attribute must be closed before the next literal, or the closing quote would be
            // written after the link text.
            EndWriteAttribute();
            // Closes the Log Views anchor and opens the next list item. Each link in this card
            // follows the same Begin/Value/End attribute pattern.
            WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-search\"></i> Log Views\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 2196, "\"", 2239, 1);
#nullable restore
#line 39 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Points to the SearchFields action on the Admin controller; like the other links, it is resolved
// per request through the injected Url helper.
WriteAttributeValue("", 2203, Url.Action("SearchFields", "Admin"), 2203, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-search-location\"></i> Search Fields\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            // Third and last link of the Log Management card; the literal after it closes the list
            // and the card.
            BeginWriteAttribute("href", " href=\"", 2499, "\"", 2539, 1);
#nullable restore
#line 44 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
WriteAttributeValue("", 2506, Url.Action("LogAgents", "Admin"), 2506, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Ends the Log Management card markup, including its outer card div.
            WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-archive\"></i> Log Agents\r\n                            </a>\r\n                        </li>\r\n                    </ul>\r\n                </div>\r\n            </div>\r\n");
#nullable restore
#line 51 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            // Log Management can only be the first counted card, so it needs no breaker check and
            // only advances count to 2.
            count++;
        }

#line default
#line hidden
#nullable disable
            // Separates the Log Management and Monitoring blocks with a newline, whether or not
            // either card rendered.
            WriteLiteral("\r\n");
#nullable restore
#line 53 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
         // The Monitoring card is likewise conditional. Its position is 2 when Log Management
         // rendered and 1 otherwise, and the checks below use that position.
         if (Html.IsPartActive(IntegrationManagerLight.MonitoringManagement))
        {

#line default
#line hidden
#nullable disable
            // The header uses the same AngularJS two-icon swap as the log card, here with a
            // display icon. The literal is split only because of its length; the pieces are
            // concatenated unchanged.
            WriteLiteral("            <div class=\"card bg-light mb-4\">\r\n                <div class=\"card-header d-flex align-items-center\">\r\n                    <div class=\"mr-auto break-word\">\r\n                        <h5 class=\"card-title\">Monitor Management</h5>\r\n                        <span class=\"small\">Manage the monitor features</span>\r\n                    </div>\r\n                    <div>\r\n                        <span ng-hide=\"true\"><i class=\"far fa-fw fa-2x fa-display text-black-20\"></i></span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\">\r\n                            <span class=\"fa-layers fa-fw fa-2x text-black-20\">\r\n                                <i class=\"fas fa-circle\" data-fa-mask=\"far fa-display\" data-fa-transform=\"shrink-4 right-5 down-3\"></i>\r\n                                <i class=\"far fa-gear\" data-fa-transform=\"shrink-6 right-5 down-3\"></i>\r\n                            </span>\r\n                        </span>\r\n                    </div>\r\n                </div>\r\n                <div class=\"car" +
                "d-body\">\r\n                    <ul class=\"list-group list-group-flush\">\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            // Opens the href for Monitor Views, the first of five Admin links in this card.
            BeginWriteAttribute("href", " href=\"", 4132, "\"", 4175, 1);
#nullable restore
#line 70 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Monitor Views link; the encoding and null handling are the same as for the log links.
WriteAttributeValue("", 4139, Url.Action("MonitorViews", "Admin"), 4139, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-display\"></i> Monitor Views\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 4427, "\"", 4471, 1);
#nullable restore
#line 75 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// The Monitoring Agents link goes to the MonitorAgents action.
WriteAttributeValue("", 4434, Url.Action("MonitorAgents", "Admin"), 4434, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-monitor-heart-rate\"></i> Monitoring Agents\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 4738, "\"", 4778, 1);
#nullable restore
#line 80 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Resources link, also on the Admin controller.
WriteAttributeValue("", 4745, Url.Action("Resources", "Admin"), 4745, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-lightbulb-on\"></i> Resources\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 5031, "\"", 5072, 1);
#nullable restore
#line 85 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Categories link.
WriteAttributeValue("", 5038, Url.Action("Categories", "Admin"), 5038, 34, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-folder\"></i> Categories\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 5320, "\"", 5363, 1);
#nullable restore
#line 90 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Applications is the last Monitoring link; the next literal closes the list and the card.
WriteAttributeValue("", 5327, Url.Action("Applications", "Admin"), 5327, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-box-open\"></i> Applications\r\n                            </a>\r\n                        </li>\r\n                    </ul>\r\n                </div>\r\n            </div>\r\n");
#nullable restore
#line 97 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            // Large-screen breaker check. The full-width div it writes is hidden below the lg
            // breakpoint (d-none d-lg-block), so at lg and up it forces the deck to start a new
            // row after a card whose position is a multiple of three.
            if (count % 3 == 0)
            {

#line default
#line hidden
#nullable disable
                // A w-100 block inside the flex deck takes a whole line, which is what forces the
                // next card onto a new row.
                WriteLiteral("                <div class=\"w-100 d-none d-lg-block\"></div>\r\n");
#nullable restore
#line 99 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 100 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            // Small-screen breaker check: after an even-positioned card, a full-width div visible
            // only from sm up to below lg forces a new row, giving two cards per row there.
            // Example: Monitoring at position 2 gets this breaker.
            if (count % 2 == 0)
            {

#line default
#line hidden
#nullable disable
                // d-none d-sm-block d-lg-none makes this breaker invisible on extra-small screens,
                // where cards stack anyway, and on large screens, where the three-per-row breaker
                // applies.
                WriteLiteral("                <div class=\"w-100 d-none d-sm-block d-lg-none\"></div>\r\n");
#nullable restore
#line 102 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            }

            // Advances count only when the Monitoring card was rendered, so skipped cards do not
            // shift the row breaks of later cards.
            count++;
#line default
#line hidden
#nullable disable
#nullable restore
#line 103 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
        }

#line default
#line hidden
#nullable disable
            // The Repository Management card is always rendered. It takes no part in the breaker
            // checks and does not advance count.
            WriteLiteral("        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Repository Management</h5>\r\n                    <span class=\"small\">Manage the repository for Gallerel</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"fal fa-fw fa-2x fa-sitemap text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n");
#nullable restore
#line 117 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                     // Each item from the helper is converted to RepositoryTypes by the foreach.
                     // Links appear in the order the helper yields them, so any reordering belongs
                     // in that helper, not here.
                     foreach (RepositoryTypes repository in Html.OrderedPermittedAndActiveParts(_scopedSettings.Settings))
                    {
                        // Custom fields are left out of this list; their link appears in the CMDB
                        // Attributes card, where ViewBag.DisableCustomFields controls it.
                        if (repository != RepositoryTypes.CustomField)
                        {
                            // Enum.GetName returns null for a value that is not a named member of
                            // RepositoryTypes, for example a number outside the declared members.
                            // Such an item is skipped by the check that follows instead of
                            // producing a broken link.
                            var name = Enum.GetName(typeof(RepositoryTypes), repository);
                            if (name != null)
                            {

#line default
#line hidden
#nullable disable
            // One list item per named repository type, written inside the loop.
            WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 6956, "\"", 7012, 1);
#nullable restore
#line 124 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// The action name is the enum member name with "s" added, so a member named Foo links to the Foos
// action of the Repository controller. Renaming an enum member therefore also renames the action
// it points to.
WriteAttributeValue("", 6963, Url.Action(name + "s", "Repository"), 6963, 49, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i");
            // The class attribute is assembled from three values: the literal "far", then " fa-fw"
            // and the icon class from GetIcon, each written after its space prefix. For example,
            // if GetIcon returned "fa-x", the attribute would read "far fa-fw fa-x".
            BeginWriteAttribute("class", " class=\"", 7016, "\"", 7063, 3);
            // The true argument marks this part as a literal that is written as is, without
            // encoding.
            WriteAttributeValue("", 7024, "far", 7024, 3, true);
            WriteAttributeValue(" ", 7027, "fa-fw", 7028, 6, true);
#nullable restore
#line 124 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// The icon class depends on the repository type and, unlike the two literal parts, is HTML-encoded
// because its last argument is false.
WriteAttributeValue(" ", 7033, Html.GetIcon(repository), 7034, 29, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i> ");
#nullable restore
#line 124 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                                                                                                         // Write HTML-encodes the display name, so any markup
                                                                                                         // characters in it appear as text.
                                                                                                         Write(Html.GetDisplayName(repository));

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n                        </li>\r\n");
#nullable restore
#line 126 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                            }
                        }
                    }

#line default
#line hidden
#nullable disable
            // Closes the repository list and card. Nothing in this block touches count.
            WriteLiteral("                </ul>\r\n            </div>\r\n        </div>\r\n\r\n");
#nullable restore
#line 133 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
         // The Mapify card is shown only when that feature is active. Like the Repository card, it
         // does not affect count or the row breakers.
         if (Html.IsPartActive(GallerelFeatures.Mapify))
        {

#line default
#line hidden
#nullable disable
            // Mapify's three Admin links cover diagram sets, diagrams and component types.
            WriteLiteral("            <div class=\"card bg-light mb-4\">\r\n                <div class=\"card-header d-flex align-items-center\">\r\n                    <div class=\"mr-auto break-word\">\r\n                        <h5 class=\"card-title\">Mapify</h5>\r\n                        <span class=\"small\">Manage architecture diagrams and C4 component types</span>\r\n                    </div>\r\n                    <div>\r\n                        <i class=\"fal fa-fw fa-2x fa-map text-black-20\"></i>\r\n                    </div>\r\n                </div>\r\n                <div class=\"card-body\">\r\n                    <ul class=\"list-group list-group-flush\">\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 8016, "\"", 8060, 1);
#nullable restore
#line 143 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// C4 Diagram Sets link.
WriteAttributeValue("", 8023, Url.Action("C4DiagramSets", "Admin"), 8023, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-layer-group\"></i> C4 Diagram Sets</a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 8254, "\"", 8295, 1);
#nullable restore
#line 146 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// C4 Diagrams link.
WriteAttributeValue("", 8261, Url.Action("C4Diagrams", "Admin"), 8261, 34, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-chart-diagram\"></i> C4 Diagrams</a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 8487, "\"", 8532, 1);
#nullable restore
#line 149 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Component Types is the last Mapify link.
WriteAttributeValue("", 8494, Url.Action("ComponentTypes", "Admin"), 8494, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-cubes\"></i> Component Types</a>\r\n                        </li>\r\n                    </ul>\r\n                </div>\r\n            </div>\r\n");
#nullable restore
#line 154 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
        }

#line default
#line hidden
#nullable disable
            // The CMDB Attributes card is always rendered. It is counted: its breaker check
            // follows the card's markup.
            WriteLiteral("\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">CMDB Attributes</h5>\r\n                    <span class=\"small\"> Manage the CMDB attributes for repository items</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"fal fa-fw fa-2x fa-users-cog text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            BeginWriteAttribute("href", " href=\"", 9381, "\"", 9425, 1);
#nullable restore
#line 165 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Articles goes to the Repository controller, not Admin, unlike most links on this page.
WriteAttributeValue("", 9388, Url.Action("Articles", "Repository"), 9388, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fal fa-fw fa-newspaper\"></i> Articles</a>\r\n                    </li>\r\n");
#nullable restore
#line 167 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                     // ViewBag is dynamic, so the ! operator is bound at run time and expects the
                     // controller to have set a bool. When the flag is true, the Custom Fields
                     // link is left out.
                     if (!ViewBag.DisableCustomFields)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 9664, "\"", 9712, 1);
#nullable restore
#line 169 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// This Custom Fields link is the only path to the CustomField type skipped in the repository loop
// above.
WriteAttributeValue("", 9671, Url.Action("CustomFields", "Repository"), 9671, 41, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-paint-roller\"></i> Custom Fields</a>\r\n                        </li>\r\n");
#nullable restore
#line 171 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            BeginWriteAttribute("href", " href=\"", 9920, "\"", 9971, 1);
#nullable restore
#line 173 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Custom Metadata link; it is always present, unlike Custom Fields.
WriteAttributeValue("", 9927, Url.Action("CustomMetaDatas", "Repository"), 9927, 44, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-tags\"></i> Custom Metadata</a>\r\n                    </li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            BeginWriteAttribute("href", " href=\"", 10146, "\"", 10188, 1);
#nullable restore
#line 176 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Images link on the Repository controller.
WriteAttributeValue("", 10153, Url.Action("Images", "Repository"), 10153, 35, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fal fa-fw fa-images\"></i> Images</a>\r\n                    </li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            BeginWriteAttribute("href", " href=\"", 10356, "\"", 10397, 1);
#nullable restore
#line 179 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Files link; the literal after it closes the CMDB card.
WriteAttributeValue("", 10363, Url.Action("Files", "Repository"), 10363, 34, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fal fa-fw fa-folder-open\"></i> Files</a>\r\n                    </li>\r\n                </ul>\r\n            </div>\r\n        </div>\r\n\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 187 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
             // Breaker check for the CMDB card. With both optional cards present, count is 3 here,
             // so the large-screen breaker is written; with neither present, count is 1 and no
             // breaker is written.
             if (count % 3 == 0)
            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <div class=\"w-100 d-none d-lg-block\"></div>\r\n");
#nullable restore
#line 189 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 190 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            // Even-position check for small screens after the CMDB card. For example, with only
            // Log Management active, count is 2 here and the sm breaker is written.
            if (count % 2 == 0)
            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <div class=\"w-100 d-none d-sm-block d-lg-none\"></div>\r\n");
#nullable restore
#line 192 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            }

            // Moves count past the CMDB card. The Access Management card that follows is not
            // counted, so Customize takes the next position.
            count++;

#line default
#line hidden
#nullable disable
            // The Access Management card starts with the Roles link, which is always present; the
            // other links depend on authentication settings.
            WriteLiteral("\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Access Management</h5>\r\n                    <span class=\"small\">Manage who has access to Gallerel</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"fal fa-fw fa-2x fa-users-cog text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 11495, "\"", 11531, 1);
#nullable restore
#line 205 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
WriteAttributeValue("", 11502, Url.Action("Roles", "Admin"), 11502, 29, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-users-class\"></i> Roles</a></li>\r\n");
#nullable restore
#line 206 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                    // The snapshot options value is read for the current request. The match is an
                    // exact, case-sensitive string comparison, so any other value, including null
                    // or a different casing, takes the else branch and shows Policies and Claims
                    // instead of Users.
                    if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "WindowsAuth")
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 11782, "\"", 11818, 1);
#nullable restore
#line 208 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Users link, only under Windows authentication.
WriteAttributeValue("", 11789, Url.Action("Users", "Admin"), 11789, 29, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-user\"></i> Users</a></li>\r\n");
#nullable restore
#line 209 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                        // The explicit comparison with true means only a true flag adds the
                        // Windows AD Groups link. The check sits inside the Windows branch, so the
                        // flag has no effect under other authentication types.
                        if (ViewBag.UseActiveDirectoryGroups == true)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 12042, "\"", 12094, 1);
#nullable restore
#line 211 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Active Directory groups link.
WriteAttributeValue("", 12049, Url.Action("ActiveDirectoryGroups", "Admin"), 12049, 45, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fab fa-fw fa-windows\"></i> Windows AD Groups</a></li>\r\n");
#nullable restore
#line 212 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                        }
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            // This branch handles every authentication type other than the exact Windows value and
            // writes two links instead of Users.
            WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 12329, "\"", 12368, 1);
#nullable restore
#line 217 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Policies link.
WriteAttributeValue("", 12336, Url.Action("Policies", "Admin"), 12336, 32, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-file-lock\"></i> Policies</a></li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 12497, "\"", 12534, 1);
#nullable restore
#line 218 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Claims link; the branch ends with the second list item.
WriteAttributeValue("", 12504, Url.Action("Claims", "Admin"), 12504, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-paperclip\"></i> Claims</a></li>\r\n");
#nullable restore
#line 219 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // Closes the Access Management card and opens Customize. No breaker runs between them
            // because Access Management is not counted.
            WriteLiteral("                </ul>\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Customize</h5>\r\n                    <span class=\"small\">Change visual details and configurations for end-users</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"far fa-fw fa-2x fa-paint-brush text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n");
#nullable restore
#line 235 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                     // This uses the same Log Management part check as the first card, so Display
                     // Field Configurations shows exactly when Log Management does.
                     if (Html.IsPartActive(IntegrationManagerLight.LogManagement))
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 13498, "\"", 13555, 1);
#nullable restore
#line 237 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Display Field Configurations link.
WriteAttributeValue("", 13505, Url.Action("DisplayFieldConfigurations", "Admin"), 13505, 50, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fa fa-fw fa-columns\"></i> Display Field Configurations</a></li>\r\n");
#nullable restore
#line 238 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 13720, "\"", 13762, 1);
#nullable restore
#line 239 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Stylesheets and the links after it in the Customize card are always shown.
WriteAttributeValue("", 13727, Url.Action("Stylesheets", "Admin"), 13727, 35, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-file-lines\"></i> Stylesheets</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 13891, "\"", 13935, 1);
#nullable restore
#line 240 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Time Intervals link.
WriteAttributeValue("", 13898, Url.Action("TimeIntervals", "Admin"), 13898, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-clock\"></i> Time Intervals</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 14062, "\"", 14119, 1);
#nullable restore
#line 241 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Time Interval Configurations link.
WriteAttributeValue("", 14069, Url.Action("TimeIntervalConfigurations", "Admin"), 14069, 50, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fal fa-fw fa-chess-clock\"></i> Time Interval Configurations</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 14266, "\"", 14301, 1);
#nullable restore
#line 242 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Tags is the last Customize link.
WriteAttributeValue("", 14273, Url.Action("Tags", "Admin"), 14273, 28, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fal fa-fw fa-tag\"></i> Tags</a></li>\r\n                </ul>\r\n            </div>\r\n        </div>\r\n\r\n");
#nullable restore
#line 247 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            // Three-per-row check after Customize. With neither optional card active, count is 2
            // here; with only one active it is 3, which writes the large-screen breaker.
            if (count % 3 == 0)
            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <div class=\"w-100 d-none d-lg-block\"></div>\r\n");
#nullable restore
#line 249 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 250 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            // Two-per-row check after Customize; with both optional cards active, count is 4 here
            // and the sm breaker is written.
            if (count % 2 == 0)
            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <div class=\"w-100 d-none d-sm-block d-lg-none\"></div>\r\n");
#nullable restore
#line 252 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            }

            // Advances past Customize to the Settings card's position.
            count++;

#line default
#line hidden
#nullable disable
            // The Settings card header reuses the AngularJS two-icon swap, here with a wrench
            // icon. This long literal is again split only for length.
            WriteLiteral("\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Settings</h5>\r\n                    <span class=\"small\">General configurations</span>\r\n                </div>\r\n                <div>\r\n                    <span ng-hide=\"true\"><i class=\"far fa-fw fa-2x fa-wrench text-black-20\"></i></span>\r\n                    <span class=\"ng-hide\" ng-show=\"true\">\r\n                        <span class=\"fa-layers fa-fw fa-2x text-black-20\">\r\n                            <i class=\"fas fa-circle\" data-fa-mask=\"far fa-wrench\" data-fa-transform=\"shrink-4 right-5 down-3\"></i>\r\n                            <i class=\"far fa-gear\" data-fa-transform=\"shrink-6 right-5 down-3\"></i>\r\n                        </span>\r\n                    </span>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n               " +
                "     <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 15777, "\"", 15820, 1);
#nullable restore
#line 269 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Alarm Plugins link; all Settings links go to Admin actions.
WriteAttributeValue("", 15784, Url.Action("AlarmPlugins", "Admin"), 15784, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-plug-circle-bolt\"></i> Alarm Plugins</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 15957, "\"", 15999, 1);
#nullable restore
#line 270 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// The link text says Alarm Queue while the action is AlarmQueues.
WriteAttributeValue("", 15964, Url.Action("AlarmQueues", "Admin"), 15964, 35, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-bell-slash\"></i> Alarm Queue</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 16128, "\"", 16176, 1);
#nullable restore
#line 271 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// External Instances link.
WriteAttributeValue("", 16135, Url.Action("ExternalInstances", "Admin"), 16135, 41, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-external-link\"></i> External Instances</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 16315, "\"", 16358, 1);
#nullable restore
#line 272 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Log Databases link.
WriteAttributeValue("", 16322, Url.Action("LogDatabases", "Admin"), 16322, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-database\"></i> Log Databases</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 16487, "\"", 16534, 1);
#nullable restore
#line 273 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// System Parameters link.
WriteAttributeValue("", 16494, Url.Action("SystemParameters", "Admin"), 16494, 40, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-table\"></i> System Parameters</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 16664, "\"", 16708, 1);
#nullable restore
#line 274 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Manage License link.
WriteAttributeValue("", 16671, Url.Action("ManageLicense", "Admin"), 16671, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-file-certificate\"></i> Manage License</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 16846, "\"", 16891, 1);
#nullable restore
#line 275 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Download/Update Agents is the last Settings link.
WriteAttributeValue("", 16853, Url.Action("DownloadAgents", "Admin"), 16853, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-download\"></i> Download/Update Agents</a></li>\r\n                </ul>\r\n            </div>\r\n        </div>\r\n\r\n");
#nullable restore
#line 279 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            // Breaker check after Settings. With neither optional card active, count is 3 here, so
            // the large-screen breaker is written.
            if (count % 3 == 0)
            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <div class=\"w-100 d-none d-lg-block\"></div>\r\n");
#nullable restore
#line 281 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 282 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            // Two-per-row check after Settings; with only one optional card active, count is 4
            // here.
            if (count % 2 == 0)
            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                <div class=\"w-100 d-none d-sm-block d-lg-none\"></div>\r\n");
#nullable restore
#line 284 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            }

            // Advances to the Tools card's position; this value is what the filler check at the
            // end reads.
            count++;

#line default
#line hidden
#nullable disable
            // Tools is always the last card; no breaker check follows it.
            WriteLiteral("\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Tools</h5>\r\n                    <span class=\"small\">Tools</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"far fa-fw fa-2x fa-toolbox text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 17913, "\"", 17951, 1);
#nullable restore
#line 297 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Links to the Overview action; the link text is Gallerel Overview.
WriteAttributeValue("", 17920, Url.Action("Overview", "Admin"), 17920, 31, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-street-view\"></i> Gallerel Overview</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 18087, "\"", 18121, 1);
#nullable restore
#line 298 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// Passes an empty action name together with the LogAudit controller; the resulting URL depends on
// the routing setup.
WriteAttributeValue("", 18094, Url.Action("", "LogAudit"), 18094, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-user-tag\"></i> Log Audit Search</a></li>\r\n");
            // Starts the User Notifications item, the last Tools link.
            WriteLiteral("                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            BeginWriteAttribute("href", " href=\"", 18427, "\"", 18475, 1);
#nullable restore
#line 301 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
// User Notifications link.
WriteAttributeValue("", 18434, Url.Action("UserNotifications", "Admin"), 18434, 41, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("> <i class=\"fas fa-fw fa-bell-exclamation\"></i> User Notifications</a></li>\r\n                </ul>\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line 305 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            // count here is the Tools card's position. When it is odd, the small-screen layout
            // would leave Tools alone in its row, so an empty card is added beside it. Trace: with
            // only Log Management active, Tools sits at 5, so the filler is written; with both or
            // neither optional card active, it sits at 6 or 4 and no filler is written.
            if (count % 2 != 0)
            {

#line default
#line hidden
#nullable disable
                // The filler has a white border and no content, and it is hidden below sm, where
                // cards stack one per row.
                WriteLiteral("            <div class=\"card mb-4 border-white d-none d-sm-block\"></div>\r\n");
#nullable restore
#line 307 "C:\Repositories\GallerelDev\src\Gallerel.WebClientCore\Views\Admin\Index.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Closes the card-deck and the fluid container opened at the top of the method.
            WriteLiteral("    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Properties marked RazorInject are filled from dependency injection before ExecuteAsync
        /// runs. This one supplies the authentication type compared against the Windows value in
        /// the Access Management card.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IOptionsSnapshot<ServicesSettingsModel> _servicesSettingsModelSnapshot { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// Provides the settings passed to the helper that lists the permitted and active
        /// repository types.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public ScopedSettings _scopedSettings { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// Builds every href on the page from controller and action names through routing.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// Html is the helper on which the part checks, the repository ordering, GetIcon and
        /// GetDisplayName are called, so those results depend on the context this helper gets for
        /// the request.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
        #nullable disable
    }
}
#pragma warning restore 1591
