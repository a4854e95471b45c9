namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Base;
    using Gallerel.WebClientCore.Models.Parts.Tables;
    using Gallerel.WebClientCore.Models.Parts.Filters;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Permissions;
    using static Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/ServicesPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_ServicesPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            if (Html.IsPermitted(ServiceConfiguration_ServicesPage_AdminPage, _scopedSettings.Settings)) { 
                Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal
                {
                    ModalId = "DuplicateModal",
                    AriaLabelledBy = "duplicateModal",
                    Title = "Duplicate Service: {{selectedService.Name}}",
                    Icon = "<i class=\"far fa-fw fa-clone\"></i>",
                    Text = "Service",
                    JSManager = "duplicateManager",
                }));

                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
                {
                    ConfirmModalId = "ConfirmModalDelete",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Delete",
                    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
                    Text = "Are you sure you want to Delete Service: <strong>{{selectedService.Name}}</strong>?",
                    YesClick = "deleteService()"
                }));

                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
                {
                    ConfirmModalId = "ConfirmModalRestore",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Restore",
                    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
                    Text = "Are you sure you want to Restore Service: <strong>{{selectedService.Name}}</strong>?",
                    YesClick = "restoreService()"
                }));

                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Service")
                {
                    ItemHref = @Url.Action("Service", Html.CurrentController())+"/{{item.id}}",
                    ShowTags = true,
                    SelectDirector = "selectDirectorTags"
                }));

                if (Html.IsAdministrator())
                { 
                    Write(await Html.PartialAsync("Modals/_RepositoryHardDeleteModal", new RepositoryHardDeleteModal
                    {
                        ModalId = "RepositoryHardDeleteModal",
                        Title = "Permanently Delete Services",
                        Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>",
                        JSManager = "hardDeleteModalManager",
                        EntityName = "Service",
                        EntityNamePlural = "Services",
                        ApiRoute = "Services"
                    }));
                } }

            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel
                {
                    JSManager = "apiCalls",
                }));

            WriteLiteral("\r\n\r\n");
            var hasMapify = Html.IsPartActive(GallerelFeatures.Mapify); 

            if (hasMapify)
            {
                WriteLiteral("    <div ng-init=\"hasMapify = true\" class=\"d-none\"></div>\r\n");
            }

            WriteLiteral("\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n        <div class=\"n-filter-item n-filter-text\">\r\n            ");
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart { NgModel = "filters" }));

            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item\">\r\n            ");
            Write(await Html.PartialAsync("Parts/Filters/System", new SystemPart { NgModel = "filters", SelectDirector = "selectDirectorSystems" }));

            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item\">\r\n            ");
            Write(await Html.PartialAsync("Parts/Filters/Direction", new DirectionPart { NgModel = "filters", SelectDirector = "selectDirectorDirections", IconHelper = "directionHelper" }));

            WriteLiteral("\r\n        </div>\r\n");
            if (hasMapify)
            {
                WriteLiteral("            <div class=\"n-filter-item\" data-testid=\"filter-services-componenttype\">\r\n                ");
                Write(await Html.PartialAsync("Parts/Filters/ComponentType", new ComponentTypePart { NgModel = "filters", SelectDirector = "selectDirectorComponentTypes" }));

                WriteLiteral("\r\n            </div>\r\n");
            }

            WriteLiteral("        <div class=\"n-filter-item\">\r\n            ");
            Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart { NgModel = "filters", SelectDirector = "selectDirectorTags", IsMultiple =true }));

            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item n-filter-auto\">\r\n            ");
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart { NgModel = "filters", DisplayName = "Services" }));

            WriteLiteral("\r\n        </div>\r\n\t\t");
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new CustomMetaDataFilterPart { NgModel = "filters.customMetaDatas", RepositoryTypes = CustomMetaDataRepositoryTypes.Services }));

            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel
                {
                    JSManager = "tableData",
                    ShowLoadingNumberOfItemsVariable = "numberOfItems"
                }));

            WriteLiteral("\r\n\r\n<div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n    <div class=\"table-responsive\">\r\n        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n            <thead>\r\n\t\t\t\t<tr>\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "IsDeleted", Text= "", Title = "Is Deleted", NgIf = "filters.includeDeleted"}));

            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Direction", Text= "", Title = "", Class="table-col-direction"}));

            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { IsNameWithChangedCreated = true }));

            WriteLiteral("\r\n                    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Text = "Tags", Title = "Tags"}));

            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Description", Text = "Description", Title = "Description", Class="text-left sortable d-none d-sm-table-cell text-nowrap align-top"}));

            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "System.Name", Text = "System", Title = "System", Class = "text-left sortable d-none d-sm-table-cell text-nowrap align-top" }));

            WriteLiteral("\r\n\t\t\t\t\t\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart { IsHeader = true }));

            WriteLiteral("\r\n\t\t\t\t\t\r\n");
            if (Html.IsPermitted(ServiceConfiguration_ServicesPage_AdminPage, _scopedSettings.Settings)) { 
                WriteLiteral("\t\t\t\t\t\t<th class=\"text-right\">\r\n                            ");
                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart
                    {
                        Actions = [WithSelectedAction.BatchManageTags("batch.tags"), .. WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore", Html.IsAdministrator() ? "hardDelete" : null)]
                    }));

                WriteLiteral("\r\n                        </th>\r\n");
            } 

            WriteLiteral("\t\t\t\t</tr>\r\n\t\t\t</thead>\r\n\t\t\t<tbody>\r\n                <tr ng-repeat=\"service in $data track by service.ServiceId\" ng-class=\"{\'deleted\':(service.IsDeleted == true)}\">\r\n                    <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                        <span class=\"badge badge-danger\" ng-show=\"service.IsDeleted\" title=\"This Service is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                        <span class=\"badge badge-success\" ng-show=\"!service.IsDeleted\" title=\"This Service is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                    </td>\r\n                    <td class=\"table-col-direction\">\r\n                        <div><span ng-bind-html=\"directionHelper.getIcon(service.Direction)\"></span></div>\r\n                    </td>\r\n                    <td class=\"table-col-break-all\">\r\n                        <span ng-bind-html=\"checkIfCompleted(service)\"></span>\r\n");
            if (hasMapify)
            {
                WriteLiteral("                            <span ng-if=\"service.ComponentTypeIconReference || service.IconReference\" style=\"margin-right: 4px;\" class=\"component-type-icon\" title=\"{{service.ComponentTypeName}}\">\r\n                                <component-type-icon type=\"service\" size=\"20\"></component-type-icon>\r\n                            </span>\r\n");
            }

            WriteLiteral("                        ");
            Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, ServiceConfiguration_ServicesPage_AdminPage, "service", ngTable: "tableParams"));

            WriteLiteral("\r\n");
            if (hasMapify)
            {
                WriteLiteral("                            <span ng-if=\"service.ComponentTypeDescription\" class=\"text-muted small ml-1\">&mdash; {{service.ComponentTypeDescription}}</span>\r\n                            <span class=\"c4-info-hover\">\r\n                                <span ng-if=\"service.ComponentTypeCategory\" class=\"badge badge-light-alt badge-sm ml-1\">{{service.ComponentTypeCategory}}</span>\r\n                            </span>\r\n");
            }

            WriteLiteral("                    </td>\r\n                    <td>\r\n                        ");
            Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart { NgModel = "service.Tags", JSManager = "selectDirectorTags" }));

            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-sm-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{service.Description}}\"></div>\r\n                    </td>\r\n                    <td class=\"break-word\" style=\"max-width:500px;\">                        \r\n                        <div class=\"d-flex flex-row flex-nowrap\" style=\"gap:4px;\" ng-if=\"service.System!=null\" title=\"System of the Service\">\r\n                            <span class=\"badge badge-warning\" ng-show=\"service.System.IsDeleted\" title=\"This System is deleted\">\r\n                                <i class=\"far fa-fw fa-triangle-exclamation\"></i> Deleted</span> \r\n\r\n                            ");
            Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.System, "service.System", "{{service.System.SystemId}}", "{{service.System.Name}}", null, "System", false, true, true, null, false, "tableParams"));

            WriteLiteral("\r\n                        </div>\r\n                    </td>\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart { NgModel = "service"}));

            WriteLiteral("\r\n\r\n");
            if (Html.IsPermitted(PermissionObjectTypes.Service, _scopedSettings.Settings))
            { 
                WriteLiteral("                        <td class=\"table-col-md-action text-right align-middle text-nowrap\">\r\n");
                if (Html.IsPermitted(Message, _scopedSettings.Settings))
                {
                    Write(await Html.PartialAsync("Parts/ArticleBadgePart", new ArticleBadgePart("service.ServiceId", "articleBadge.count(service.ServiceId)")));
                }

                WriteLiteral("\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.TransportContract, _scopedSettings.Settings) && Html.IsPermitted(ServiceConfiguration_TransportContractsArea_Page, _scopedSettings.Settings))
                {
                    WriteLiteral("                                <a ng-if=\"service.TransportContracts.length > 0\" class=\"btn btn-primary btn-xs my-1 my-md-0 mr-1\"\r\n                                   title=\"Transport Contracts\"");
                    BeginWriteAttribute("href", "\r\n                                   href=\"", 13050, "\"", 13166, 2);
                    WriteAttributeValue("", 13093, Url.Action("Service", "Admin"), 13093, 31, false);
                    WriteAttributeValue("", 13124, "/{{service.ServiceId}}/?TransportContracts", 13124, 42, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                                    <i class=\"fal fa-microchip fa-fw\"></i>\r\n                                    <span ng-if=\"service.TransportContracts.length > 1\" class=\"badge news-badge\">{{service.TransportContracts.length}}</span>\r\n                                </a>\r\n");
                } 

                WriteLiteral("                            <button class=\"btn btn-primary btn-xs my-1 my-md-0 mr-1\"\r\n                                    ng-click=\"showFull($event, service)\"\r\n                                    title=\"Full Details\">\r\n                                <i class=\"far fa-square-caret-down\"></i>\r\n                                <i class=\"far fa-square-caret-up ng-hide\"></i>\r\n                            </button>\r\n                            <div class=\"btn-group\">\r\n                                <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                                <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                    ");
                Write(await Html.PartialAsync("Parts/OpenLandscapeDropdownMenuPart", new BasePart() {NgModel = "service"}));

                WriteLiteral("\r\n    \r\n                                    ");
                Write(await Html.PartialAsync("Parts/RepositoryDropdownMenuPart", new BasePart() {NgModel = "service"}));

                WriteLiteral("\r\n    \r\n                                    <a class=\"dropdown-item\"");
                BeginWriteAttribute("href", " href=\"", 14833, "\"", 14898, 2);
                WriteAttributeValue("", 14840, Url.Action("Service", controller:"Repository"), 14840, 36, false);
                WriteAttributeValue("", 14876, "/{{service.ServiceId}}", 14876, 22, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                        <i class=\"far fa-fw fa-eye\"></i> View\r\n                                    </a>\r\n");
                if (Html.IsPermitted(ServiceConfiguration_ServicesPage_AdminPage, _scopedSettings.Settings))
                {
                    if (Html.IsAdministrationArea())
                    { 
                        WriteLiteral("                                            <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 15426, "\"", 15486, 2);
                        WriteAttributeValue("", 15433, Url.Action("Service", controller:"Admin"), 15433, 31, false);
                        WriteAttributeValue("", 15464, "/{{service.ServiceId}}", 15464, 22, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
                    }
                    else
                    {
                        WriteLiteral("                                            <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 15837, "\"", 15908, 2);
                        WriteAttributeValue("", 15844, Url.Action("", controller:"Repository"), 15844, 29, false);
                        WriteAttributeValue("", 15873, "/Service/{{service.ServiceId}}/Edit", 15873, 35, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
                    }

                    if (Html.IsPermitted(ServiceCopy, _scopedSettings.Settings))
                    {
                        WriteLiteral("                                            <a class=\"dropdown-item dropdown-item-link\" ng-show=\"service.IsDeleted==false\" ng-click=\"duplicateSelectedService(service)\">\r\n                                                <i class=\"fal fa-fw fa-clone\"></i> Duplicate\r\n                                            </a>\r\n");
                    }

                    Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("service", true)));
                } 

                WriteLiteral("    \r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
                Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Service", "service.ServiceId")));

                WriteLiteral("\r\n    \r\n");
                if (Html.IsPermitted(ServiceConfiguration_ServicesPage_AdminPage, _scopedSettings.Settings))
                {
                    WriteLiteral("                                        <div class=\"dropdown-divider\"></div>\r\n");
                    Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("service") { HardDeleteNgClick = Html.IsAdministrator() ? "hardDelete.confirm([service])" : null }));
                } 

                WriteLiteral("                                </div>\r\n                            </div>\r\n");
                if (Html.IsPermitted(ServiceConfiguration_ServicesPage_AdminPage, _scopedSettings.Settings))
                {
                    WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
                    Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart { Row="service",RowId="service.ServiceId"}));

                    WriteLiteral("\r\n                                </span>\r\n");
                } 

                WriteLiteral("                        </td>\r\n");
            } 

            WriteLiteral("                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n    ");
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Service")));

            WriteLiteral("\r\n</div>\r\n");
            Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart() { NgModel = "tableData", DisplayName = "Services", Id = "services", NumberOfItems = "numberOfItems" }));
        }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public ScopedSettings _scopedSettings { get; private set; } = default!;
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
