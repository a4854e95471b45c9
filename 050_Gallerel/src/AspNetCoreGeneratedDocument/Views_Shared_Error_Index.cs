/*
 * Dispatches to the error view that matches the model. It chooses the layout from NoLayout, then
 * builds a view name from the status code and whether the error came from the web API. It then
 * asks the view engine whether that view exists and falls back to the matching 500 view if not.
 * The chosen view is rendered as a partial and inherits this page's model unchanged, so the
 * status-specific screens read the same ErrorViewModel. The lookup happens before any output, so
 * only the resolved name ever reaches PartialAsync.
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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Error/Index.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Error_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Error.ErrorViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Runs once per render: layout choice, name resolution and the existence check all finish
        /// before the first write.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            
            #line 4 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\Index.cshtml"

  
      // NoLayout equal to false frames the output with _Error. Any other value clears the layout.
      if (Model.NoLayout == false)
      {
        Layout = "~/Views/Shared/_Error.cshtml";    
      } else
      {
        // Setting null explicitly removes any layout that was assigned before this page ran, so
        // the inner screen is written bare.
        Layout = null;
      } 

    string pageName;
    // The name follows the status code. For example, StatusCode 504 with ErrorFromWebApi false
    // gives "Error/504", and with ErrorFromWebApi true it gives "Error/webapi_504".
    pageName = Model.ErrorFromWebApi ? $"Error/webapi_{Model.StatusCode}" : $"Error/{Model.StatusCode}";
    string default500;
    // The fallback follows the same web-API split, so a missing "Error/webapi_418" falls back to
    // "Error/webapi_500", never to "Error/500".
    default500 = Model.ErrorFromWebApi ? "Error/webapi_500" : "Error/500";

    // Check if the page exists
    var viewResult = ViewEngine.FindView(ViewContext, pageName, isMainPage: false);
    // isMainPage false makes the lookup search the way partials are found. The fallback name
    // itself is not checked, so if it were missing too, the PartialAsync call below would fail
    // instead of rendering something else.
    if (!viewResult.Success)
    {
        pageName = default500;
    }

            
            #line default
            #line hidden
            this.WriteLiteral("\r\n");
            
            #line 32 "C:\ContinuousIntegration\DailyRelease\7.11.2.36\Source\WebClientCore\Gallerel.WebClientCore\Views\Shared\Error\Index.cshtml"
            // Passing only a name hands the partial this page's ViewData, model included. The
            // chosen screen therefore gets the same ErrorViewModel without it being passed
            // explicitly.
            Write(await Html.PartialAsync(pageName));

            
            #line default
            #line hidden
            // Adds bottom spacing after whichever screen was rendered.
            this.WriteLiteral("\r\n<div class=\"mb-3\"></div>\r\n\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// ViewEngine is injected before ExecuteAsync runs and is used only for the existence check
        /// on the status-specific view.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.ViewEngines.ICompositeViewEngine ViewEngine { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html renders the resolved partial within the current ViewContext.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Error.ErrorViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
