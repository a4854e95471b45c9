#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#line 2 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#line 1 "/_ViewImports.cshtml"
using System.Net;

#line default
#line hidden
#line 2 "/_ViewImports.cshtml"
using System.Security.Cryptography;

#line default
#line hidden
#line 3 "/_ViewImports.cshtml"
using System.Security.Claims;

#line default
#line hidden
#line 4 "/_ViewImports.cshtml"
using System.Net.Http;

#line default
#line hidden
#line 5 "/_ViewImports.cshtml"
using System.Net.Http.Headers;

#line default
#line hidden
#line 6 "/_ViewImports.cshtml"
using System.Net.Http.Json;

#line default
#line hidden
#line 7 "/_ViewImports.cshtml"
using System.Text.Json;

#line default
#line hidden
#line 8 "/_ViewImports.cshtml"
using System.Text.Json.Serialization;

#line default
#line hidden
#line 9 "/_ViewImports.cshtml"

#line default
#line hidden
#line 10 "/_ViewImports.cshtml"
using System.ComponentModel.DataAnnotations;

#line default
#line hidden
#line 11 "/_ViewImports.cshtml"
using System.ComponentModel;

#line default
#line hidden
#line 12 "/_ViewImports.cshtml"
using System.ComponentModel.Design;

#line default
#line hidden
#line 13 "/_ViewImports.cshtml"

#line default
#line hidden
#line 14 "/_ViewImports.cshtml"

#line default
#line hidden
#line 15 "/_ViewImports.cshtml"

#line default
#line hidden
#line 16 "/_ViewImports.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
#line 17 "/_ViewImports.cshtml"

#line default
#line hidden
#line 18 "/_ViewImports.cshtml"

#line default
#line hidden
#line 19 "/_ViewImports.cshtml"
using System.Collections.Concurrent;

#line default
#line hidden
#line 20 "/_ViewImports.cshtml"

#line default
#line hidden
#line 21 "/_ViewImports.cshtml"

#line default
#line hidden
#line 22 "/_ViewImports.cshtml"
using System.Text.Encodings.Web;

#line default
#line hidden
#line 23 "/_ViewImports.cshtml"
using System.Linq.Expressions;

#line default
#line hidden
#line 24 "/_ViewImports.cshtml"
using System;

#line default
#line hidden
#line 25 "/_ViewImports.cshtml"
using System.Security.Cryptography.X509Certificates;

#line default
#line hidden
#line 26 "/_ViewImports.cshtml"
using System.Runtime.Loader;

#line default
#line hidden
#line 27 "/_ViewImports.cshtml"
using System.Security.Principal;

#line default
#line hidden
#line 28 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Razor;

#line default
#line hidden
#line 29 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Razor.Hosting;

#line default
#line hidden
#line 30 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;

#line default
#line hidden
#line 31 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Authorization;

#line default
#line hidden
#line 32 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Hosting;

#line default
#line hidden
#line 33 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#line 34 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Formatters;

#line default
#line hidden
#line 35 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ModelBinding;

#line default
#line hidden
#line 36 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Controllers;

#line default
#line hidden
#line 37 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ApplicationParts;

#line default
#line hidden
#line 38 "/_ViewImports.cshtml"
using Microsoft.AspNetCore.Routing;

#line default
#line hidden
#line 39 "/_ViewImports.cshtml"
using Microsoft.Extensions.Logging;

#line default
#line hidden
#line 40 "/_ViewImports.cshtml"
using Microsoft.Extensions.DependencyInjection;

#line default
#line hidden
#line 41 "/_ViewImports.cshtml"
using Microsoft.Extensions.Http;

#line default
#line hidden
#line 42 "/_ViewImports.cshtml"
using Microsoft.Extensions.Hosting;

#line default
#line hidden
#line 43 "/_ViewImports.cshtml"
using Microsoft.Extensions.Primitives;

#line default
#line hidden
#line 4 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
using Newtonsoft.Json;

#line default
#line hidden
#line 5 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
using LazyCache;

#line default
#line hidden
#line 6 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#line 7 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
using Gallerel.Libraries.Core;

#line default
#line hidden
#line 8 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"

