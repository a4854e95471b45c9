/*
 * Renders the domain list fragment in one pass: modals and message panels first, then a filter
 * bar, then an AngularJS ng-table whose rows are repeated in the browser over $data. Server-side
 * checks decide which markup is emitted at all. WebAdminRepository gates the modals, edit,
 * duplicate and bulk actions, WebMonitorExtended gates the whole action column, administrator
 * status gates permanent deletion, and hasMapify gates the component-type filter and cells. No
 * domain data is written here; expressions such as {{domain.DomainId}} stay in the HTML for the
 * client controller, which must provide filters, tableParams, selectedDomain, numberOfItems and
 * the functions the markup calls.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Tables;
    using Gallerel.WebClientCore.Models.Parts.Filters;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Permissions;

    /// <summary>
    /// The Identifier ties this class to the view path, so a PartialAsync call for that path
    /// renders this fragment.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/DomainsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_DomainsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Output follows the order of the Write calls. Each awaited PartialAsync renders a child
        /// view with the model given, and Write adds its HTML to this page's output.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // Only show Modals if permitted
            if (Html.IsPermitted(PermissionObjectTypes.WebAdminRepository, _scopedSettings.Settings))
            {
                // The title holds an Angular interpolation that is resolved in the browser, so
                // selectedDomain must already be set on the scope when the modal opens. JSManager
                // names the scope object that drives the modal.
                Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal
                {
                    ModalId = "DuplicateModal",
                    AriaLabelledBy = "duplicateModal",
                    Title = "Duplicate '{{selectedDomain.Name}}' Domain",
                    Text = "Domain",
                    Icon = "<i class=\"far fa-fw fa-clone\"></i>",
                    JSManager = "duplicateManager"
                }));
                // YesClick is an Angular expression run when the user confirms. deleteDomain() and
                // restoreDomain() below both act on the same selectedDomain that the row actions
                // set.
                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Text = "Are you sure you want to delete Domain <strong>{{selectedDomain.Name}}</strong>?", Icon = $"<i class=\"far fa-fw fa-trash-can\"></i>", YesClick = "deleteDomain()" }));
                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Text = "Are you sure you want to restore Domain <strong>{{selectedDomain.Name}}</strong>?", Icon = $"<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", YesClick = "restoreDomain()" }));
                // The item link is built from the controller that is rendering the page, so it
                // points at the Admin or Repository Domain action as appropriate. The id segment
                // is filled in the browser from each listed item. The tag selector name matches
                // the tag filter and the row tag buttons.
                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Domain") { ItemHref = Url.Action("Domain", Html.CurrentController()) + "/{{item.id}}", ShowTags = true, SelectDirector = "selectDirectorTags" }));
                // Nested inside the WebAdminRepository check, so this modal needs both that
                // permission and administrator status. Its JSManager "hardDeleteModalManager" is
                // separate from the "hardDelete" name that the bulk and row actions call.
                if (Html.IsAdministrator())
                {
                    Write(await Html.PartialAsync("Modals/_RepositoryHardDeleteModal", new RepositoryHardDeleteModal { ModalId = "RepositoryHardDeleteModal", Title = "Permanently Delete Domains", Icon = $"<i class=\"far fa-fw fa-trash-xmark\"></i>", JSManager = "hardDeleteModalManager", EntityName = "Domain", EntityNamePlural = "Domains", ApiRoute = "Domains" }));
                }
            }
            // Emitted for every user, outside the permission block, so API call messages show even
            // when the modals are left out.
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "apiCalls" }));
            WriteLiteral("\r\n\r\n");
            // Read once and reused for the filter bar, the name cell icon and the component-type
            // details, so these stay consistent within one response. The hidden ng-init also puts
            // the flag on the Angular scope for client code.
            bool hasMapify = Html.IsPartActive(GallerelFeatures.Mapify);
            if (hasMapify)
            {
                WriteLiteral("    <div ng-init=\"hasMapify = true\" class=\"d-none\"></div>\r\n");
            }
            WriteLiteral(@"
<div class=""n-filter-container bg-dark rounded-top"">
    <div class=""n-filter-bar"">
        <div class=""n-filter-grid"">
        <div class=""n-filter-item n-filter-text"">
            ");
            // Every filter part binds to the same "filters" object, so the client receives one
            // object carrying each filter's value.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart { NgModel = "filters" }));
            WriteLiteral("\r\n        </div>\r\n");
            if (hasMapify)
            {
                WriteLiteral("            <div class=\"n-filter-item\" data-testid=\"filter-domains-componenttype\">\r\n                ");
                // Only emitted when hasMapify is true; otherwise the component-type filter never
                // appears and no value for it is bound.
                Write(await Html.PartialAsync("Parts/Filters/ComponentType", new ComponentTypePart { NgModel = "filters", SelectDirector = "selectDirectorComponentTypes" }));
                WriteLiteral("\r\n            </div>\r\n");
            }
            WriteLiteral("        <div class=\"n-filter-item\">\r\n            ");
            // IsMultiple allows several tags at once. "selectDirectorTags" is the same manager
            // name that the bulk modal and the row tag buttons use.
            Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart { NgModel = "filters", SelectDirector = "selectDirectorTags", IsMultiple = true }));
            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item n-filter-auto\">\r\n            ");
            // The "Is Deleted" header and the matching row cell both depend on
            // filters.includeDeleted through ng-if, so this toggle adds or removes that column as
            // a whole.
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart { NgModel = "filters", DisplayName = "Domains" }));
            WriteLiteral("\r\n        </div>\r\n        ");
            // Custom metadata filters bind to a nested property, filters.customMetaDatas, and are
            // limited to metadata defined for domains.
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new CustomMetaDataFilterPart { NgModel = "filters.customMetaDatas", RepositoryTypes = CustomMetaDataRepositoryTypes.Domains }));
            WriteLiteral(@"
        </div>
    </div>
</div>

");
            // This panel reports loading through "numberOfItems". The table wrapper below shows
            // only when that count is above zero, and the ng-hide class keeps it hidden until
            // Angular has evaluated it.
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));
            WriteLiteral("\r\n\r\n<div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n    <div class=\"table-responsive\">\r\n        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n\t\t\t<thead>\r\n\t\t\t\t<tr>\r\n\t\t\t\t\t");
            // Sorts on IsDeleted and uses the same ng-if as the row's deleted cell, so header and
            // body keep the same number of columns.
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "IsDeleted", Text = string.Empty, Title = "Is Deleted", NgIf = "filters.includeDeleted" }));
            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { IsNameWithChangedCreated = true }));
            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Text = "Tags", Title = "Tags" }));
            WriteLiteral("\r\n\t\t\t\t\t");
            // The d-none d-sm-table-cell classes hide this column below the small breakpoint; the
            // row's description cell uses the same classes so the two line up.
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-sm-table-cell text-nowrap align-top" }));
            WriteLiteral("\r\n\r\n\t\t\t\t\t");
            // The header form of the custom metadata part (IsHeader). Its row form further down
            // binds to "domain", and both must be emitted together or the columns shift.
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart { IsHeader = true }));
            WriteLiteral("\r\n\r\n");
            // The same WebMonitorExtended check wraps the action cell in each row, so the header
            // cell and row cells appear or vanish together.
            if (Html.IsPermitted(PermissionObjectTypes.WebMonitorExtended, _scopedSettings.Settings))
            {
                WriteLiteral("\t\t\t\t\t\t<th class=\"text-right\">\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.WebAdminRepository, _scopedSettings.Settings))
                {
                    // The spread inserts every action that BatchDeleteRestore returns after the
                    // tag action. The hard-delete name is passed only for administrators; for
                    // everyone else it is null.
                    Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart
                    {
                        Actions =
                        [
                            WithSelectedAction.BatchManageTags("batch.tags"),
                            .. WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore", Html.IsAdministrator() ? "hardDelete" : null)
                        ]
                    }));
                }
                WriteLiteral("                        </th>\r\n");
            }
            // Rows are keyed by DomainId. AngularJS ng-repeat raises a duplicate-key error if two
            // rows share a DomainId, so ids in $data must be unique.
            WriteLiteral("\t\t\t\t</tr>\r\n\t\t\t</thead>\r\n            <tbody>\r\n                <tr ng-repeat=\"domain in $data track by domain.DomainId\">\r\n                    <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                        <span class=\"badge badge-danger\" ng-show=\"domain.IsDeleted\" title=\"This Domain is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                        <span class=\"badge badge-success\" ng-show=\"!domain.IsDeleted\" title=\"This Domain is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                    </td>\r\n                    <td class=\"table-col-break-all\">\r\n");
            if (hasMapify)
            {
                // The icon appears only when the row has a component-type icon reference or its
                // own icon reference. The hover title shows the component type name.
                WriteLiteral("                            <span ng-if=\"domain.ComponentTypeIconReference || domain.IconReference\" style=\"margin-right: 4px;\" class=\"component-type-icon\" title=\"{{domain.ComponentTypeName}}\">\r\n                                <component-type-icon type=\"domain\" size=\"20\"></component-type-icon>\r\n                            </span>\r\n");
            }
            WriteLiteral("                        ");
            // Renders the name cell for the "domain" row variable, checking WebAdminRepository
            // with the current settings.
            Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.WebAdminRepository, "domain"));
            WriteLiteral("\r\n");
            if (hasMapify)
            {
                WriteLiteral("                            <span ng-if=\"domain.ComponentTypeDescription\" class=\"text-muted small ml-1\">&mdash; {{domain.ComponentTypeDescription}}</span>\r\n                            <span class=\"c4-info-hover\">\r\n                                <span ng-if=\"domain.ComponentTypeCategory\" class=\"badge badge-light-alt badge-sm ml-1\">{{domain.ComponentTypeCategory}}</span>\r\n                            </span>\r\n");
            }
            WriteLiteral("                    </td>\r\n\r\n                    <td>\r\n                        ");
            // Binds the row's Tags through the shared "selectDirectorTags" manager used by the tag
            // filter.
            Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart { NgModel = "domain.Tags", JSManager = "selectDirectorTags" }));
            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-sm-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{domain.Description}}\"></div>\r\n                    </td>\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart { NgModel = "domain" }));
            WriteLiteral("\r\n");
            if (Html.IsPermitted(PermissionObjectTypes.WebMonitorExtended, _scopedSettings.Settings))
            {
                WriteLiteral("                        <td class=\"table-col-md-action text-right align-middle text-nowrap\">\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.WebMonitorArticles, _scopedSettings.Settings))
                {
                    // Needs WebMonitorArticles as well as the extended permission around it. The
                    // count comes from articleBadge.count for this row's DomainId.
                    Write(await Html.PartialAsync("Parts/ArticleBadgePart", new ArticleBadgePart("domain.DomainId", "articleBadge.count(domain.DomainId)")));
                }
                // data-boundary="window" places the dropdown against the window instead of the
                // scrolling table-responsive container.
                WriteLiteral("                            <div class=\"btn-group\">\r\n                                <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">\r\n                                    Action\r\n                                </button>\r\n    \r\n                                <div class=\"dropdown-menu dropdown-menu-right\">\r\n");
                WriteLiteral("    \r\n                                    <a class=\"dropdown-item\"");
                // The View link always uses the Repository controller's Domain action, whatever
                // area is rendering. The DomainId segment is appended in the browser.
                BeginWriteAttribute("href", " href=\"", 10870, "\"", 10932, 2);
                WriteAttributeValue("", 10877, Url.Action("Domain", "Repository"), 10877, 35, false);
                WriteAttributeValue("", 10912, "/{{domain.DomainId}}", 10912, 20, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                                        <i class=\"far fa-fw fa-eye\"></i> View\r\n                                    </a>\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.WebAdminRepository, _scopedSettings.Settings))
                {
                    // In the administration area Edit goes to Admin's Domain action plus the id.
                    // Elsewhere the link is the Repository URL followed by /Domain/{id}/Edit.
                    if (Html.IsAdministrationArea())
                    {
                        WriteLiteral("                                            <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href=\"", 11459, "\"", 11516, 2);
                        WriteAttributeValue("", 11466, Url.Action("Domain", "Admin"), 11466, 30, false);
                        WriteAttributeValue("", 11496, "/{{domain.DomainId}}", 11496, 20, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
                    }
                    else
                    {
                        WriteLiteral("                                            <a class=\"dropdown-item\"");
                        BeginWriteAttribute("href", " href = \"", 11867, "\"", 11936, 2);
                        WriteAttributeValue("", 11876, Url.Action("", "Repository"), 11876, 28, false);
                        WriteAttributeValue("", 11904, "/Domain/{{domain.DomainId}}/Edit", 11904, 32, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
                    }
                    // Duplicate also needs the create permission and is hidden for deleted rows.
                    // It passes the row to duplicateSelectedDomain, which serves the duplicate
                    // modal above.
                    if (Html.IsPermitted(PermissionObjectTypes.WebAdminRepositoryCreate, _scopedSettings.Settings))
                    {
                        WriteLiteral("                                            <a class=\"dropdown-item dropdown-item-link\" ng-show=\"domain.IsDeleted==false\" ng-click=\"duplicateSelectedDomain(domain)\">\r\n                                                <i class=\"fal fa-fw fa-clone\"></i> Duplicate\r\n                                            </a>\r\n");
                    }
                }
                WriteLiteral("                                    ");
                // Export is offered on every row shown to users with the extended permission,
                // whether or not they may edit.
                Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("domain", true)));
                WriteLiteral("\r\n    \r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
                // Adds the diagram menu entries for this domain, keyed by the row's DomainId.
                Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Domain", "domain.DomainId")));
                WriteLiteral("\r\n    \r\n");
                if (Html.IsPermitted(PermissionObjectTypes.WebAdminRepository, _scopedSettings.Settings))
                {
                    WriteLiteral("                                        <div class=\"dropdown-divider\"></div>\r\n");
                    // Row delete and restore come from the shared row-actions part. Administrators
                    // also get a hard-delete entry that passes a one-item array to the same
                    // hardDelete.confirm the bulk action uses.
                    Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("domain") { HardDeleteNgClick = Html.IsAdministrator() ? "hardDelete.confirm([domain])" : null }));
                }
                WriteLiteral("                                </div>\r\n                            </div>\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.WebAdminRepository, _scopedSettings.Settings))
                {
                    WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
                    // The bulk-selection checkbox identifies each row by DomainId, the same key
                    // ng-repeat tracks by.
                    Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart
                    {
                        Row = "domain",
                        RowId = "domain.DomainId"
                    }));
                    WriteLiteral("\r\n                                </span>\r\n");
                }
                WriteLiteral("                        </td>\r\n");
            }
            WriteLiteral(@"                </tr>
            </tbody>
        </table>
    </div>
    ");
            // The pagination count sits inside the wrapper that shows only when numberOfItems is
            // above zero, so it disappears together with the table.
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Domain")));
            WriteLiteral("\r\n</div>\r\n");
            // Placed outside that wrapper so it can show when the count is zero. It reads the same
            // tableData manager and numberOfItems variable as the panel above the table.
            Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart { NgModel = "tableData", DisplayName = "Domains", Id = "domains", NumberOfItems = "numberOfItems" }));
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the settings passed to every IsPermitted and NameViewEditUrl call. Injected
        /// properties are assigned before ExecuteAsync runs, and default! leaves them null until
        /// then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Builds every action link in the fragment; the client appends the domain id segments
        /// afterwards.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Carries the permission, area, feature and administrator checks as well as all partial
        /// rendering.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
