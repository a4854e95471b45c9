/*
 * Renders the failed-download screen from an ErrorViewModel: a heading with status code and title,
 * a download-specific partial, the model's message, the shared error-details partial and a single
 * dashboard link. It assigns no Layout and reads no layout flag, so its framing depends only on
 * what renders it. Status code and title fall back to 500 and a download-error title when the
 * model supplies none. There is no Go Back button; the only way back offered is the app root.
 * Everything is written in one pass with no branching.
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/filedownloaderror.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Error_filedownloaderror : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Error.ErrorViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Runs once per render and awaits the two partials in order. The service partial's output
        /// therefore always appears above the message, and the details partial below it.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            // The heading text and warning icon are fixed. Only the small line beneath them comes
            // from the model.
            this.WriteLiteral("\r\n<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        " +
"<i class=\"far fa-fw fa-triangle-exclamation\"></i> Failed to download / Unavail" +
"able\r\n        <div class=\"small\">");
            
            #line 11 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\filedownloaderror.cshtml"
                // With no status code on the model, 500 is shown, so the line reads "500 -
                // Internal Download Error" together with the title fallback.
                Write(Model.GetStatusCodeOrDefault(500));

            
            #line default
            #line hidden
            this.WriteLiteral(" - ");
            
            #line 11 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\filedownloaderror.cshtml"
                                                             // The model's title wins; otherwise the
                                                             // download-specific fallback is shown after the
                                                             // dash.
                                                             Write(Model.GetTitleOrDefault("Internal Download Error"));

            
            #line default
            #line hidden
            this.WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div clas" +
"s=\"btn-group\">\r\n            <a class=\"btn btn-primary\"");
            // The href is assembled in pieces so that the resolved root URL is written between the
            // attribute's quotes.
            BeginWriteAttribute("href", " href=\"", 456, "\"", 481, 1);
            // Url.Content("~/") includes the request's path base, so the link points at the app
            // root under any sub-path.
            WriteAttributeValue("", 463, 
            #nullable restore
#line 15 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\filedownloaderror.cshtml"
Url.Content("~/"), 463, 18, false);

            
            #line default
            #line hidden
            
            #nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n   " +
"     </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div cl" +
"ass=\"card-body\">\r\n        ");
            
            #line 21 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\filedownloaderror.cshtml"
   // The download service partial is rendered on every request, with no flag check, and receives
   // the same model.
   Write(await Html.PartialAsync("Error/Parts/CommunicationDownloadErrorService", Model));

            
            #line default
            #line hidden
            this.WriteLiteral("\r\n        <div class=\"mt-5\">");
            
            #line 22 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\filedownloaderror.cshtml"
   // The model's message is shown if present, otherwise the generic fallback. It sits in its own
   // block with top margin, below the service partial.
   Write(Model.GetMessageOrDefault("Something went wrong\u003Cbr /\u003ESorry, we ran into a problem"));

            
            #line default
            #line hidden
            this.WriteLiteral("</div>\r\n    </div>\r\n</div>\r\n");
            
            #line 24 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\filedownloaderror.cshtml"
            // The shared details partial gets the full model, the same as on the other error
            // screens.
            Write(await Html.PartialAsync("Error/Parts/ErrorDetails", Model));

            
            #line default
            #line hidden
            this.WriteLiteral("\r\n<a class=\"btn btn-primary\"");
            // This is the only navigation on the page. It resolves the app root the same way as
            // the heading link.
            BeginWriteAttribute("href", " href=\"", 970, "\"", 995, 1);
            WriteAttributeValue("", 977, 
            #nullable restore
#line 25 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\filedownloaderror.cshtml"
Url.Content("~/"), 977, 18, false);

            
            #line default
            #line hidden
            
            #nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>");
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
        /// Html renders the two partials and passes this page's ErrorViewModel to each.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Error.ErrorViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
