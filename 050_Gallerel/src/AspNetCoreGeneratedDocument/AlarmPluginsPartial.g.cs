#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Gallerel;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Filters;
    using Gallerel.WebClientCore.Models.Parts.Filters.Base;
    using Gallerel.WebClientCore.Models.Parts.Tables;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
#nullable restore
#line (1,7)-(3,7) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/AlarmPlugins/AlarmPluginsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_AlarmPlugins_AlarmPluginsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 0219
        private string __tagHelperStringValueBuffer = null;
        #pragma warning restore 0219
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div ng-controller=\"alarmPluginsController\">\r\n\r\n    ");
#nullable restore
#line (18,6)-(24,6) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal() {
            ConfirmModalId = "ConfirmModalDelete",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Delete",
            Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
            Text = "Are you sure you want to delete Alarm Plugin: <strong>{{selectedAlarmPlugin.Name}}</strong>?",
            YesClick = "deleteAlarmPlugin()",
        }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n    ");
#nullable restore
#line (25,6)-(31,6) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal() {
            ConfirmModalId = "ConfirmModalDeletePermanently",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Delete Permanently",
            Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>",
            Text = "Are you sure you want to <span class='text-danger'>permanently delete</span> Alarm Plugin: <strong>{{selectedAlarmPlugin.Name}}</strong>? This action can not be undone.",
            YesClick = "permanentlyDeleteAlarmPlugin()",
        }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (32,6)-(38,6) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal() {
            ConfirmModalId = "ConfirmModalRestore",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Restore",
            Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
            Text = "Are you sure you want to Restore Alarm Plugin: <strong>{{selectedAlarmPlugin.Name}}</strong>?",
            YesClick = "restoreAlarmPlugin()",
        }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n    ");
#nullable restore
#line (39,6)-(40,60) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() {
            JSManager = "apiCalls"
        }

    ));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
#nullable restore
#line (45,21)-(46,69) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart() {
                        NgModel = "filters"
                    }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
#nullable restore
#line (49,21)-(50,102) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Filters/MonitorView", new SelectDirectorPart() {
                        NgModel = "filters",
                        SelectDirector = "selectDirectorMonitorViews"
                    }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
#nullable restore
#line (53,21)-(54,74) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart() {
                        NgModel = "filters",
                        DisplayName = "Alarm Plugins"
                    }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    ");
#nullable restore
#line (59,6)-(60,100) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() {
            JSManager = "tableData",
            ShowLoadingNumberOfItemsVariable = "numberOfItems"
        }

    ));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
#nullable restore
#line (67,26)-(68,256) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (69,26)-(70,90) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { IsNameWithChangedCreated = true }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (71,26)-(72,115) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "AlarmPluginType", Text = "Type", Title = "Type" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (73,26)-(74,141) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "", Text = "Monitor Views", Title = "Monitor Views", ThStyle = "max-width:500px" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (75,26)-(76,184) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() { Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell align-top" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t\t<th></th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                <tbody>\r\n                    <tr ng-repeat=\"alarmPlugin in $data track by alarmPlugin.AlarmId\">\r\n                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"alarmPlugin.IsDeleted\" title=\"This Alarm Plugin is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!alarmPlugin.IsDeleted\" title=\"This Alarm Plugin is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                        </td>\r\n                        <td>\r\n\t\t\t\t\t\t    ");
#nullable restore
#line (91,26)-(95,82) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.AlarmPlugin, "alarmPlugin", "{{alarmPlugin.AlarmId}}", null, null, "AlarmPlugin", false, false, false, null, true, "tableParams", new List<(string text, string action, string icon)>() { (text: "Configure", action: Url.Action("AlarmPlugin", "Admin") + "/{{alarmPlugin.AlarmId}}?configure", icon: "far fa-wrench") }, false, null, true));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                        </td>\r\n                        <td>\r\n                            {{alarmPlugin.Assembly.Type}}\r\n                        </td>\r\n                        <td style=\"max-width:500px;\">\r\n                            <div class=\"d-flex flex-column\" style=\"gap:4px;\">\r\n                                <div class=\"d-flex flex-row align-items-center w-100\"\r\n                                    style=\"gap:4px;\"\r\n                                    ng-repeat=\"mv in monitorViewsByAlarmId[alarmPlugin.AlarmId] | limitTo: 10\"\r\n                                    title=\"{{mv.Description}}\">\r\n                                    <span class=\"badge badge-warning flex-shrink-0\" ng-show=\"mv.IsDeleted\" title=\"This Monitor View is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n\r\n                                    ");
#nullable restore
#line (102,36)-(108,77) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.MonitorViewView, "mv", "{{mv.MonitorViewId}}", "{{mv.Name}}", "{{mv.Description}}", "MonitorView", false, false, true, null, false, "tableParams", null, true, null, true));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                                </div>\r\n                                <div ng-show=\"monitorViewsByAlarmId[alarmPlugin.AlarmId].length > 10\">\r\n                                    ... +{{monitorViewsByAlarmId[alarmPlugin.AlarmId].length - 10}} Monitor Views\r\n                                </div>\r\n                            </div>\r\n                        </td>\r\n                        <td class=\"d-none d-sm-table-cell\">\r\n                            <div valrito-read-more valrito-text=\"{{alarmPlugin.Description}}\"></div>\r\n                        </td>\r\n                        <td class=\"table-col-action text-right align-middle\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 8346, "\"", 8412, 2);
            WriteAttributeValue("", 8353, Url.Action("AlarmPlugin", "Admin"), 8353, 35, false);
            WriteAttributeValue("", 8388, "/{{alarmPlugin.AlarmId}}", 8388, 24, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line (125,33)-(126,147) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Alarm", "alarmPlugin.AlarmId")));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n");
            WriteLiteral("                                ");
#nullable restore
#line (130,33)-(131,252) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("alarmPlugin") { Protected = "alarmPlugin.IsDefault", ProtectedReason = "Shipped by Gallerel: can't be deleted.", HardDeleteModalId = Html.IsAdministrator() ? "ConfirmModalDeletePermanently" : null, HardDeleteNgShow = "alarmPlugin.IsDeleted==true && !(monitorViewsByAlarmId[alarmPlugin.AlarmId].length > 0)" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line (131,255)-(135,33) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
                                if (Html.IsAdministrator())
                                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                    <span class=\"dropdown-item-text small text-black-50 ng-hide\" ng-show=\"!alarmPlugin.IsDefault && alarmPlugin.IsDeleted==true && monitorViewsByAlarmId[alarmPlugin.AlarmId].length > 0\">\r\n                                        To delete an Alarm Plugin permanently, you must unassign all Monitor Views from it first.\r\n                                    </span>\r\n");
#nullable restore
#line (139,1)-(141,33) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                            </div>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
#nullable restore
#line (146,10)-(147,128) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Alarm Plugin")));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n    </div>\r\n\r\n     ");
#nullable restore
#line (149,7)-(150,150) "Z:\_Source\Gallerel-Source-Code-v7.0\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\AlarmPlugins\AlarmPluginsPartial.cshtml"
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart() { NgModel = "tableData", DisplayName = "Alarm Plugins", Id = "alarmplugins", NumberOfItems = "numberOfItems" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
