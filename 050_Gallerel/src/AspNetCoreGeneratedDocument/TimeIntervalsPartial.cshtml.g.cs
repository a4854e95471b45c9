#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Configuration;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Gallerel.WebClientCore.Extensions;
#nullable restore
#line 3 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/TimeIntervals/TimeIntervalsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_TimeIntervals_TimeIntervalsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer = null;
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
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "28089e4fc8ce341b5708012b957a5597ce056e8df2aa55677f98dd3d3900c93f4026", async() => {
                WriteLiteral("\r\n        var timeUnits = ");
#nullable restore
#line 5 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                            Write(Html.Raw((string)ViewBag.TimeUnits));

#line default
#line hidden
#nullable disable
                WriteLiteral(";\r\n");
            }
            );
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n<div ng-controller=\"timeIntervalsController\">\r\n\r\n    ");
#nullable restore
#line 9 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal() { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to Delete Time Interval: <strong>{{selectedTimeInterval.Quantity}} {{getTimeUnit(selectedTimeInterval.Unit)}}</strong>?", YesClick = "deleteTimeInterval()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 12 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal() { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = "Are you sure you want to Restore Time Interval: <strong>{{selectedTimeInterval.Quantity}} {{getTimeUnit(selectedTimeInterval.Unit)}}</strong>?", YesClick = "restoreTimeInterval()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
#nullable restore
#line 18 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
#nullable restore
#line 21 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart() { NgModel = "filters", DisplayName = "Time Intervals" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line 26 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" data-ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t        <tr>\r\n\t\t\t\t        ");
#nullable restore
#line 33 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t        ");
#nullable restore
#line 34 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "Quantity", Text = "Quantity", Title = "Quantity", IsNameWithChangedCreated = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t        ");
#nullable restore
#line 35 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "Unit", Text = "Unit", Title = "Unit" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t        ");
#nullable restore
#line 36 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell align-top" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n\t\t\t\t\t    <th></th>\r\n\t\t\t        </tr>\r\n\t\t        </thead>\r\n                <tbody>\r\n                    <tr ng-repeat=\"timeInterval in $data\" ng-class=\"{'deleted':(timeInterval.IsDeleted == true)}\">\r\n                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"timeInterval.IsDeleted\" title=\"This Time Interval is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!timeInterval.IsDeleted\" title=\"This Time Interval is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                        </td>\r\n                        <td>\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 4106, "\"", 4181, 2);
WriteAttributeValue("", 4113, 
#nullable restore
#line 48 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                                                                                   Url.Action("TimeInterval", "Admin")

#line default
#line hidden
#nullable disable
            , 4113, 36, false);
            WriteAttributeValue("", 4149, "/{{timeInterval.TimeIntervalId}}", 4149, 32, true);
            EndWriteAttribute();
            WriteLiteral(">{{timeInterval.Quantity}}</a>\r\n                            ");
#nullable restore
#line 49 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                       Write(Html.CreatedChangedSort("timeInterval", "tableParams"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </td>\r\n                        <td>\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 4375, "\"", 4450, 2);
WriteAttributeValue("", 4382, 
#nullable restore
#line 52 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                                                                                   Url.Action("TimeInterval", "Admin")

#line default
#line hidden
#nullable disable
            , 4382, 36, false);
            WriteAttributeValue("", 4418, "/{{timeInterval.TimeIntervalId}}", 4418, 32, true);
            EndWriteAttribute();
            WriteLiteral(">{{getTimeUnit(timeInterval.Unit)}}</a>\r\n                        </td>\r\n                        <td class=\"d-none d-sm-table-cell\">\r\n                            <div valrito-read-more valrito-text=\"{{timeInterval.Description}}\"></div>\r\n                        </td>\r\n                        <td class=\"table-col-action text-right align-middle\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 5070, "\"", 5145, 2);
WriteAttributeValue("", 5077, 
#nullable restore
#line 57 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                                                                                                       Url.Action("TimeInterval", "Admin")

#line default
#line hidden
#nullable disable
            , 5077, 36, false);
            WriteAttributeValue("", 5113, "/{{timeInterval.TimeIntervalId}}", 5113, 32, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line 59 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
                               Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("TimeInterval", "timeInterval.TimeIntervalId")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                <a class=\"dropdown-item dropdown-item-link\" ng-show=\"timeInterval.IsDeleted==false\" data-toggle=\"modal\" data-target=\"#ConfirmModalDelete\" ng-click=\"setSelectedTimeInterval(timeInterval)\"><i class=\"far fa-fw fa-trash-can\"></i> Delete</a>\r\n                                <a class=\"dropdown-item dropdown-item-link\" ng-show=\"timeInterval.IsDeleted==true\" data-toggle=\"modal\" data-target=\"#ConfirmModalRestore\" ng-click=\"setSelectedTimeInterval(timeInterval)\"><i class=\"fas fa-fw fa-trash-restore-alt\"></i> Restore</a>\r\n                            </div>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
#nullable restore
#line 65 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Time Interval")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n    ");
#nullable restore
#line 66 "D:\a\_work\1\s\Build\Deploy\Temp_WebClientCore\Views\Shared\Admin\TimeIntervals\TimeIntervalsPartial.cshtml"
Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart { NgModel = "tableData", DisplayName = "Time Intervals", Id = "timeintervals", NumberOfItems = "numberOfItems" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</div>");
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
        #nullable disable
    }
}
#pragma warning restore 1591
