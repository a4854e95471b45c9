/*
 * Declares what the C4 diagram designer view needs beyond its markup: the services it gets from
 * dependency injection, and nine fixed "value" attributes that name transport protocols from HTTP
 * to SOAP. The framework fills in the RazorInject properties when it activates the page, before
 * any rendering runs. The protocol attributes are static and immutable, so every instance and
 * request shares one copy of each. The TagHelperRunner belongs to a single page instance. Warning
 * 1591, the missing XML documentation warning, is switched off for the whole class.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;

    internal sealed partial class Views_Shared_Admin_Repository_C4DiagramDesignerPartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
    {
        /// <summary>
        /// Request-scoped settings holder. The C4 detail view passes its Settings to
        /// Html.IsPermitted to decide whether the user may write C4 diagrams.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }

        /// <summary>
        /// These framework helpers for model expressions, URLs, view components, JSON and HTML come
        /// with every Razor page. Their setters are private, so code outside the page cannot
        /// reassign them after activation.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<object> Html { get; private set; }

        /// <summary>
        /// Runs the tag helpers attached to an element while this page instance renders.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();

        /// <summary>
        /// Each protocol attribute is written in double quotes, for example value="HTTP". Because
        /// it is static readonly, the same object is reused on every render rather than rebuilt.
        /// </summary>
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "HTTP", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "HTTPS", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "gRPC", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "AMQP", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_4 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "MQTT", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_5 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "AS2", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_6 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "SFTP", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_7 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "REST", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The strings are written out verbatim, so mixed-case spellings such as "gRPC" keep their
        /// case in the output.
        /// </summary>
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_8 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "SOAP", Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
