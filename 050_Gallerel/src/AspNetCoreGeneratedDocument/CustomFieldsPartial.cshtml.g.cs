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
    #line 1 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Authorization;

    #line default

    #line default
    using Gallerel.Libraries.Authorization.Policies;

    #line default
    using Gallerel.Libraries.Common;

    #line default

    #line default

    #line default

    #line default

    #line default

    #line default

    #line default

    #line default

    #line default
    using Gallerel.Libraries.Model;

    #line default

    #line default

    #line default
    using Gallerel.Libraries.Model.Config.Permissions;

    #line default

    #line default

    #line default

    #line default

    #line default
    using Gallerel.Libraries.Models.Generic;

    #line default

    #line default

    #line default
    using Gallerel.Libraries.AspNetCore.Extensions;

    #line default

    #line default

    #line default
    using Microsoft.AspNetCore.Mvc.TagHelpers;

    #line default
    using Gallerel.WebClientCore.Views;

    #line default

    #line default
    using Gallerel.WebClientCore.Extensions;

    #line default
    using Microsoft.AspNetCore.Html;

    #line default
    using WebOptimizer;

    #line default
    using Microsoft.AspNetCore.Authentication.OpenIdConnect;
    #line default
    using System.Threading.Tasks;
    using Gallerel.WebClientCore.Models;
    
    #line default
#nullable restore
#line 2 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line 4 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line 3 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomFieldsPartial.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line 4 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomFieldsPartial.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line 5 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomFieldsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line 6 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomFieldsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line 7 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomFieldsPartial.cshtml"

#line default
#line 7 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomFieldsPartial.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line 5 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using System.Net.Http;

#line default
#line 6 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using System.Security.Claims;

#line default
#line 7 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using System.Security.Principal;

#line default
#line 8 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Authentication;

#line default
#line 9 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Authentication.Cookies;

#line default
#line 10 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Options;

#line default
#line 11 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\_ViewImports.cshtml"
using Gallerel;

#line default
#line 1 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using WebOptimizer;

#line default
#line 2 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using AspNetCoreGeneratedDocument;

#line default
#line 3 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 4 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 5 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line 6 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line 7 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line 8 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line 9 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line 10 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line 11 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 12 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 13 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 14 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.Libraries.AspNetCore.Extensions;

#line default
#line 15 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 16 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.WebClientCore.Views;

#line default
#line 17 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 18 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 19 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.RazorPages;

#line default
#line 20 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 21 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 22 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line 23 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 24 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Microsoft.Net.Http.Headers;

#line default
#line 25 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 26 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 27 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 28 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 29 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 30 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 31 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 32 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 33 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.Libraries.Models.Generic;

#line default
#line 34 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 35 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 36 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 37 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 38 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#line 39 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Panels.Footers;

#line default
#line 40 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\_ViewImports.cshtml"

