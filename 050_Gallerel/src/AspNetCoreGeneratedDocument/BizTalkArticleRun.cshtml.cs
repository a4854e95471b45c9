/*
 * Renders the status panel for one document-fetch run, reading its state from a client-side
 * controller named by Model.Runner. Model.TestIdPrefix sets the test ids, and Model.NgInit is
 * handed to Angular as the wrapper's init expression. The wrapper shows whenever the run is busy,
 * has an outcome or has an error. Inside it, three independent alerts show the busy text, the
 * outcome (linked when it has an href) and the error. After the panel, the route-picker modal
 * partial is appended only when IncludeRoutePicker is set.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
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
#line (2,1)-(4,4) "Views/Shared/Parts/BizTalkArticleRun.cshtml"

  using Gallerel.WebClientCore.Extensions;
#nullable restore
#line default
#line hidden
#nullable disable

#nullable restore
#line (5,1)-(24,14) "Views/Shared/Parts/BizTalkArticleRun.cshtml"

  // Progress / outcome / error panel for a get-document run.
  // Renders the route picker only when IncludeRoutePicker is set.
#nullable restore
#line default
#line hidden
#nullable disable

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/_BizTalkArticleRun.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts__BizTalkArticleRun : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.BizTalkArticleRunPart>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the panel markup first. The only await is the optional partial at the end, so the
        /// modal always follows the panel in the output.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (26,1)-(27,29) "Views/Shared/Parts/BizTalkArticleRun.cshtml"

  // The runner name is spliced unquoted into the Angular expressions. Runner "fetch", for example,
  // produces "fetch.busy || fetch.outcome || fetch.error", so it must name an object on the client
  // scope.
  string ctrl = Model.Runner;
  // Prefix "fetch" yields the test ids fetch-busy, fetch-outcome, fetch-outcome-message and
  // fetch-error.
  string testid = Model.TestIdPrefix;

#line default
#line hidden
#nullable disable
            // Starts with the ng-hide class so nothing flashes before Angular compiles it. ng-show
            // then removes the class as soon as any of busy, outcome or error is truthy.
            WriteLiteral("<div class=\"ng-hide\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 640, "\"", 689, 8);
#nullable restore
#line 29 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
WriteAttributeValue("", 650, ctrl, 650, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 654, ".busy", 654, 5, true);
            WriteAttributeValue(" ", 659, "||", 660, 3, true);
            WriteAttributeValue(" ", 662, 
#nullable restore
#line 29 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                          ctrl

#line default
#line hidden
#nullable disable
            , 663, 4, false);
            WriteAttributeValue("", 667, ".outcome", 667, 8, true);
            WriteAttributeValue(" ", 675, "||", 676, 3, true);
            WriteAttributeValue(" ", 678, 
#nullable restore
#line 29 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                                    ctrl

#line default
#line hidden
#nullable disable
            , 679, 4, false);
            WriteAttributeValue("", 683, ".error", 683, 6, true);
            EndWriteAttribute();
            // Model.NgInit is written whole as the ng-init expression, so Angular evaluates it
            // once when this wrapper is linked. The value is HTML-encoded on output, and the
            // browser decodes it back before Angular reads the attribute.
            BeginWriteAttribute("ng-init", " ng-init=\"", 690, "\"", 713, 1);
#nullable restore
#line 29 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
WriteAttributeValue("", 700, Model.NgInit, 700, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Shows the runner's busyText with a spinning icon for as long as busy is truthy.
            WriteLiteral(">\r\n    <div class=\"alert alert-info ng-hide\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 758, "\"", 777, 2);
#nullable restore
#line 30 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
WriteAttributeValue("", 768, ctrl, 768, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 772, ".busy", 772, 5, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
#nullable restore
#line 30 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                                                               Write(testid);

#line default
#line hidden
#nullable disable
            WriteLiteral("-busy\"><i class=\"far fa-fw fa-spin fa-arrows-rotate\"></i> {{");
#nullable restore
#line 30 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                                                                                                                                        Write(ctrl);

#line default
#line hidden
#nullable disable
            WriteLiteral(".busyText}}</div>\r\n    <div class=\"alert ng-hide\"");
            // The outcome alert turns red only when outcome.state is exactly 'problem'. Any other
            // state, including an unset one, gets the success colour.
            BeginWriteAttribute("ng-show", " ng-show=\"", 910, "\"", 932, 2);
#nullable restore
#line 31 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
WriteAttributeValue("", 920, ctrl, 920, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 924, ".outcome", 924, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-class", " ng-class=\"", 933, "\"", 1011, 8);
#nullable restore
#line 31 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
WriteAttributeValue("", 944, ctrl, 944, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 948, ".outcome.state", 948, 14, true);
            WriteAttributeValue(" ", 962, "===", 963, 4, true);
            WriteAttributeValue(" ", 966, "'problem'", 967, 10, true);
            WriteAttributeValue(" ", 976, "?", 977, 2, true);
            WriteAttributeValue(" ", 978, "'alert-danger'", 979, 15, true);
            WriteAttributeValue(" ", 993, ":", 994, 2, true);
            WriteAttributeValue(" ", 995, "'alert-success'", 996, 16, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
#nullable restore
#line 32 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                                                                                                                                                            Write(testid);

#line default
#line hidden
#nullable disable
            WriteLiteral("-outcome\">\r\n        <i class=\"far fa-fw fa-file-lines\"></i>\r\n        <a");
            // Exactly one of the two titles is visible: this link when outcome.href is truthy,
            // otherwise the plain strong that follows.
            BeginWriteAttribute("ng-href", " ng-href=\"", 1102, "\"", 1133, 3);
            WriteAttributeValue("", 1112, "{{", 1112, 2, true);
#nullable restore
#line 34 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
WriteAttributeValue("", 1114, ctrl, 1114, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1118, ".outcome.href}}", 1118, 15, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-show", " ng-show=\"", 1134, "\"", 1161, 2);
#nullable restore
#line 34 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
WriteAttributeValue("", 1144, ctrl, 1144, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1148, ".outcome.href", 1148, 13, true);
            EndWriteAttribute();
            WriteLiteral("><strong>{{");
#nullable restore
#line 34 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                                                                                                             Write(ctrl);

#line default
#line hidden
#nullable disable
            WriteLiteral(".outcome.title}}</strong></a>\r\n        <strong");
            // The fallback title for outcomes without an href, using the same outcome.title text
            // as the link.
            BeginWriteAttribute("ng-show", " ng-show=\"", 1223, "\"", 1251, 3);
            WriteAttributeValue("", 1233, "!", 1233, 1, true);
#nullable restore
#line 35 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
WriteAttributeValue("", 1234, ctrl, 1234, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1238, ".outcome.href", 1238, 13, true);
            EndWriteAttribute();
            WriteLiteral(">{{");
#nullable restore
#line 35 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                                                                                        Write(ctrl);

#line default
#line hidden
#nullable disable
            WriteLiteral(".outcome.title}}</strong>\r\n        <span");
            // The outcome message is shown after the title, whichever of the two title forms is
            // visible.
            WriteLiteral(" data-testid=\"");
#nullable restore
#line 36 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                             Write(testid);

#line default
#line hidden
#nullable disable
            WriteLiteral("-outcome-message\">{{");
#nullable restore
#line 36 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                                                          Write(ctrl);

#line default
#line hidden
#nullable disable
            // The error alert depends only on error, so it can show alongside an outcome or a busy
            // notice if the controller sets more than one.
            WriteLiteral(".outcome.message}}</span>\r\n    </div>\r\n    <div class=\"alert alert-warning ng-hide\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 1425, "\"", 1445, 2);
#nullable restore
#line 38 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
WriteAttributeValue("", 1435, ctrl, 1435, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1439, ".error", 1439, 6, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
#nullable restore
#line 38 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                                                               Write(testid);

#line default
#line hidden
#nullable disable
            WriteLiteral("-error\"><i class=\"far fa-fw fa-triangle-exclamation\"></i> {{");
#nullable restore
#line 38 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
                                                                                                                                     Write(ctrl);

#line default
#line hidden
#nullable disable
            WriteLiteral(".error}}</div>\r\n</div>\r\n");
#nullable restore
#line 40 "Views/Shared/Parts/BizTalkArticleRun.cshtml"
 // The modal is written after the wrapper has closed, so its presence does not depend on the
 // wrapper's ng-show.
 if (Model.IncludeRoutePicker)
{
// PartialAsync called without a model passes this view's model and view data on to the modal. The
// returned HTML content is written as-is, without further encoding.
Write(await Html.PartialAsync("Modals/Repository/BizTalkRoutePickerModal"));
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Assigned by the framework before rendering. Of these, only Html is used, and only for
        /// the optional modal partial.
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.BizTalkArticleRunPart> Html { get; private set; }
    }
}
#pragma warning restore 1591
