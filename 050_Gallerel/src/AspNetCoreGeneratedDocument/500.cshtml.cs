/*
 * Renders the internal-server-error page for an ErrorViewModel in the same order as the not-found
 * page. It chooses the layout and writes the stylesheet partial, then a header with status code
 * and title. A card follows with the Web API communication partial and a message, and after it the
 * details partial and navigation links. Here the layout depends on the model's NoLayout flag
 * rather than ViewBag, the title is also stored in ViewBag, and the default message depends on
 * whether the model holds an exception.
 */
namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using System;
    
    // View lookup matches this identifier to resolve Views/Shared/Error/500.cshtml to this class.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/500.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Error_500 : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::Gallerel.WebClientCore.Models.Error.ErrorViewModel>
    #nullable disable
    {
        #line hidden
        /// <summary>
        /// Filled from the request's services before ExecuteAsync runs; only Url and Html are used
        /// below.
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
            
            #line 2 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
 
    // The title is set before any output, and a Razor layout renders after the page body, so the
    // layout has this value available; the header below passes its own, different fallback.
    ViewBag.Title = Model.GetTitleOrDefault("Internal server error");
    // The layout applies unless the model sets NoLayout, so the error frame is opt-out here, while
    // the not-found page opts in through ViewBag.
    if (!Model.NoLayout)
    {
        Layout = "~/Views/Shared/_Error.cshtml";
    }

            
            #line default
            #line hidden
            global::Microsoft.AspNetCore.Html.IHtmlContent __tagHelperStringValueBuffer;
            __tagHelperStringValueBuffer = await Html.PartialAsync("Error/Parts/StylesheetFrameScripts");
            Write(__tagHelperStringValueBuffer);
            WriteLiteral("\r\n<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-bomb text-danger\"></i> Internal Server Error\r\n        <div class=\"small\">");

            
            #line 20 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
                      Write(Model.GetStatusCodeOrDefault(500));

            
            #line default
            #line hidden
            WriteLiteral(" - ");

            
            #line 20 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
                                                             Write(Model.GetTitleOrDefault("An unexpected error was encountered"));

            
            #line default
            #line hidden
            WriteLiteral("</div>\r\n    </div>\r\n    <div class=\"page-btn-toolbar\">\r\n        <div class=\"btn-group\">\r\n            <a class=\"btn btn-primary\" href=\"");

            
            #line 23 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
                                               Write(Url.Content("~/"));

            
            #line default
            #line hidden
            WriteLiteral("\"><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n        </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"card mb-3\">\r\n    <div class=\"card-body\">\r\n        ");

            
            #line 28 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
   // The Web API communication partial is always rendered here with the model, unlike the
   // conditional user partial on the not-found page.
   __tagHelperStringValueBuffer = await Html.PartialAsync("Error/Parts/CommunicationErrorWebApi", Model);

            
            #line default
            #line hidden
            
            #line 28 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
  Write(__tagHelperStringValueBuffer);

            
            #line default
            #line hidden
            WriteLiteral("\r\n        \r\n");

            
            #line 30 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
         // The default gains one sentence when the model has no exception: with Exception null the
         // reader is pointed to the Diagnostics files, and with an exception set only the two base
         // sentences remain.
         string defaultMessage = "Something went wrong<br />Sorry, we ran into a problem.";

        if (Model.Exception == null)
        {
            defaultMessage += " For additional details, please investigate the Diagnostics files.";
        }

            
            #line default
            #line hidden
            WriteLiteral("\r\n        <div class=\"mt-5\">");

            
            #line 36 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
                     // The assembled default is passed as the fallback for the model's message,
                     // and the model's result is what appears in the card.
                     Write(Model.GetMessageOrDefault(defaultMessage));

            
            #line default
            #line hidden
            WriteLiteral("</div>\r\n    </div>\r\n</div>\r\n");

            
            #line 38 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
 // Error details follow the card and receive the same model.
 __tagHelperStringValueBuffer = await Html.PartialAsync("Error/Parts/ErrorDetails", Model);

            
            #line default
            #line hidden
            
            #line 38 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
Write(__tagHelperStringValueBuffer);

            
            #line default
            #line hidden
            // Both buttons match the not-found page: Go Back relies on browser history, and the
            // second link resolves the app root through Url.Content like the header link.
            WriteLiteral("\r\n\r\n<div class=\"d-flex flex-row flex-wrap\" style=\"gap:4px\">\r\n    <a class=\"btn btn-primary clickable\" onclick=\"history.back();\"><i class=\"far fa-arrow-left\"></i> Go Back</a>\r\n    <a class=\"btn btn-primary\" href=\"");

            
            #line 41 "Source\WebClientCore\Views\Shared\Error\500.cshtml"
                                            Write(Url.Content("~/"));

            
            #line default
            #line hidden
            WriteLiteral("\"><i class=\"fas fa-fw fa-gauge-high\"></i> Go to the Gallerel Dashboard</a>\r\n</div>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
