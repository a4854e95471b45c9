/*
 * Renders the not-found page for an ErrorViewModel. It may pick the error layout, then writes a
 * shared stylesheet partial and a header with the status code and title. Next comes a card with an
 * optional user-error partial, a season-dependent icon and the message, followed by the details
 * partial and two navigation links. All output goes out through Write and WriteLiteral in page
 * order, so moving a step moves its markup. Each OrDefault call hands the model a fallback value,
 * so the page still reads sensibly when the model carries little data.
 */
namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using System;
    
    // View lookup matches this identifier, so this class is what renders
    // Views/Shared/Error/404.cshtml; moving or renaming the view changes the value.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/404.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Error_404 : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::Gallerel.WebClientCore.Models.Error.ErrorViewModel>
    #nullable disable
    {
        #line hidden
        /// <summary>
        /// RazorInject properties are filled from the request's services before ExecuteAsync runs;
        /// the body below calls only Url and Html.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<global::Gallerel.WebClientCore.Models.Error.ErrorViewModel> Html { get; private set; }
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            
            #line 2 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
             // The layout is set only when ViewBag.UseLayout holds true; a missing entry, false or
             // any other value leaves Layout untouched.
             if (ViewBag.UseLayout != null && ViewBag.UseLayout == true)
            { 

            
            #line default
            #line hidden
            
            #line 2 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
              
                Layout = "~/Views/Shared/_Error.cshtml";
            }

            
            #line default
            #line hidden
            global::Microsoft.AspNetCore.Html.IHtmlContent __tagHelperStringValueBuffer;
            // Each partial is rendered into the shared buffer and written at once, so the buffer
            // holds one partial's content at a time; this first partial is called without a model.
            __tagHelperStringValueBuffer = await Html.PartialAsync("Error/Parts/StylesheetFrameScripts");
            Write(__tagHelperStringValueBuffer);
            WriteLiteral("\r\n<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-face-thinking\"></i> Page Not Found\r\n        <div class=\"small\">");

            
            #line 21 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
                      // 404 is passed to the model as the fallback status code for the header.
                      Write(Model.GetStatusCodeOrDefault(404));

            
            #line default
            #line hidden
            WriteLiteral(" - ");

            
            #line 21 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
                                                             Write(Model.GetTitleOrDefault("We couldn't find what you're looking for"));

            
            #line default
            #line hidden
            WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div class=\"btn-group\">\r\n            <a class=\"btn btn-primary\" href=\"");

            
            #line 24 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
                                               // Url.Content maps the app-root path to a browser
                                               // path that includes the request's base path, so
                                               // under a site mounted at /portal the link becomes
                                               // /portal/.
                                               Write(Url.Content("~/"));

            
            #line default
            #line hidden
            WriteLiteral("\"><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n        </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div class=\"card-body\">\r\n");

            
            #line 28 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
 // The user-communication partial is rendered only when ErrorFromUser is true; otherwise the card
 // starts directly with the icon row.
 if (Model.ErrorFromUser)
{
    __tagHelperStringValueBuffer = await Html.PartialAsync("Error/Parts/CommunicationErrorYou", Model);

            
            #line default
            #line hidden
            
            #line 30 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
               Write(__tagHelperStringValueBuffer);

            
            #line default
            #line hidden
            
            #line 30 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
                                             
}

            
            #line default
            #line hidden
            WriteLiteral("        <div class=\"d-flex flex-wrap\">\r\n            <div class=\"mr-2\">\r\n");

            
            #line 33 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
                 // Server local time chooses the icon: months 1–3 and 11–12 show the tree with
                 // snow, months 4–10 the island with rain; March (3) is below 4 and gets snow,
                 // October (10) is not above 10 and gets rain.
                 if (DateTime.Now.Month < 4 || DateTime.Now.Month > 10)
                {

            
            #line default
            #line hidden
            WriteLiteral("                    <span class=\"fa-layers fa-fw fa-3x\">\r\n                        <i class=\"far fa-tree text-success-alt\" data-fa-transform=\"shrink-6 right-4 down-3\"></i>\r\n                        <i class=\"far fa-cloud-snow text-black-30\" data-fa-transform=\"shrink-6 left-5 up-3\"></i>\r\n                    </span>\r\n");

            
            #line 38 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
                }
                else
                {

            
            #line default
            #line hidden
            WriteLiteral("                    <span class=\"fa-layers fa-fw fa-3x\">\r\n                        <i class=\"far fa-island-tropical text-success-alt\" data-fa-transform=\"shrink-6 right-4 down-3\"></i>\r\n                        <i class=\"far fa-cloud-rain text-info\" data-fa-transform=\"shrink-6 left-5 up-3\"></i>\r\n                    </span>\r\n");

            
            #line 43 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
                }

            
            #line default
            #line hidden
            WriteLiteral("            </div>\r\n            <div>\r\n                <span>");

            
            #line 45 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
                 // The fallback sentence is handed to the model, whose result is what the card
                 // shows.
                 Write(Model.GetMessageOrDefault("The page you are looking for could not be found."));

            
            #line default
            #line hidden
            WriteLiteral("</span>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");

            
            #line 50 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
 // The details partial gets the same model and renders after the card closes.
 __tagHelperStringValueBuffer = await Html.PartialAsync("Error/Parts/ErrorDetails", Model);

            
            #line default
            #line hidden
            
            #line 50 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
Write(__tagHelperStringValueBuffer);

            
            #line default
            #line hidden
            // Go Back uses browser history rather than a server URL, so it has nothing to return
            // to when there is no previous entry; the second link repeats the header's root link.
            WriteLiteral("\r\n\r\n<div class=\"d-flex flex-row flex-wrap\" style=\"gap:4px\">\r\n    <a class=\"btn btn-primary clickable\" onclick=\"history.back();\"><i class=\"far fa-arrow-left\"></i> Go Back</a>\r\n    <a class=\"btn btn-primary\" href=\"");

            
            #line 53 "Source\WebClientCore\Views\Shared\Error\404.cshtml"
                                            Write(Url.Content("~/"));

            
            #line default
            #line hidden
            WriteLiteral("\"><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n</div>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
