/*
 * Renders a Back button for returning to an item shown earlier in the entity view. It is a static
 * Angular template with no server logic. It appears only while vm.previous() returns a value, and
 * its label shows that earlier item's type name and name. Clicking it calls vm.back(); the history
 * that previous() and back() read is kept in the browser controller.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::System.Threading.Tasks;
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityView/_HeaderHistory.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_EntityView__HeaderHistory : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // vm.previous() is evaluated five times per digest: once in ng-if, twice in the title
            // and twice in the text. It must therefore have no side effects and return the same
            // item on each call, or the label will mix two items. The text is truncated, and the
            // title repeats it in full.
            WriteLiteral(@"<div class=""d-flex align-items-center"" ng-if=""vm.previous()"">
    <button type=""button"" class=""btn btn-sm btn-secondary text-nowrap"" ng-click=""vm.back()"">
        <i class=""far fa-fw fa-arrow-left""></i> Back
    </button>
    <span class=""ml-2 small text-black-50 text-truncate"" title=""{{vm.previous().info.name}} {{vm.previous().name}}"">to {{vm.previous().info.name}} <strong>{{vm.previous().name}}</strong></span>
</div>
");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