#line default
#nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/CustomFieldsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_CustomFieldsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            if (Html.IsPermitted(PermissionObjectTypes.Configuration_Repository, _scopedSettings.Settings))
            {
                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
                {
                    ConfirmModalId = "ConfirmModalDelete",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Delete",
                    Text = "Are you sure you want to delete Custom Field <strong>{{selectedCustomField.Name}}</strong>? ",
                    YesClick = "deleteCustomField()"
                }));

                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
                {
                    ConfirmModalId = "ConfirmModalRestore",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Restore",
                    Text = "Are you sure you want to restore Custom Field <strong>{{selectedCustomField.Name}}</strong>?",
                    YesClick = "restoreCustomField()"
                }));
            }

            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel
            {
                JSManager = "apiCalls"
            }));

            WriteLiteral("\r\n\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n            <div class=\"n-filter-item n-filter-text\">\r\n                ");
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart
            {
            NgModel = "filters"
            }));

            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item\">\r\n                ");
            Write(await Html.PartialAsync("Parts/Filters/CustomFieldType", new CustomFieldTypePart
            {
            NgModel = "filters",
            SelectDirector = "selectDirectorCustomFieldTypes"
            }));

            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item n-filter-auto\">\r\n                ");
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart
            {
            NgModel = "filters",
            DisplayName = "Custom Fields"
            }));

            WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel
            {
                JSManager = "tableData",
                ShowLoadingNumberOfItemsVariable = "numberOfItems"
            }));

            WriteLiteral("\r\n<div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n    <div class=\"table-responsive\">\r\n        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n            <tbody>\r\n                <tr ng-repeat=\"customField in $data\" ng-class=\"{\'deleted\':(customField.IsDeleted == true)}\">\r\n                    <td data-title=\"\'\'\" ng-if=\"filters.includeDeleted\" sortable=\"\'IsDeleted\'\" class=\"table-col-deleted\">\r\n                        <span class=\"badge badge-danger\" ng-show=\"customField.IsDeleted\" title=\"This Custom Field is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                        <span class=\"badge badge-success\" ng-show=\"!customField.IsDeleted\" title=\"This Custom Field is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                    </td>\r\n                    <td data-title=\"\'Name\'\" sortable=\"\'Name\'\" class=\"table-col-break-all\">\r\n                        ");
            Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.Configuration_Repository, "customField", null, null, null, null, false, false, false, null, true, "tableParams", null, false, null));

            WriteLiteral("\r\n                    </td>\r\n                    <td data-title=\"\'Description\'\" sortable=\"\'Description\'\" class=\"d-none d-sm-table-cell\" header-class=\"\'d-none d-sm-table-cell\'\">\r\n                        <div valrito-read-more valrito-text=\"{{customField.Description}}\"></div>\r\n                    </td>\r\n\r\n                    <td data-title=\"\'Custom Field Type\'\" sortable=\"\'ValueType\'\">\r\n                        {{customField.ValueType.Name}}\r\n                    </td>\r\n                    <td data-title=\"\'Single Value\'\" sortable=\"\'SingleValue\'\">\r\n                        <span class=\"ng-hide\" ng-show=\"customField.SingleValue\"><i class=\"far fa-fw fa-check text-success\" title=\"Single Value\"></i></span>\r\n                    </td>\r\n");
            if (Html.IsPermitted(PermissionObjectTypes.Configuration_Repository_View, _scopedSettings.Settings))
            {
                WriteLiteral("                        <td class=\"table-col-action text-right align-middle\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n\r\n                                <a class=\"dropdown-item\"");
                BeginWriteAttribute("href", " href=\"", 4852, "\"", 4929, 2);
                WriteAttributeValue("", 4859, Url.Action("CustomField", "Repository"), 4859, 40, false);
#nullable restore
#line (140,69)-(140,104) 2 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomFieldsPartial.cshtml"
WriteAttributeValue("", 4899, "/{{customField.CustomFieldId}}", 4899, 30, true);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n                                    <i class=\"far fa-fw fa-eye\"></i> View\r\n                                </a>\r\n\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.Configuration_Repository, _scopedSettings.Settings))
                {
                    if (Gallerel.Libraries.Common.Generic.Strings.Compare(ViewContext.RouteData.Values["Controller"].ToString(), "Admin", true))
                    {

                        WriteLiteral("                                        <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 5492, "\"", 5564, 2);
                        WriteAttributeValue("", 5499, Url.Action("CustomField", "Admin"), 5499, 35, false);
#nullable restore
#line (147,83)-(147,118) 2 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomFieldsPartial.cshtml"
WriteAttributeValue("", 5534, "/{{customField.CustomFieldId}}", 5534, 30, true);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n");

                    }
                    else
                    {

                        WriteLiteral("                                        <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 5803, "\"", 5886, 2);
                        WriteAttributeValue("", 5810, Url.Action("", "Repository"), 5810, 29, false);
#nullable restore
#line (152,62)-(152,108) 2 "D:\CODE\Gallerel\Beta\WebClientCore\Gallerel.WebClientCore.Views\Views\Shared\Admin\Repository\CustomFieldsPartial.cshtml"
WriteAttributeValue("", 5839, "/CustomField/{{customField.CustomFieldId}}/Edit", 5839, 47, true);

#line default
#line hidden
#nullable disable
                        EndWriteAttribute();
                        WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n");

                    }

                    WriteLiteral("                                    <a class=\"dropdown-item dropdown-item-link\" ng-show=\"customField.IsDeleted==false\" data-toggle=\"modal\" data-target=\"#ConfirmModalDelete\" ng-click=\"setSelectedCustomField(customField)\"><i class=\"far fa-fw fa-trash-can\"></i> Delete</a>\r\n                                    <a class=\"dropdown-item dropdown-item-link\" ng-show=\"customField.IsDeleted==true\" data-toggle=\"modal\" data-target=\"#ConfirmModalRestore\" ng-click=\"setSelectedCustomField(customField)\"><i class=\"fas fa-fw fa-trash-restore-alt\"></i> Restore</a>\r\n");
                    Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("customField", true)));
                }

                WriteLiteral("                            </div>\r\n                        </td>\r\n");
            }

            WriteLiteral("                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n    ");
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Custom Field")));

            WriteLiteral("\r\n</div>\r\n\r\n");
            Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart
            {
            NgModel = "tableData",
            DisplayName = "Custom Fields",
            Id = "customfields",
            NumberOfItems = "numberOfItems"
            }));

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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
