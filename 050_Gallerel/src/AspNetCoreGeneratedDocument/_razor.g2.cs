/*
 * Renders the Time Interval admin page, with the string model and the shared layout. It writes a
 * container bound to the AngularJS timeIntervalController, then the breadcrumb from ViewBag, a
 * toolbar, and the partial that holds the interval editor. The server only decides which markup
 * exists. In the browser, the controller's scope values timeIntervalAvailable, addTimeInterval,
 * pristine and nameCheckPending decide what is shown and enabled. The Mapify/Mermaid buttons are
 * emitted only when ViewBag.Id holds an int.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;

    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/TimeInterval.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_TimeInterval  : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<string>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Markup is written strictly in order, and each partial is awaited, so its output lands
        /// exactly where it is called.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line (2, 2) - (2, 27) "C:\Source\Gallerel\WebClientCore\Views\Admin\TimeInterval.cshtml"
ViewBag.Title = "Time Interval";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (3,1)-(13,1) "C:\Source\Gallerel\WebClientCore\Views\Admin\TimeInterval.cshtml"

Layout = "~/Views/Shared/_Layout.cshtml";


#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n<div data-ng-controller=\"timeIntervalController\">\r\n    ");
#nullable restore
#line (15,5)-(15,34) "C:\Source\Gallerel\WebClientCore\Views\Admin\TimeInterval.cshtml"
// The breadcrumb is written as it is, and a null value writes nothing.
Write(ViewBag.Breadcrumb);

#line default
#line hidden
#nullable disable

            WriteLiteral(@"
    <div class=""page-title-flex"">
        <div class=""page-title"">
            <i class=""far fa-fw fa-clock""></i> Time Interval
            <div class=""small"">Use a 'Time Interval' in a  'Time Interval Configuration to get a time-based search filter in Log Views</div>
        </div>
        <div class=""page-btn-toolbar"" n-compact-toolbar>
");
#nullable restore
#line (21,17)-(21,56) "C:\Source\Gallerel\WebClientCore\Views\Admin\TimeInterval.cshtml"
// The pattern match succeeds only for a boxed int. For example, an Id of 5 passes "5" to the
// buttons, while a null or string Id skips them entirely.
if (ViewBag.Id is int id)
{
    Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidButtonsPart("TimeInterval", id.ToString()) { NgShow = "timeIntervalAvailable || addTimeInterval" }));
}

#line default
#line hidden
#nullable disable

            // The ng-hide class keeps the button group hidden until Angular evaluates ng-show.
            WriteLiteral("            <div class=\"btn-group ng-hide\" ng-show=\"timeIntervalAvailable || addTimeInterval\">\r\n                <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 1039, "\"", 1100, 1);
#nullable restore
#line (24,47)-(24,102) "C:\Source\Gallerel\WebClientCore\Views\Admin\TimeInterval.cshtml"
// The empty id leaves the link without an interval id, so it opens the page for adding a new one.
WriteAttributeValue("", 1046, Url.Action("TimeInterval", "Admin", new { id = "" }), 1046, 54, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Save is disabled only while pristine is exactly true (strict ===) or a name check is
            // pending, so an undefined pristine leaves Save enabled.
            WriteLiteral(" title=\"Add Time Interval\">\r\n\t\t\t\t\t<i class=\"fas fa-fw fa-plus\"></i><span class=\"n-btn-label\"> Add Time Interval</span>\r\n\t\t\t\t</a>\r\n                <button class=\"btn btn-success\" ng-disabled=\"pristine === true || nameCheckPending\" ng-click=\"save()\" title=\"Save\"><i class=\"fas fa-fw fa-check\"></i><span class=\"n-btn-label\"> Save</span></button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <hr />\r\n    \r\n    ");
#nullable restore
#line (31,6)-(31,72) "C:\Source\Gallerel\WebClientCore\Views\Admin\TimeInterval.cshtml"
// No model is given here, so the partial receives this page's string model from ViewData.
Write(await Html.PartialAsync("Admin/TimeIntervals/TimeIntervalPartial"));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n</div>");
        }
        #pragma warning restore 1998
#nullable restore
        /// <summary>
        /// These injected properties are assigned when the page is activated, before ExecuteAsync
        /// runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<string> Html { get; private set; } = default!;
#nullable disable
    }
}
#pragma warning restore 1591
