/*
 * Renders one fixed block with no server-side values. Everything inside reads the client-side
 * duplicateContext object. The block exists only while that context and its revision are set, and
 * it then explains that the new document takes that revision's text while everything else comes
 * from the source as it is now. A single checkbox writes duplicateContext.copyHistory, which the
 * client reads when the duplicate is created.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.RazorPages;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
#nullable restore
#line (2,1)-(4,4) "Views/Shared/Parts/ArticleDuplicateFromRevisionOptions.cshtml"

  using Gallerel.WebClientCore.Extensions;
#nullable restore
#line default
#line hidden
#nullable disable

#nullable restore
#line (5,1)-(9,80) "Views/Shared/Parts/ArticleDuplicateFromRevisionOptions.cshtml"

  // Duplicate-a-revision panel: "copy the history up to this revision" for a duplicate started from an older revision.
#nullable restore
#line default
#line hidden
#nullable disable

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/_ArticleDuplicateFromRevisionOptions.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts__ArticleDuplicateFromRevisionOptions : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Emits one literal, so the markup is identical for every request and the model is never
        /// touched.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Uses ng-if rather than ng-show, so the block and its checkbox are absent from the
            // DOM unless a revision is set. The checkbox id is fixed, so this part must appear at
            // most once per page for the label's "for" to reach it. The history note interpolates
            // the revision number, for example "Revisions 1 to 7".
            WriteLiteral(@"<div class=""mb-3"" ng-if=""duplicateContext && duplicateContext.revision"" data-testid=""duplicate-from-revision-options"">
    <p class=""mb-2"">
        <i class=""far fa-fw fa-clock-rotate-left""></i> Starts from <strong>Revision {{duplicateContext.revision.RevisionNumber}}</strong>,
        written {{duplicateContext.revision.Created | utcToLocal:'YYYY-MM-DD HH:mm'}} by {{duplicateContext.revision.CreatedBy}}:
        the new document gets that text, and everything else (Document Profile, tags, links, metadata) as the source has it now.
        The source is not changed.
    </p>
    <div class=""custom-control custom-checkbox"">
        <input type=""checkbox"" class=""custom-control-input"" id=""duplicateFromRevisionCopyHistory"" ng-model=""duplicateContext.copyHistory"" />
        <label class=""custom-control-label"" for=""duplicateFromRevisionCopyHistory"">Copy the history up to this revision</label>
    </div>
    <div class=""small text-black-50 ml-4"">Revisions 1 to {{duplicateContext.revision.RevisionNumber}} are copied with their original authors and times. Leave it off for a clean start.</div>
</div>
");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are set by the framework before rendering. This part reads none of
        /// them.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
