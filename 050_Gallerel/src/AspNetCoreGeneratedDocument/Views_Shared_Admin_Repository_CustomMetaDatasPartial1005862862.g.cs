#pragma warning disable 1591
namespace AspNetCoreGeneratedDocument
{
    using System.Collections.Generic;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore.Extensions;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/CustomMetaDatasPartial.cshtml")]
    internal sealed class Views_Shared_Admin_Repository_CustomMetaDatasPartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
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
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }

        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            IHtmlContent content;

            if (Html.IsPermitted(PermissionObjectTypes.WriteCustomMetaData, _scopedSettings.Settings))
            {
                content = await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedModalsPart("Custom Metadata", "Custom Metadata") { ItemHref = Url.Action("CustomMetaData", Html.CurrentController()) + "/{{item.id}}", ShowTags = true, SelectDirector = "selectDirectorTags" });
                Write(content);

                content = await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal()
                {
                    ConfirmModalId = "ConfirmModalDelete",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Delete",
                    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
                    Text = $"Are you sure you want to Delete Custom Metadata: <strong>{{{{selectedCustomMetaData.Name}}}}</strong>? ",
                    YesClick = "deleteCustomMetaData()"
                });
                Write(content);

                content = await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal()
                {
                    ConfirmModalId = "ConfirmModalRestore",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Restore",
                    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
                    Text = $"Are you sure you want to Restore Custom Metadata: <strong>{{{{selectedCustomMetaData.Name}}}}</strong>?",
                    YesClick = "restoreCustomMetaData()"
                });
                Write(content);
            }

            content = await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel()
            {
                JSManager = "apiCalls"
            });
            Write(content);

            WriteLiteral("\r\n\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n            <div class=\"n-filter-item n-filter-text\">\r\n                ");
            content = await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart()
            {
                NgModel = "filters"
            });
            Write(content);

            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item\">\r\n                ");
            content = await Html.PartialAsync("Parts/Filters/CustomMetaDataType", new Gallerel.WebClientCore.Models.Parts.Filters.CustomMetaDataTypePart()
            {
                NgModel = "filters",
                SelectDirector = "selectDirectorCustomMetaDataTypes",
                IconHelper = "CustomMetaDataHelper"
            });
            Write(content);

            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item\">\r\n                ");
            content = await Html.PartialAsync("Parts/Filters/Tag", new Gallerel.WebClientCore.Models.Parts.Filters.TagPart()
            {
                NgModel = "filters",
                SelectDirector = "selectDirectorTags",
                IsMultiple = true
            });
            Write(content);

            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item n-filter-auto\">\r\n                ");
            content = await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart()
            {
                NgModel = "filters",
                DisplayName = "Custom Metadata"
            });
            Write(content);

            WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
            content = await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel()
            {
                JSManager = "tableData",
                ShowLoadingNumberOfItemsVariable = "numberOfItems"
            });
            Write(content);

            WriteLiteral("\r\n\r\n<div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n    <div class=\"table-responsive\">\r\n        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n            <thead>\r\n                ");
            content = await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
            {
                Sortable = "IsDeleted",
                Text = "",
                Title = "Is Deleted",
                NgIf = "filters.includeDeleted"
            });
            Write(content);

            WriteLiteral("\r\n                ");
            content = await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
            {
                IsNameWithChangedCreated = true
            });
            Write(content);

            WriteLiteral("\r\n\t\t\t\t\t");
            content = await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
            {
                Text = "Tags",
                Title = "Tags"
            });
            Write(content);

            WriteLiteral("\r\n                ");
            content = await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
            {
                Sortable = "Description",
                Text = "Description",
                Title = "Description",
                Class = "text-left sortable d-none d-sm-table-cell align-top text-nowrap"
            });
            Write(content);

            WriteLiteral("\r\n\t\t\t\t");
            content = await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
            {
                Text = "Data Type"
            });
            Write(content);

            WriteLiteral("\r\n\t\t\t\t");
            content = await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart()
            {
                Sortable = "RepositoryTypes",
                Text = "Repository Items"
            });
            Write(content);

            WriteLiteral("\r\n");
            if (Html.IsPermitted(PermissionObjectTypes.WriteUsers, _scopedSettings.Settings))
            {
                WriteLiteral("                    <th class=\"text-right\">\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.WriteCustomMetaData, _scopedSettings.Settings))
                {
                    var actions = new List<Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction>()
                    {
                        Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchManageTags("batch.tags")
                    };
                    actions.AddRange(Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchDeleteRestore("batch"));

                    content = await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedPart()
                    {
                        Actions = actions
                    });
                    Write(content);
                }
                WriteLiteral("                    </th>\r\n");
            }

            WriteLiteral("            </thead>\r\n            <tbody>\r\n                <tr ng-repeat=\"customMetaData in $data track by customMetaData.CustomMetaDataId\" ng-class=\"{'deleted':(customMetaData.IsDeleted == true)}\">\r\n                    <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                        <span class=\"badge badge-danger\" ng-show=\"customMetaData.IsDeleted\" title=\"This Custom Metadata is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                        <span class=\"badge badge-success\" ng-show=\"!customMetaData.IsDeleted\" title=\"This Custom Metadata is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                    </td>\r\n                    <td class=\"table-col-break-all\">\r\n                        ");
            Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.WriteCustomMetaData, "customMetaData", null,
                null, null, null, false, false, false, null,
                true, "tableParams",
                null, false, null, true));

            WriteLiteral("\r\n                    </td>\r\n                    <td>\r\n                        ");
            content = await Html.PartialAsync("Parts/Filters/TagButton", new Gallerel.WebClientCore.Models.Parts.TagsPart()
            {
                NgModel = "customMetaData.Tags",
                JSManager = "selectDirectorTags"
            });
            Write(content);

            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-sm-table-cell\" header-class=\"'d-none d-sm-table-cell'\">\r\n                        <div valrito-read-more valrito-text=\"{{customMetaData.Description}}\"></div>\r\n                    </td>\r\n                    <td>\r\n                        {{getDataTypeName(customMetaData.DataType)}}\r\n                    </td>\r\n                    <td>\r\n                        <div class=\"hidden\"></div>\r\n                        <div class=\"d-inline-block fa-fw mr-1\" ng-repeat=\"icon in repositoryIconsById[customMetaData.CustomMetaDataId]\">\r\n                            <div class=\"fa-fw fa-layers ng-hide \" title=\"{{icon.title}}\" ng-show=\"icon.show\">\r\n                                <i ng-class=\"icon.class\"></i>\r\n                                <i class=\"fas fa-circle text-white\" ng-if=\"icon.required\" data-fa-transform=\"shrink-4 right-6 down-5\"></i>\r\n                                <i class=\"far fa-lock text-black-50\" ng-if=\"icon.required\" data-fa-transform=\"shrink-4 right-6 down-5\"></i>\r\n                                <i class=\"fas fa-circle text-white\" ng-if=\"icon.warning\" data-fa-transform=\"shrink-4 right-6 down-5\"></i>\r\n                                <i class=\"far fa-triangle-exclamation text-warning\" ng-if=\"icon.warning\" data-fa-transform=\"shrink-4 right-6 down-5\"></i>\r\n                            </div>\r\n                        </div>\r\n                    </td>\r\n");
            if (Html.IsPermitted(PermissionObjectTypes.WriteUsers, _scopedSettings.Settings))
            {
                WriteLiteral("                        <td class=\"table-col-action text-right align-middle\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item\"");
                BeginWriteAttribute("href", " href=\"", 8941, "\"", 9027, 2);
                WriteAttributeValue("", 8948, Url.Action("CustomMetaData", "Repository"), 8948, 43, false);
                WriteAttributeValue("", 8991, "/{{customMetaData.CustomMetaDataId}}", 8991, 36, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                    <i class=\"far fa-fw fa-eye\"></i> View\r\n                                </a>\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.WriteCustomMetaData, _scopedSettings.Settings))
                {
                    if (Html.IsAdministrationArea())
                    {
                        WriteLiteral("                                        <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 9534, "\"", 9615, 2);
                        WriteAttributeValue("", 9541, Url.Action("CustomMetaData", "Admin"), 9541, 38, false);
                        WriteAttributeValue("", 9579, "/{{customMetaData.CustomMetaDataId}}", 9579, 36, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                        </a>\r\n");
                    }
                    else
                    {
                        WriteLiteral("                                        <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 9942, "\"", 10034, 2);
                        WriteAttributeValue("", 9949, Url.Action("", "Repository"), 9949, 29, false);
                        WriteAttributeValue("", 9978, "/CustomMetaData/{{customMetaData.CustomMetaDataId}}/Edit", 9978, 56, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                        </a>\r\n");
                    }
                    content = await Html.PartialAsync("Export/ExportButton", new Gallerel.WebClientCore.Models.Parts.ExportButtonPart("customMetaData", true));
                    Write(content);
                }

                WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
                content = await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("CustomMetaData", "customMetaData.CustomMetaDataId"));
                Write(content);

                WriteLiteral("\r\n\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.WriteCustomMetaData, _scopedSettings.Settings))
                {
                    WriteLiteral("                                    <div class=\"dropdown-divider\"></div>\r\n");
                    content = await Html.PartialAsync("Parts/Tables/_RowActions", new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("customMetaData"));
                    Write(content);
                }

                WriteLiteral("                            </div>\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.WriteCustomMetaData, _scopedSettings.Settings))
                {
                    WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
                    content = await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedRowPart()
                    {
                        Row = "customMetaData",
                        RowId = "customMetaData.CustomMetaDataId"
                    });
                    Write(content);
                    WriteLiteral("\r\n                                </span>\r\n");
                }

                WriteLiteral("                        </td>\r\n");
            }

            WriteLiteral("                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n    ");
            content = await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Custom Metadata"));
            Write(content);

            WriteLiteral("\r\n</div>\r\n");
            content = await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart()
            {
                NgModel = "tableData",
                DisplayName = "Custom Metadata",
                Id = "custommetadata",
                NumberOfItems = "numberOfItems"
            });
            Write(content);
        }
    }
}
#pragma warning restore 1591
