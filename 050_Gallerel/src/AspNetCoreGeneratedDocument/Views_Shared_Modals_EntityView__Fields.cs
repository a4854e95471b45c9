/*
 * Writes an Angular template with no server-side decisions: one card for each entry in
 * vm.sections, with its fields laid out two per row at xl widths. Each field's value comes from
 * the shared _PropertyValue partial. That partial is rendered once on the server and then repeated
 * in the browser by ng-repeat, so it has to read the `field` scope variable that this template
 * defines.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::System.Threading.Tasks;
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityView/_Fields.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_EntityView__Fields : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // The label gets the help styling and a tooltip only when field.help is truthy. The
            // `|| undefined` makes ng-attr-title leave the title attribute out rather than write
            // an empty one. The section icon is inserted as HTML through ng-bind-html, not as
            // text.
            WriteLiteral("<div class=\"card my-3\" ng-repeat=\"section in vm.sections\">\r\n    <div class=\"card-header\">\r\n        <span ng-bind-html=\"section.iconHtml\"></span> {{section.title}}\r\n    </div>\r\n    <div class=\"card-body pb-0\">\r\n        <div class=\"row\">\r\n            <div class=\"col-12 col-xl-6 form-group mb-3\" ng-repeat=\"field in section.fields\">\r\n                <label class=\"mb-0\" ng-class=\"{\'informational-alt-title\': field.help}\" ng-attr-title=\"{{field.help || undefined}}\">{{field.label}}</label>\r\n                <div>\r\n                    ");
#nullable restore
#line 7 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_Fields.cshtml"
               // Rendered once here but sits inside the field ng-repeat, so in the browser it
               // appears once for each field in each section.
               Write(await Html.PartialAsync("Modals/EntityView/_PropertyValue"));

#line default
#line hidden
#nullable disable
            // Closes the value, field, row, body and card elements opened above, in that order.
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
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
