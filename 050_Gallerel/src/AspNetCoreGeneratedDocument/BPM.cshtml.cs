/*
 * Declares the Razor page for the Repository BPM view. The class is registered under the view path
 * "/Views/Repository/BPM.cshtml" and derives from RazorPage with
 * Gallerel.Libraries.Model.Config.BPM as its model type, so Model and the Html helper are typed to
 * that repository item. Its members are services that ASP.NET Core MVC places on the page when it
 * activates it, before any markup is written, so they are ready for the whole render. The long run
 * of using directives lets the view's markup name types from the Gallerel libraries and the
 * WebClientCore controllers, models and middleware without namespace prefixes.
 */
namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Gallerel.Libraries.Authorization;
    using global::Gallerel.Libraries.Authorization.Authentication;
    using global::Gallerel.Libraries.Authorization.Policies;
    using global::Gallerel.Libraries.Core;
    using global::Gallerel.Libraries.Model;
    using global::Gallerel.Libraries.Model.Config;
    using global::Gallerel.Libraries.Model.Config.Permissions;
    using global::Gallerel.Libraries.Model.Core;
    using global::Gallerel.Libraries.SecretManagement;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Controllers;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Filters;
    using global::Gallerel.WebClientCore.Helpers;
    using global::Gallerel.WebClientCore.Models;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    
    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Repository/BPM.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed partial class Views_Repository_BPM : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.Libraries.Model.Config.BPM>
    {
        /// <summary>
        /// Scoped settings object from the authorization policies library, taken from the request's
        /// service provider, so every page and service in the same request shares one instance. On
        /// the Component Type page the same injected property hands its Settings to
        /// Html.IsPermitted for the C4 Diagram Set check, so a permission test added to this view
        /// would pass it the same way. The private setter keeps code outside the class from
        /// replacing it after activation.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        /// <summary>
        /// Turns lambda expressions over the BPM model into ModelExpression objects carrying the
        /// property name and value. Tag helpers that take a model expression, such as asp-for,
        /// depend on it, which is why it is present even though nothing shown here calls it
        /// directly.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Builds URLs for actions, routes and content paths from the current request's routing
        /// data. Links made through it follow route or base-path changes, unlike hard-coded paths
        /// written into the markup.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        /// <summary>
        /// Invokes view components by name or type from the markup and writes their rendered output
        /// into the page at the point of the call.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// Serializes .NET values to JSON with the application's configured serializer settings,
        /// for embedding data in script blocks or attribute values that client code reads.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// HTML helper bound to the BPM model type, so its expression-based helpers take lambdas
        /// over a BPM and report errors at build time when a property name is wrong. The view
        /// context is attached to it when the page is activated, so it is only usable while the
        /// page is executing.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.Libraries.Model.Config.BPM> Html { get; private set; }
    }
}
#pragma warning restore 1591
