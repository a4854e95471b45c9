/*
 * Renders the timeout error screen from an ErrorViewModel: a heading with status code and title, a
 * card holding the message, the shared error-details partial, and links back. Before any markup is
 * written, it publishes a title through ViewBag.Title and decides the layout from the model's
 * NoLayout flag. Status code, title and message each fall back to timeout wording (504, a short
 * title, a longer message) when the model supplies none. The rest is written in document order
 * with no other branching.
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/504.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Error_504 : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Error.ErrorViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Runs once per render; the ViewBag and Layout assignments happen before the first literal
        /// is written.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            
            #line 2 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\504.cshtml"
   // Exposes the title through ViewBag so that a layout can read it. Both this line and the
   // heading call GetTitleOrDefault, but with different fallbacks. When the model has no title,
   // ViewBag gets "Timeout" while the heading shows "The operation took too long". When the model
   // has a title, both show that title.
   ViewBag.Title = Model.GetTitleOrDefault("Timeout"); 

            
            #line default
            #line hidden
            
            #line 3 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\504.cshtml"
           
    // Only a NoLayout value equal to false selects the _Error layout. Any other value leaves
    // Layout as it was on entry.
    if (Model.NoLayout == false)
    {
        Layout = "~/Views/Shared/_Error.cshtml";
    }

            
            #line default
            #line hidden
            // The heading text and hourglass icon are fixed. Only the line beneath them comes from
            // the model.
            this.WriteLiteral("<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        " +
"<i class=\"far fa-fw fa-hourglass-end text-warning\"></i> Timeout\r\n        <div" +
" class=\"small\">");
            
            #line 14 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\504.cshtml"
                // Write HTML-encodes the value. With no status code on the model, 504 is shown,
                // giving "504 - The operation took too long" together with the fallback title.
                Write(Model.GetStatusCodeOrDefault(504));

            
            #line default
            #line hidden
            this.WriteLiteral(" - ");
            
            #line 14 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\504.cshtml"
                                                             Write(Model.GetTitleOrDefault("The operation took too long"));

            
            #line default
            #line hidden
            this.WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div clas" +
"s=\"btn-group\">\r\n            <a class=\"btn btn-primary\"");
            // The href is written in pieces so that the resolved root URL sits inside the
            // attribute's quotes.
            BeginWriteAttribute("href", " href=\"", 593, "\"", 618, 1);
            // Url.Content("~/") includes the request's path base, so the link still reaches the
            // app root when the app is hosted under a sub-path.
            WriteAttributeValue("", 600, 
            #nullable restore
#line 18 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\504.cshtml"
Url.Content("~/"), 600, 18, false);

            
            #line default
            #line hidden
            
            #nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n   " +
"     </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div cl" +
"ass=\"card-body\">\r\n        <div>");
            
            #line 24 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\504.cshtml"
                   // The model's message if present, otherwise the fallback advising a narrower
                   // request. Write encodes it, so it appears as plain text inside the card.
                   Write(Model.GetMessageOrDefault("The operation took too long to complete and was stopped. Narrow the request and try again."));

            
            #line default
            #line hidden
            this.WriteLiteral("</div>\r\n    </div>\r\n</div>\r\n");
            
            #line 27 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\504.cshtml"
            // The shared details partial gets the same model, so whatever it shows comes from the
            // same ErrorViewModel used above.
            Write(await Html.PartialAsync("Error/Parts/ErrorDetails", Model));

            
            #line default
            #line hidden
            // Go Back works through the browser's history, with no server request.
            this.WriteLiteral("\r\n\r\n<div class=\"d-flex flex-row flex-wrap\" style=\"gap:4px\">\r\n    <a class=\"btn" +
" btn-primary clickable\" onclick=\"history.back();\"><i class=\"far fa-arrow-left" +
"\"></i> Go Back</a>\r\n    <a class=\"btn btn-primary\"");
            // The footer dashboard link resolves the root in the same way as the heading link.
            BeginWriteAttribute("href", " href=\"", 1217, "\"", 1242, 1);
            WriteAttributeValue("", 1224, 
            #nullable restore
#line 30 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\504.cshtml"
Url.Content("~/"), 1224, 18, false);

            
            #line default
            #line hidden
            
            #nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n</div" +
">\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Url is injected before ExecuteAsync runs and serves both dashboard links.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is typed to ErrorViewModel and renders the details partial with this page's model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Error.ErrorViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