#line default
#line hidden
#line 9 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#pragma warning restore 1591
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/MessageTypeRetentionPart.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_MessageTypeRetentionPart : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.MessageTypeRetentionPart>
    {
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 15 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"



#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "23240bd88e99c6400cbe24b20ec626a74ecc3f9609c4924143ac3733b3098e4d4705", async() => {
                WriteLiteral(@"
    <div class=""form-group"">
        <label for=""DaysToKeepEvents""><i class=""far fa-fw fa-envelope-open-text text-black-50""></i> Days to keep Events</label>
        <div class=""row"">
            <div class=""col-6"">
                <input");
                BeginWriteAttribute("ng-if", " ng-if=\"", 529, "\"", 571, 2);
#nullable restore
#line 22 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 537, Model.NgModel, 537, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 553, ".keepEventsForever", 553, 18, true);
                EndWriteAttribute();
                WriteLiteral(" type=\"text\" value=\"Never remove\" class=\"form-control\" disabled />\r\n                <input");
                BeginWriteAttribute("ng-if", " ng-if=\"", 662, "\"", 705, 3);
                WriteAttributeValue("", 670, "!", 670, 1, true);
#nullable restore
#line 23 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 671, Model.NgModel, 671, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 687, ".keepEventsForever", 687, 18, true);
                EndWriteAttribute();
                WriteLiteral(" type=\"number\"");
                BeginWriteAttribute("id", " id=\"", 720, "\"", 809, 3);
                WriteAttributeValue("", 725, "DaysToKeepEvents", 725, 16, true);
#nullable restore
#line 24 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 741, Model.Form, 741, 13, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 754, Model.FormName != "" ? "{{" + Model.FormName + "}}" : "", 754, 55, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" name=\"DaysToKeepEvents\"");
                BeginWriteAttribute("ng-model", " \r\n                       ng-model=\"", 834, "\"", 915, 2);
#nullable restore
#line 25 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 870, Model.NgModel, 870, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 886, ".messageType.DaysToKeepEvents", 886, 29, true);
                EndWriteAttribute();
                WriteLiteral(" class=\"form-control\" required \r\n                       ng-focus n-number=\"{min:\'0\',max:\'10000\'}\" min=\"0\" max=\"10000\" ");
#nullable restore
#line 26 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
Write(Html.InputNgDisabled(Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\r\n            </div>\r\n            <div class=\"col-6\">\r\n                <div class=\"custom-control custom-checkbox\" title=\"Store Events in Gallerel forever, following Gallerel into the infinity\">\r\n                    <input class=\"custom-control-input\"");
                BeginWriteAttribute("id", " id=\"", 1340, "\"", 1430, 3);
                WriteAttributeValue("", 1345, "KeepEventsForever", 1345, 17, true);
#nullable restore
#line 29 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 1362, Model.Form, 1362, 13, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 1375, Model.FormName != "" ? "{{" + Model.FormName + "}}" : "", 1375, 55, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" name=\"KeepEventsForever\"");
                BeginWriteAttribute("ng-model", " \r\n                           ng-model=\"", 1456, "\"", 1530, 2);
#nullable restore
#line 30 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 1496, Model.NgModel, 1496, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 1512, ".keepEventsForever", 1512, 18, true);
                EndWriteAttribute();
                WriteLiteral(" \r\n                           type=\"checkbox\" ");
#nullable restore
#line 31 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
Write(Html.InputNgDisabled(Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\r\n                    <label class=\"custom-control-label\"");
                BeginWriteAttribute("for", " for=\"", 1689, "\"", 1780, 3);
                WriteAttributeValue("", 1695, "KeepEventsForever", 1695, 17, true);
#nullable restore
#line 32 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 1712, Model.Form, 1712, 13, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 1725, Model.FormName != "" ? "{{" + Model.FormName + "}}" : "", 1725, 55, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(@"><i class=""far fa-fw fa-infinity""></i> Never remove Events</label>
                </div>
            </div>
        </div>
        <div class=""small text-black-50"">
            Set the number of days to keep Log Events for this Message Type.
            Set 0 (zero) to remove Log Events on the next cleanup run. Removing the Log Event also removes the Context and the Bodies.
        </div>
    </div>
    <hr />
    <div class=""form-group"">
        <label for=""DaysToKeepContext""><i class=""far fa-fw fa-key text-black-50""></i> Days to keep Context</label>
        <div class=""row"">
            <div class=""col-6"">
                <input");
                BeginWriteAttribute("ng-if", " ng-if=\"", 2434, "\"", 2477, 2);
#nullable restore
#line 50 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 2442, Model.NgModel, 2442, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 2458, ".keepContextForever", 2458, 19, true);
                EndWriteAttribute();
                WriteLiteral(" type=\"text\" value=\"Never remove\" class=\"form-control\" disabled />\r\n                <input");
                BeginWriteAttribute("ng-if", " ng-if=\"", 2568, "\"", 2612, 3);
                WriteAttributeValue("", 2576, "!", 2576, 1, true);
#nullable restore
#line 51 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 2577, Model.NgModel, 2577, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 2593, ".keepContextForever", 2593, 19, true);
                EndWriteAttribute();
                WriteLiteral(" type=\"number\"");
                BeginWriteAttribute("id", " id=\"", 2627, "\"", 2717, 3);
                WriteAttributeValue("", 2632, "DaysToKeepContext", 2632, 17, true);
#nullable restore
#line 52 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 2649, Model.Form, 2649, 13, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 52 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 2662, Model.FormName != "" ? "{{" + Model.FormName + "}}" : "", 2662, 55, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" name=\"DaysToKeepContext\"");
                BeginWriteAttribute("ng-model", " \r\n                       ng-model=\"", 2743, "\"", 2825, 2);
#nullable restore
#line 53 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 2779, Model.NgModel, 2779, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 2795, ".messageType.DaysToKeepContext", 2795, 30, true);
                EndWriteAttribute();
                WriteLiteral(" class=\"form-control\" required ng-focus");
                BeginWriteAttribute("n-number", " \r\n                       n-number=\"", 2865, "\"", 2931, 2);
#nullable restore
#line 54 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 2901, Model.NgModel, 2901, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 2917, ".nNumberConfig", 2917, 14, true);
                EndWriteAttribute();
                WriteLiteral(" min=\"0\" max=\"10000\" ");
#nullable restore
#line 54 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
Write(Html.InputNgDisabled(Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\r\n            </div>\r\n            <div class=\"col-6\">\r\n                <div class=\"custom-control custom-checkbox\" title=\"Store Context in Gallerel forever, following Gallerel into the infinity\">\r\n                    <input class=\"custom-control-input\"");
                BeginWriteAttribute("id", " id=\"", 3260, "\"", 3351, 3);
                WriteAttributeValue("", 3265, "KeepContextForever", 3265, 18, true);
#nullable restore
#line 57 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 3283, Model.Form, 3283, 13, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 57 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 3296, Model.FormName != "" ? "{{" + Model.FormName + "}}" : "", 3296, 55, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" name=\"KeepContextForever\"");
                BeginWriteAttribute("ng-model", " \r\n                           ng-model=\"", 3378, "\"", 3453, 2);
#nullable restore
#line 58 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 3418, Model.NgModel, 3418, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 3434, ".keepContextForever", 3434, 19, true);
                EndWriteAttribute();
                WriteLiteral(" type=\"checkbox\" \r\n                           ");
#nullable restore
#line 59 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
Write(Html.InputNgDisabled(Model.PermittedCreateOrModify, Model.NgModel + ".messageType.DaysToKeepEvents!==null"));

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\r\n                    <label class=\"custom-control-label\"");
                BeginWriteAttribute("for", " for=\"", 3668, "\"", 3760, 3);
                WriteAttributeValue("", 3674, "KeepContextForever", 3674, 18, true);
#nullable restore
#line 60 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 3692, Model.Form, 3692, 13, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 60 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 3705, Model.FormName != "" ? "{{" + Model.FormName + "}}" : "", 3705, 55, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(@"><i class=""far fa-fw fa-infinity""></i> Never remove Context</label>
                </div>
            </div>
        </div>
        <div class=""small text-black-50"">
            Set the number of days to keep the Context for Log Events of this Message Type.
            Set 0 (zero) to remove the Context on the next cleanup run.
        </div>
    </div>
    <hr />
    <div class=""form-group"">
        <label for=""DaysToKeepBodies""><i class=""far fa-fw fa-file-code text-black-50""></i> Days to keep Bodies</label>
        <div class=""row"">
            <div class=""col-6"">
                <input");
                BeginWriteAttribute("ng-if", " ng-if=\"", 4371, "\"", 4413, 2);
#nullable restore
#line 79 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 4379, Model.NgModel, 4379, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 4395, ".keepBodiesForever", 4395, 18, true);
                EndWriteAttribute();
                WriteLiteral(" type=\"text\" value=\"Never remove\" class=\"form-control\" disabled />\r\n                <input");
                BeginWriteAttribute("ng-if", " ng-if=\"", 4504, "\"", 4547, 3);
                WriteAttributeValue("", 4512, "!", 4512, 1, true);
#nullable restore
#line 80 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 4513, Model.NgModel, 4513, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 4529, ".keepBodiesForever", 4529, 18, true);
                EndWriteAttribute();
                WriteLiteral(" type=\"number\"");
                BeginWriteAttribute("id", " id=\"", 4562, "\"", 4651, 3);
                WriteAttributeValue("", 4567, "DaysToKeepBodies", 4567, 16, true);
#nullable restore
#line 81 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 4583, Model.Form, 4583, 13, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 81 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 4596, Model.FormName != "" ? "{{" + Model.FormName + "}}" : "", 4596, 55, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" name=\"DaysToKeepBodies\"");
                BeginWriteAttribute("ng-model", " \r\n                       ng-model=\"", 4676, "\"", 4757, 2);
#nullable restore
#line 82 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 4712, Model.NgModel, 4712, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 4728, ".messageType.DaysToKeepBodies", 4728, 29, true);
                EndWriteAttribute();
                WriteLiteral(" class=\"form-control\" required ng-focus");
                BeginWriteAttribute("n-number", " \r\n                       n-number=\"", 4797, "\"", 4863, 2);
#nullable restore
#line 83 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 4833, Model.NgModel, 4833, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 4849, ".nNumberConfig", 4849, 14, true);
                EndWriteAttribute();
                WriteLiteral(" min=\"0\" max=\"10000\" ");
#nullable restore
#line 83 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
Write(Html.InputNgDisabled(Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\r\n            </div>\r\n            <div class=\"col-6\">\r\n                <div class=\"custom-control custom-checkbox\" title=\"Store Bodies in Gallerel forever, following Gallerel into the infinity\">\r\n                    <input class=\"custom-control-input\"");
                BeginWriteAttribute("id", " id=\"", 5191, "\"", 5281, 3);
                WriteAttributeValue("", 5196, "KeepBodiesForever", 5196, 17, true);
#nullable restore
#line 86 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 5213, Model.Form, 5213, 13, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 86 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 5226, Model.FormName != "" ? "{{" + Model.FormName + "}}" : "", 5226, 55, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" name=\"KeepBodiesForever\"");
                BeginWriteAttribute("ng-model", " \r\n                           ng-model=\"", 5307, "\"", 5381, 2);
#nullable restore
#line 87 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 5347, Model.NgModel, 5347, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 5363, ".keepBodiesForever", 5363, 18, true);
                EndWriteAttribute();
                WriteLiteral(" type=\"checkbox\" \r\n                           ");
#nullable restore
#line 88 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
Write(Html.InputNgDisabled(Model.PermittedCreateOrModify, Model.NgModel + ".messageType.DaysToKeepEvents!==null"));

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\r\n                    <label class=\"custom-control-label\"");
                BeginWriteAttribute("for", " for=\"", 5596, "\"", 5687, 3);
                WriteAttributeValue("", 5602, "KeepBodiesForever", 5602, 17, true);
#nullable restore
#line 89 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 5619, Model.Form, 5619, 13, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 89 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
WriteAttributeValue("", 5632, Model.FormName != "" ? "{{" + Model.FormName + "}}" : "", 5632, 55, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(@"><i class=""far fa-fw fa-infinity""></i> Never remove Bodies</label>
                </div>
            </div>
        </div>
        <div class=""small text-black-50"">
            Set the number of days to keep the Bodies for Log Events of this Message Type.
            Set 0 (zero) to remove the Bodies on the next cleanup run.
        </div>
    </div>
");
                return;
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "get-form", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 99 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
AddHtmlAttributeValue("", 112, Model.Form, 112, 13, false);

#line default
#line hidden
#nullable disable
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "form-name", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 100 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
AddHtmlAttributeValue("", 138, Model.FormName, 138, 17, false);

#line default
#line hidden
#nullable disable
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "ng-class", 3, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            AddHtmlAttributeValue("", 199, "{\'was-validated\':!", 199, 18, true);
#nullable restore
#line 101 "/Pages/Shared/Parts/MessageTypeRetentionPart.cshtml"
AddHtmlAttributeValue("", 217, Model.JSManager != "" ? Model.JSManager + ".pristine" : "false", 217, 66, false);

#line default
#line hidden
#nullable disable
            AddHtmlAttributeValue("", 283, "}", 283, 1, true);
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                        ");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.MessageTypeRetentionPart> Html { get; private set; }
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("needs-validation"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("parent-controller", new global::Microsoft.AspNetCore.Html.HtmlString("self"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
