/*
 * Renders the unavailable/offline error screen from an ErrorViewModel. It writes a heading with
 * status code and title, then an extra user-side note when the model asks for one. A seasonal pair
 * of icons sits beside the message, followed by the shared error-details partial and two ways
 * back. Status, title and message each come from the model's OrDefault helpers with this screen's
 * own fallbacks, so a model carrying none of them still yields a complete page. Whether the shared
 * _Error layout frames the page depends only on a ViewBag flag, not on the model. Output is
 * written strictly top to bottom, so the order of the literal and Write calls is the order of the
 * HTML.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Razor.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Controllers;
    using Gallerel.WebClientCore.Models.Error;
    
    #line default
    #line hidden
    /// <summary>
    /// The page is typed to ErrorViewModel, so Model, Html and the partials it renders all work on
    /// that one model instance.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/503.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Error_503 : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Error.ErrorViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Runs once per render after the injected properties have been set. Layout is read by the
        /// view engine only after this method returns, so the assignment below takes effect
        /// wherever it sits in the body, as long as it runs on that path.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            
            #line 2 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
  
    // The null check comes first so that a missing UseLayout entry skips the layout without
    // comparing anything. When the entry is set, it has to hold a bool, because the dynamic
    // comparison with true is resolved at run time against whatever type was stored.
    if (ViewBag.UseLayout != null && ViewBag.UseLayout == true)
    {
        // Frames the screen with the shared error layout. When the flag is absent or false, Layout
        // keeps whatever value it had on entry.
        Layout = "~/Views/Shared/_Error.cshtml";
    }

            
            #line default
            #line hidden
            this.WriteLiteral("<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        " +
"<i class=\"far fa-fw fa-wifi-slash\"></i> Unavailable / Offline\r\n        <div cl" +
"ass=\"small\">");
            
            #line 11 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
                // Write HTML-encodes the value. If the model supplies no status code, 503 is
                // passed as the value to show, so the line reads "503 - Service Unavailable".
                Write(Model.GetStatusCodeOrDefault(503));

            
            #line default
            #line hidden
            this.WriteLiteral(" - ");
            
            #line 11 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
                                                             // Same pattern for the title: the model's title
                                                             // wins, otherwise "Service Unavailable" is shown
                                                             // after the dash.
                                                             Write(Model.GetTitleOrDefault("Service Unavailable"));

            
            #line default
            #line hidden
            this.WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div clas" +
"s=\"btn-group\">\r\n            <a class=\"btn btn-primary\"");
            // The href is written in pieces so that the resolved URL lands between the opening and
            // closing quotes of the attribute.
            BeginWriteAttribute("href", " href=\"", 565, "\"", 590, 1);
            // Url.Content("~/") turns the app root into a path that includes the request's path
            // base. For an app hosted under /portal, this gives "/portal/".
            WriteAttributeValue("", 572, 
            #nullable restore
#line 15 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
Url.Content("~/"), 572, 18, false);

            
            #line default
            #line hidden
            
            #nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n   " +
"     </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div cl" +
"ass=\"card-body\">\r\n");
            
            #line 21 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
             // The CommunicationErrorYou partial is added only when the model sets ErrorFromUser.
             // It receives the same model; otherwise nothing is written at this point.
             if (Model.ErrorFromUser)
            {
                Write(await Html.PartialAsync("Error/Parts/CommunicationErrorYou", Model));
            }

            
            #line default
            #line hidden
            this.WriteLiteral("        <div class=\"d-flex flex-wrap\">\r\n            <div class=\"mr-2\">\r\n");
            
            #line 23 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
                 // DateTime.Now.Month runs 1 to 12 in the server's local time. Months 1–3 and
                 // 11–12 take this branch and show the tree-and-snow icons. For example, month 3
                 // lands here, while month 4 falls through to the other pair.
                 if (DateTime.Now.Month < 4 || DateTime.Now.Month > 10)
                {

            
            #line default
            #line hidden
            this.WriteLiteral("                    <span class=\"fa-layers fa-fw fa-3x\">\r\n                " +
"        <i class=\"far fa-tree text-success-alt\" data-fa-transform=\"shrink-6 r" +
"ight-4 down-3\"></i>\r\n                        <i class=\"far fa-cloud-snow " +
"text-black-30\" data-fa-transform=\"shrink-6 left-5 up-3\"></i>\r\n             " +
"       </span>\r\n");
            
            #line 29 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
                }
                else
                {

            
            #line default
            #line hidden
            // Months 4 through 10 get the island-and-rain icons instead. Only the icons differ
            // between the two branches; the surrounding markup is the same.
            this.WriteLiteral("                    <span class=\"fa-layers fa-fw fa-3x\">\r\n                " +
"        <i class=\"far fa-island-tropical text-success-alt\" data-fa-transform=" +
"\"shrink-6 right-4 down-3\"></i>\r\n                        <i class=\"far fa-c" +
"loud-rain text-info\" data-fa-transform=\"shrink-6 left-5 up-3\"></i>\r\n        " +
"            </span>\r\n");
            
            #line 35 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
                }

            
            #line default
            #line hidden
            this.WriteLiteral("            </div>\r\n            <div>\r\n                <span>");
            
            #line 38 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
                 // The model's message is shown if it has one, otherwise this fixed fallback text.
                 Write(Model.GetMessageOrDefault("The service is temporarily unavailable. Please try again later."));

            
            #line default
            #line hidden
            this.WriteLiteral("</span>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
            
            #line 43 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
            // The shared details partial gets the full model, so any detail fields it reads must
            // already be filled in by whoever built the model.
            Write(await Html.PartialAsync("Error/Parts/ErrorDetails", Model));

            
            #line default
            #line hidden
            // Go Back uses the browser's history alone, so it needs no server round trip and works
            // even while the service is down.
            this.WriteLiteral("\r\n\r\n<div class=\"d-flex flex-row flex-wrap\" style=\"gap:4px\">\r\n    <a class=\"btn" +
" btn-primary clickable\" onclick=\"history.back();\"><i class=\"far fa-arrow-left" +
"\"></i> Go Back</a>\r\n    <a class=\"btn btn-primary\"");
            // This second dashboard link is built the same way as the one in the heading, so both
            // follow the request's path base.
            BeginWriteAttribute("href", " href=\"", 2252, "\"", 2277, 1);
            WriteAttributeValue("", 2259, 
            #nullable restore
#line 46 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\503.cshtml"
Url.Content("~/"), 2259, 18, false);

            
            #line default
            #line hidden
            
            #nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n</div" +
">");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Url is injected before ExecuteAsync runs and is used for both dashboard links.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is used to render the partials, passing this page's ErrorViewModel through to them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Error.ErrorViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
