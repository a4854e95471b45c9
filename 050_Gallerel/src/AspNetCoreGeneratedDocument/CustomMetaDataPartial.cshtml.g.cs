#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Configuration;
    #line hidden
    #line 1 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Authorization;

    #line default
    #line hidden
    #line 2 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
    #line 3 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 4 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Authorization.Policies;

    #line default
    #line hidden
    #line 5 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Common;

    #line default
    #line hidden
    #line 6 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 7 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 8 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 9 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 10 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 11 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 12 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 13 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 14 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Model;

    #line default
    #line hidden
    #line 15 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 16 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 17 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Model.Config.Permissions;

    #line default
    #line hidden
    #line 18 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 19 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 20 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 21 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 22 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Models.Generic;

    #line default
    #line hidden
    #line 23 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 24 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 25 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.AspNetCore.Extensions;

    #line default
    #line hidden
    #line 26 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 27 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 28 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.TagHelpers;

    #line default
    #line hidden
    #line 29 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Views;

    #line default
    #line hidden
    #line 30 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 31 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Extensions;

    #line default
    #line hidden
    #line 32 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Html;

    #line default
    #line hidden
    #line 33 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using WebOptimizer;

    #line default
    #line hidden
    #line 34 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Authentication.OpenIdConnect;

    #line default
    #line hidden
    #line 2 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomMetaDataPartial.cshtml"
    using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
    #line 4 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomMetaDataPartial.cshtml"
    using Gallerel.WebClientCore.Models.Panels.Footers;

#line default
#line hidden
    #line 5 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomMetaDataPartial.cshtml"
    using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
    #line 5 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using System.Net.Http;

    #line default
    #line hidden
    #line 6 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using System.Security.Claims;

    #line default
    #line hidden
    #line 7 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using System.Security.Principal;

    #line default
    #line hidden
    #line 8 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Authentication;

    #line default
    #line hidden
    #line 9 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Authentication.Cookies;

    #line default
    #line hidden
    #line 10 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Microsoft.Extensions.Options;

    #line default
    #line hidden
    #line 11 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel;

    #line default
    #line hidden
    #line 1 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using WebOptimizer;

    #line default
    #line hidden
    #line 2 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using AspNetCoreGeneratedDocument;

    #line default
    #line hidden
    #line 3 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 4 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 5 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Extensions;

    #line default
    #line hidden
    #line 6 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Models;

    #line default
    #line hidden
    #line 7 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Models.Panels;

    #line default
    #line hidden
    #line 8 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Models.Parts;

    #line default
    #line hidden
    #line 9 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Models.Parts.Filters;

    #line default
    #line hidden
    #line 10 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Models.Parts.Tables;

    #line default
    #line hidden
    #line 11 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 12 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 13 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 14 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.Libraries.AspNetCore.Extensions;

    #line default
    #line hidden
    #line 15 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 16 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Views;

    #line default
    #line hidden
    #line 17 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 18 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 19 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.RazorPages;

    #line default
    #line hidden
    #line 20 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 21 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 22 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.Libraries.Authorization.Policies;

    #line default
    #line hidden
    #line 23 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 24 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Microsoft.Net.Http.Headers;

    #line default
    #line hidden
    #line 25 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 26 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 27 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 28 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 29 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 30 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 31 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 32 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 33 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.Libraries.Models.Generic;

    #line default
    #line hidden
    #line 34 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 35 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 36 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 37 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 38 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    #line 39 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Models.Panels.Footers;

    #line default
    #line hidden
    #line 40 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/CustomMetaDataPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_CustomMetaDataPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryItemViewModel>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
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
            WriteLiteral("<div");
            BeginWriteAttribute("ng-init", " ng-init=\"", 66, "\"", 117, 3);
            WriteAttributeValue("", 76, "init(", 76, 5, true);
#nullable restore
#line 21 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomMetaDataPartial.cshtml"
WriteAttributeValue("", 81, ViewContext.RouteData.Values["id"], 81, 35, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 116, ")", 116, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
            {
            ConfirmModalId = "ConfirmModalDelete",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Delete",
            Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
            Text = "Are you sure you want to Delete Custom Metadata: <strong>{{customMetaData.Name}}</strong>? ",
            YesClick = "deleteCustomMetaData()"
            }));

            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
            {
            ConfirmModalId = "ConfirmModalRestore",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Restore",
            Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
            Text = "Are you sure you want to Restore Custom Metadata: <strong>{{customMetaData.Name}}</strong>?",
            YesClick = "restoreCustomMetaData()"
            }));

            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Parts/IsDeletedPart", new IsDeletedPart
            {
            Name = "customMetaData",
            DisplayName = "Custom Metadata"
            }));

            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel
            {
                JSManager = "apiCalls",
                InitLoading = true
            }));

            WriteLiteral(@"

    <div class=""row ng-hide"" ng-show=""customMetaDataAvailable || addCustomMetaData"">
        <div class=""col-12"">
            ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "448d32aba86b1762d550962d6c3a5ebd0df002c218918b1c90a0a50c62b9b21f8492", async() => {
                WriteLiteral("\r\n                <div class=\"card\">\r\n                    <div class=\"card-body\">\r\n                        ");
                Write(await Html.PartialAsync("Repository/CustomMetaDatas/_DefinitionForm", new CustomMetaDataDefinitionFormPart
                {
                ManagerExpr = "definitionManager",
                Inline = false
                }));

                WriteLiteral("\r\n                        <div class=\"small text-black-50\">\r\n                            <i>Fields marked with * are mandatory. <strong>Data Type</strong> and <strong>Repository Types</strong> can only be changed while the Values list is empty.</i>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            ");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n\r\n    ");
            Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestoreAccessPanel", new SaveAndCloseWithDeleteAndRestoreAccessPanel
            {
            CloseLink = Url.Action("CustomMetaDatas", "Repository"),
            ModelName = "customMetaData",
            NgIsAdd = "addCustomMetaData",
            NgShow = "customMetaDataAvailable || addCustomMetaData",
            NgMissing = "!customMetaDataAvailable && !addCustomMetaData",
            IsPermitedModify = Model.PermittedCreateOrModify.IsPermittedModify,
            IsPermitedCreate = Model.PermittedCreateOrModify.IsPermittedCreate,
            PermittedCreateOrModify = Model.PermittedCreateOrModify,
            InsideCard = false
            }));

            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryItemViewModel> Html { get; private set; } = default!;
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("CustomMetaDataForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("CustomMetaDataForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("needs-validation"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-class", new global::Microsoft.AspNetCore.Html.HtmlString("{'was-validated':!pristine}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
