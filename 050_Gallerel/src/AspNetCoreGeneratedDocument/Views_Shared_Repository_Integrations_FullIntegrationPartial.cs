/*
 * Wraps the integration overview partial in a full-repository-table container and adds a hidden
 * loading modal and an inline script. The script is emitted through WebOptimizer's script tag
 * helper. In the browser, the script adds a print class to the container only while printing. When
 * the URL has "print" in its query string and "ViewIntegration" in its address, it shows the modal
 * and expands every collapsed card. It then prints once every load registered through
 * window.$printStart has called window.$printCallback, or after ten seconds, whichever comes
 * first.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using System;
    using System.Net.Http;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using WebOptimizer.Taghelpers;
    using WebOptimizer;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute(@"Identifier", @"/Views/Shared/Repository/Integrations/FullIntegrationPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Repository_Integrations_FullIntegrationPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.FullIntegrationViewModel>
    {
        /// <summary>
        /// Holds the context of the tag helper currently being run. It is replaced by Begin and
        /// restored by End.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Declared for tag helper attribute values, but no code in this page uses it.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use with this page's writing-scope callbacks. This lets a tag helper's
        /// body be written into a buffer instead of straight into the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Holds the WebOptimizer helper that processes the inline script element.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div class=\"full-repository-table\">\r\n\t");
#nullable restore
#line (6,2)-(6,88) 1 "WebClientCore/Views/Shared/Repository/Integrations/FullIntegrationPartial.cshtml"
// Passes the whole model unchanged to the overview tab partial, which renders inside the container
// the print script targets.
Write(await Html.PartialAsync("Repository/Integrations/Tabs/IntegrationOverviewTab", Model));

#line default
#line hidden
#nullable disable
            // The ten seconds promised in this text matches the 10000 ms fallback timer in the
            // script. Change both together.
            WriteLiteral(@"
</div>

<div class=""modal"" tabindex=""-1"" id=""printLoadingModal"">
	<div class=""modal-dialog"">
		<div class=""modal-content"">
			<div class=""modal-body"">
				<i class=""fa fa-fw fa-spin fa-code-commit""></i> Loading...
				<div class=""small text-black-50"">
					Loading page content before printing, please wait. 
					If the page content has not loaded in over 10 seconds, the print will be started regardless. 
					This may cause content to be missing.
				</div>
			</div>
		</div>
	</div>
</div>

");
            // Opens a scope for a <script> element with a start and end tag. Its body lambda
            // writes the script into the scope's buffer only when the content is requested.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "52460949b9b6bc7b2aeb1cb31a8b82e364977e0aa4240f0c22a28a37f7c04ca34826", async() => {
                // The counter starts at 0, and each loader must call $printStart before it loads
                // and $printCallback when done. For example, two starts raise the counter to 2,
                // the first callback lowers it to 1, and the second reaches 0 and prints. A
                // callback that arrives before any start drops the counter to -1 and prints at
                // once. doPrint clears the fallback timer so printing happens once, then waits 100
                // ms after hiding the modal.
                WriteLiteral(@"
	(function() {
		var f = function() {
			window.onbeforeprint = function() {
				$("".full-repository-table"").addClass(""full-repository-table-print"");
			}

			window.onafterprint = function() {
				$("".full-repository-table"").removeClass(""full-repository-table-print"");
			}

			if (window.location.search.indexOf(""print"") != -1 && window.location.href.indexOf(""ViewIntegration"") != -1) {
				// If user opens page with ""?print"", print as soon as content is loaded

				$(""#printLoadingModal"").modal(""show"");

				var tid;
				function doPrint() {
					$(""#printLoadingModal"").modal(""hide"");
					clearTimeout(tid);
					delete window.$printCallback;
					setTimeout(function() {
						window.print();
					}, 100);
				}

				tid = setTimeout(doPrint, 10000);

				window.$printWaitAmount = 0;
				window.$printStart = function() {
					window.$printWaitAmount++;
				}
				window.$printCallback = function() {
					window.$printWaitAmount--;
					if (window.$printWaitAmount <= 0) {
			");
                // The collapsed headers are clicked 10 ms after setup, so the counter and
                // callbacks already exist when the expanded cards begin loading.
                WriteLiteral(@"			doPrint();
					}
				};

				// open all cards
				setTimeout(function() {
					$("".full-repository-table .card > .card-header.clickable.collapsed"").click();
				}, 10);
			}
		}

		if (jQuery) {
			jQuery(f);
		} else {
			document.addEventListener(""DOMContentLoaded"", f);
		}
    })();
");
            }
            );
            // Attaches WebOptimizer's ScriptTagHelper to the open context. This helper may rewrite
            // the script element before output.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the helper left the content untouched, the buffered script body is run and used
            // as the content. Otherwise the helper's own content is kept.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the scope opened by Begin. The two calls must stay paired, or later tag
            // helper output would go to the wrong writer.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected per request but not read anywhere in this page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to FullIntegrationViewModel. It is used only to render the overview partial.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.FullIntegrationViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
