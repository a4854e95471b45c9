#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Razor;
    using global::Gallerel.Libraries.Authorization.Policies;
    using global::Gallerel.Libraries.Model.Config;
    using global::Gallerel.Libraries.Model.Config.Permissions;
    using global::Gallerel.Libraries.Models.Generic;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Modals;
    using global::Gallerel.WebClientCore.Models.Panels;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Models.Parts.Filters;
    using global::Gallerel.WebClientCore.Models.Parts.Tables;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/MapsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Admin_Repository_MapsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<
#nullable restore
object
#nullable disable
>
    #nullable disable
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            if (Html.IsPermitted(PermissionObjectTypes.Map_Deploy, _scopedSettings.Settings))
            {
                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Map")
                {
                    ItemHref = Url.Action("Map", Html.CurrentController()) + "/{{item.id}}",
                    ShowTags = true,
                    SelectDirector = "selectDirectorTags"
                }));

                Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal
                {
                    ModalId = "DuplicateModal",
                    AriaLabelledBy = "duplicateModal",
                    Title = "Duplicate Map: {{selectedMap.Name}}",
                    Text = "Map",
                    Icon = "<i class=\"far fa-fw fa-clone\"></i>",
                    JSManager = "duplicateManager",
                }));

                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
                {
                    ConfirmModalId = "ConfirmModalDelete",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Delete",
                    Text = "Are you sure you want to delete map <strong>{{selectedMap.Name}}</strong>?",
                    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
                    YesClick = "deleteMap()",
                }));

                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
                {
                    ConfirmModalId = "ConfirmModalRestore",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Restore",
                    Text = "Are you sure you want to restore map <strong>{{selectedMap.Name}}</strong>?",
                    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
                    YesClick = "restoreMap()",
                }));
            }

            WriteLiteral("\r\n");
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "apiCalls" }));
            WriteLiteral("\r\n\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n            <div class=\"n-filter-item n-filter-text\">\r\n                ");
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart { NgModel = "filters" }));
            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item\">\r\n                ");
            Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart { NgModel = "filters", SelectDirector = "selectDirectorTags", IsMultiple = true }));
            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item n-filter-auto\">\r\n                ");
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart { NgModel = "filters", DisplayName = "Maps" }));
            WriteLiteral("\r\n            </div>\r\n\t\t\t");
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new CustomMetaDataFilterPart { NgModel = "filters.customMetaDatas", RepositoryTypes = CustomMetaDataRepositoryTypes.Maps }));
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));
            WriteLiteral("\r\n\r\n<div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n    <div class=\"table-responsive\">\r\n        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n            <thead>\r\n                <tr>\r\n                    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted" }));
            WriteLiteral("\r\n                    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { IsNameWithChangedCreated = true }));
            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Text = "Tags", Title = "Tags" }));
            WriteLiteral("\r\n                    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell text-nowrap align-top" }));
            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart
            {
                IsHeader = true
            }));
            WriteLiteral("\r\n");
            if (Html.IsPermitted(PermissionObjectTypes.Map, _scopedSettings.Settings))
            {
                WriteLiteral("                        <th class=\"text-right\">\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.Map_Deploy, _scopedSettings.Settings))
                {
                    var batchActions = new List<WithSelectedAction>
                    {
                        WithSelectedAction.BatchManageTags("batch.tags")
                    };
                    batchActions.AddRange(WithSelectedAction.BatchDeleteRestore("batch"));

                    Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart
                    {
                        Actions = batchActions
                    }));
                }
                WriteLiteral("                        </th>\r\n");
            }

            WriteLiteral(@"                </tr>
            </thead>
            <tbody>
                <tr ng-repeat=""map in $data track by map.MapId"">
                    <td ng-if=""filters.includeDeleted"" class=""table-col-deleted"">
                        <span class=""badge badge-danger"" ng-show=""map.IsDeleted"" title=""This map is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                        <span class=""badge badge-success"" ng-show=""!map.IsDeleted"" title=""This map is available""><i class=""far fa-fw fa-check""></i> Available</span>
                    </td>
                    <td class=""table-col-break-all"">
                        ");
            Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.Map_Deploy, "map", "{{map.MapId}}", null, null, "Map", false, false, false, null, true, "tableParams", Html.IsPermitted(PermissionObjectTypes.Map_Deploy, _scopedSettings.Settings) ? new List<(string, string, string)> {("Open Designer", "%editUrl%?designer=1", "far fa-fw fa-arrow-progress")} : null));

            WriteLiteral("\r\n                    </td>\r\n                    <td>\r\n                        ");
            Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart { NgModel = "map.Tags", JSManager = "selectDirectorTags" }));

            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-sm-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{map.Description}}\"></div>\r\n                    </td>\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart { NgModel = "map" }));
            WriteLiteral("\r\n");
            if (Html.IsPermitted(PermissionObjectTypes.Map, _scopedSettings.Settings))
            {
                WriteLiteral(@"                        <td class=""table-col-md-action text-right align-middle"">
                            <button class=""btn btn-primary btn-xs dropdown-toggle"" data-boundary=""window"" data-toggle=""dropdown"">
                                Action
                            </button>

                            <div class=""dropdown-menu dropdown-menu-right"">
                                <a class=""dropdown-item""");
                BeginWriteAttribute("href", " href=\"", 8405, "\"", 8458, 2);
                WriteAttributeValue("", 8412, Url.Action("Map", "Repository"), 8412, 32, false);
                WriteAttributeValue("", 8444, "/{{map.MapId}}", 8444, 14, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                    <i class=\"far fa-fw fa-eye\"></i> View Map\r\n                                </a>\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.Map_Deploy, _scopedSettings.Settings))
                {
                    if (Html.IsAdministrationArea())
                    {
                        WriteLiteral("                                        <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 8914, "\"", 8962, 2);
                        WriteAttributeValue("", 8921, Url.Action("Map", "Admin"), 8921, 27, false);
                        WriteAttributeValue("", 8948, "/{{map.MapId}}", 8948, 14, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-pen-to-square\"></i> Edit Map\r\n                                        </a>\r\n                                        <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 9173, "\"", 9232, 2);
                        WriteAttributeValue("", 9180, Url.Action("Map", "Admin"), 9180, 27, false);
                        WriteAttributeValue("", 9207, "/{{map.MapId}}?designer=1", 9207, 25, true);
                        EndWriteAttribute();
                        WriteLiteral(@">
                                            <i class=""far fa-fw fa-arrow-progress""></i> Open Designer
                                        </a>
");
                    }
                    else
                    {
                        WriteLiteral(@"                                        <a class=""dropdown-item""");
                        BeginWriteAttribute("href", " href=\"", 9569, "\"", 9628, 2);
                        WriteAttributeValue("", 9576, Url.Action("", "Repository"), 9576, 29, false);
                        WriteAttributeValue("", 9605, "/Map/{{map.MapId}}/Edit", 9605, 23, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-pen-to-square\"></i> Edit Map\r\n                                        </a>\r\n                                        <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 9839, "\"", 9909, 2);
                        WriteAttributeValue("", 9846, Url.Action("", "Repository"), 9846, 29, false);
                        WriteAttributeValue("", 9875, "/Map/{{map.MapId}}/Edit?designer=1", 9875, 34, true);
                        EndWriteAttribute();
                        WriteLiteral(@">
                                            <i class=""far fa-fw fa-arrow-progress""></i> Open Designer
                                        </a>
");
                    }

                    if (Html.IsPermitted(PermissionObjectTypes.Map_Adopt, _scopedSettings.Settings))
                    {
                        WriteLiteral(@"                                        <a class=""dropdown-item dropdown-item-link"" ng-show=""map.IsDeleted == false"" ng-click=""duplicateSelectedMap(map)"">
                                            <i class=""fal fa-fw fa-clone""></i> Duplicate
                                        </a>
");
                    }

                    Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("map")));
                }

                WriteLiteral("                            </div>\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.Map_Deploy, _scopedSettings.Settings))
                {
                    WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
                    Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox",
                    new WithSelectedRowPart
                    {
                        Row = "map",
                        RowId = "map.MapId"
                    }));

                    WriteLiteral("\r\n                                </span>\r\n");
                }

                WriteLiteral("                        </td>\r\n");
            }

            WriteLiteral("                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n    ");
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Map")));
            WriteLiteral("\r\n</div>\r\n\r\n");
            Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart { NgModel = "tableData", DisplayName = "Maps", Id = "maps", NumberOfItems = "numberOfItems" }));
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<
#nullable restore
object
#nullable disable
        > Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
