/*
 * Produces the integration list as a single HTML stream. Permission-gated modals and message
 * panels come first, then a filter bar, then an ng-table whose header and row cells AngularJS
 * fills from scope data. Server-side checks decide which markup exists at all, while placeholders
 * such as {{integration.IntegrationId}} pass through untouched for AngularJS to bind per row. The
 * flags canBizTalk and hasMapify are computed once near the top and read further down, so they
 * must stay declared before any block that uses them. Each conditional header cell is paired with
 * a matching conditional row cell so both sides keep the same column count.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Gallerel.Libraries.Model.Config.Permissions;
#nullable restore
#line 1 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Base;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Ties the class to the view path /Views/Shared/Admin/Repository/IntegrationsPartial.cshtml,
    /// which is the key view lookups use to find it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/IntegrationsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_IntegrationsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Renders the page top to bottom, and every Write and WriteLiteral appends to the output
        /// in call order, so moving a block moves its markup. Each awaited PartialAsync finishes
        /// its partial before the next step runs, which keeps modals, filters and table pieces in
        /// document order. Permission checks run on the server for each render, so a user without a
        /// right never receives that markup at all rather than receiving a hidden copy.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 11 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
  
    // The duplicate, delete and restore modals, the bulk-action modals and the hard-delete modal
    // are emitted only with the Integration right. The row and bulk actions that use them are
    // gated by the same check further down, so the two stay in step.
    if (Html.IsPermitted(PermissionObjectTypes.Integration, _scopedSettings.Settings))
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// Title holds an AngularJS expression, so the server sends {{selectedIntegration.Name}} as literal
// text and the client shows the name held in selectedIntegration, for example Duplicate 'Orders'
// Integration when that name is Orders. JSManager hands the scope name duplicateManager to the
// modal partial.
Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal()
    {
        ModalId = "DuplicateModal",
        AriaLabelledBy = "duplicateModal",
        Title = "Duplicate '{{selectedIntegration.Name}}' Integration",
        Text = "Integration",
        Icon = "<i class=\"far fa-fw fa-clone\"></i>",
        JSManager = "duplicateManager"
    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// Both confirm modals share the confirmModal label id and differ by ConfirmModalId. YesClick is a
// client expression taking no argument, and the text names selectedIntegration, so the name the
// user confirms is whatever that scope value holds when the modal opens.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
    {
        ConfirmModalId = "ConfirmModalDelete",
        AriaLabelledBy = "confirmModal",
        Title = "Confirm intent to Delete",
        Text = "Are you sure you want to delete Integration <strong>{{selectedIntegration.Name}}</strong>?",
        Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
        YesClick = "deleteIntegration()"
    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 34 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// Same pattern as the delete modal: only the id, wording, icon and the client call
// restoreIntegration() change.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
    {
        ConfirmModalId = "ConfirmModalRestore",
        AriaLabelledBy = "confirmModal",
        Title = "Confirm intent to Restore",
        Text = "Are you sure you want to restore Integration <strong>{{selectedIntegration.Name}}</strong>?",
        Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
        YesClick = "restoreIntegration()"
    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 44 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// ItemHref joins a server-resolved URL with a client placeholder. If Url.Action resolves to
// /Admin/Integration, the partial receives /Admin/Integration/{{item.id}}, and AngularJS turns
// that into /Admin/Integration/42 for an item whose id is 42. SelectDirector reuses
// selectDirectorTags, the name the tag filter and the row tag buttons also use.
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Integration")
    {
        ItemHref = Url.Action("Integration", Html.CurrentController()) + "/{{item.id}}",
        ShowTags = true,
        SelectDirector = "selectDirectorTags"
    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 51 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
        // Nested inside the Integration check, so the permanent-delete modal needs both that right
        // and the administrator test. The bulk and row hard-delete actions below make the same
        // IsAdministrator test and pass null otherwise.
        if (Html.IsAdministrator())
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 53 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
    // EntityName and EntityNamePlural supply singular and plural wording, and ApiRoute hands the
    // partial the route segment Integrations; hardDeleteModalManager is the scope name given to
    // it.
    Write(await Html.PartialAsync("Modals/_RepositoryHardDeleteModal", new RepositoryHardDeleteModal()
        {
            ModalId = "RepositoryHardDeleteModal",
            Title = "Permanently Delete Integrations",
            Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>",
            JSManager = "hardDeleteModalManager",
            EntityName = "Integration",
            EntityNamePlural = "Integrations",
            ApiRoute = "Integrations"
        }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 64 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
        }
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 67 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// Sits outside the permission block, so every viewer gets the apiCalls message panel whatever
// their rights.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel()
    {
        JSManager = "apiCalls"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 72 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
 // Evaluated once and read by the article run partial, the bulk regenerate action and the per-row
 // BizTalk menu items, so all three appear or vanish together.
 bool canBizTalk = Html.CanRegenerateFromBizTalk();

#line default
#line hidden
#nullable disable
#nullable restore
#line 73 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// When canBizTalk is false the expression yields null and Write outputs nothing. The Runner name
// integrationArticle is the same scope object the bulk and row BizTalk actions later call through
// ng-click.
Write(canBizTalk ?
await Html.PartialAsync("Parts/_BizTalkArticleRun", new BizTalkArticleRunPart()
    {
        Runner = "integrationArticle",
        TestIdPrefix = "integration-article"
    }) : null);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 79 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// A blank modal with id ViewFullIntegrationModal and its manager name, rendered for every viewer,
// unlike the permission-gated modals above.
Write(await Html.PartialAsync("Modals/BlankModal", new StandardViewModal()
    {
        ModalId = "ViewFullIntegrationModal",
        JSManager = "viewFullIntegrationModalManager"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 86 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
 // Feature switch read once for this render. It gates the component type filter and the icon in
 // each name cell, and reaches the client through the hidden ng-init element below.
 bool hasMapify = Html.IsPartActive(GallerelFeatures.Mapify);

#line default
#line hidden
#nullable disable
#nullable restore
#line 87 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
  
    // The server flag and the client flag must agree, so the scope value is only set when the
    // server saw Mapify active.
    if (hasMapify)
    {

#line default
#line hidden
#nullable disable
            // The hidden element exists only to run ng-init, which sets hasMapify on the AngularJS
            // scope; without it that scope value stays undefined, which AngularJS treats as false.
            WriteLiteral("    <div ng-init=\"hasMapify = true\" class=\"d-none\"></div>\r\n");
#nullable restore
#line 91 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Opens the filter bar. Every filter partial below binds to the same filters scope
            // object, so all criteria end up on one object.
            WriteLiteral("\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n        <div class=\"n-filter-item n-filter-text\">\r\n            ");
#nullable restore
#line 97 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
       // The free-text filter writes into filters like the others in the bar.
       Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart()
       {
           NgModel = "filters"
       }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 103 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
          
            // Emitted only when hasMapify is true. Without Mapify there is no component type
            // filter in the bar, and selectDirectorComponentTypes is never referenced by this
            // page.
            if (hasMapify)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"n-filter-item\" data-testid=\"filter-integrations-visualtype\">\r\n                ");
#nullable restore
#line 106 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
           // Binds to filters and uses its own selectDirectorComponentTypes manager, separate from
           // the tag manager.
           Write(await Html.PartialAsync("Parts/Filters/ComponentType", new ComponentTypePart()
           {
               NgModel = "filters",
               SelectDirector = "selectDirectorComponentTypes"
           }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line 112 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"n-filter-item\">\r\n            ");
#nullable restore
#line 114 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
       // IsMultiple lets the tag filter hold several tags at once. selectDirectorTags is shared
       // with the bulk tag modal and each row's tag buttons, so all of them refer to one scope
       // object.
       Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart()
       {
           NgModel = "filters",
           SelectDirector = "selectDirectorTags",
           IsMultiple = true
       }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item n-filter-auto\">\r\n            ");
#nullable restore
#line 120 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
       // The Is Deleted header and its row cell both test filters.includeDeleted, so that column
       // appears and disappears as a whole together with this filter's state on filters.
       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart()
       {
           NgModel = "filters",
           DisplayName = "Integrations"
       }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n\t\t");
#nullable restore
#line 126 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
       // Custom metadata criteria are nested under filters.customMetaDatas rather than sitting
       // directly on filters. The partial is given the Integration repository type so it works on
       // integration metadata.
       Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new CustomMetaDataFilterPart()
        {
            NgModel = "filters.customMetaDatas",
            RepositoryTypes = Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.Integrations
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
#nullable restore
#line 133 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// Driven by tableData and numberOfItems. The table wrapper below shows only when numberOfItems >
// 0, and the no-results part at the end reads the same variable, so all three must keep that name
// in common.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel()
    {
        JSManager = "tableData",
        ShowLoadingNumberOfItemsVariable = "numberOfItems"
    }));

#line default
#line hidden
#nullable disable
            // The wrapper starts with the ng-hide class, and ng-show removes it once numberOfItems
            // > 0, so while numberOfItems is unset or 0 no empty table appears. ng-table binds to
            // tableParams, the same name handed to the name cell helper in each row.
            WriteLiteral("\r\n\r\n<div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n    <div class=\"table-responsive\">\r\n        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n\t\t\t<thead>\r\n\t\t\t\t<tr>\r\n\t\t\t\t\t");
#nullable restore
#line 142 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
               // Empty Text with a Title gives a column with no heading text that sorts on
               // IsDeleted. NgIf keeps this header in step with the row cell's ng-if on the same
               // expression.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
               {
                   Sortable = "IsDeleted",
                   Text = "",
                   Title = "Is Deleted",
                   NgIf = "filters.includeDeleted"
               }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line 149 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
               // Name header built from the IsNameWithChangedCreated preset; its matching cell in
               // each row is the NameViewEditUrl output.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
               {
                   IsNameWithChangedCreated = true
               }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line 153 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
               {
                   Text = "Tags",
                   Title = "Tags"
               }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line 158 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
               // Class hides this column below the small breakpoint. The row cell carries the same
               // d-none d-sm-table-cell classes, so header and cell hide together on narrow
               // screens.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
               {
                   Sortable = "Description",
                   Text = "Description",
                   Title = "Description",
                   Class = "text-left sortable d-none d-sm-table-cell align-top"
               }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 166 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                      
                        // Same permission test as the status cell in each row. If only one side
                        // made the check, headers and cells would be shifted by one column.
                        if (Html.IsPermitted(PermissionObjectTypes.IntegrationMonitorView, _scopedSettings.Settings))
                        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 168 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                       Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
                       {
                           Text = "<span class='text-nowrap'><i class='far fa-display'></i> Status</span>",
                           Title = "Status in Monitor Views"
                       }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 172 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\r\n\t\t\t\t\t");
#nullable restore
#line 174 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
               // IsHeader asks the custom metadata partial for header cells. The rows use the same
               // partial with NgModel integration, so both sides come from one partial and keep
               // the same number of columns.
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart()
               {
                   IsHeader = true
               }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 180 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                      
                        // The th opens before the Integration check. A user with BatchProcess but
                        // without Integration therefore still gets an empty header cell, matching
                        // the action cell every row gets under the same BatchProcess test.
                        if (Html.IsPermitted(PermissionObjectTypes.BatchProcess, _scopedSettings.Settings))
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\t<th class=\"text-right\">\r\n");
#nullable restore
#line 183 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                               if (Html.IsPermitted(PermissionObjectTypes.Integration, _scopedSettings.Settings))
                               {
                                    // Bulk actions are built as a list: tag management on
                                    // batch.tags first, then the delete and restore actions, then
                                    // optionally BizTalk regeneration.
                                    List<WithSelectedAction> actions = new List<WithSelectedAction>
                                    {
                                        WithSelectedAction.BatchManageTags("batch.tags")
                                    };
                                    // hardDeleteNgClick is hardDelete for administrators and null
                                    // for everyone else, so only administrators pass a hard-delete
                                    // click name to the batch delete and restore actions.
                                    actions.AddRange(WithSelectedAction.BatchDeleteRestore("batch", hardDeleteNgClick: Html.IsAdministrator() ? "hardDelete" : null));
                                    if (canBizTalk)
                                    {
                                        // The label interpolates countRegenerable(), giving for
                                        // example Regenerate from BizTalk (3) when it returns 3.
                                        // NgShow hides the item when the count is 0, and NgClick
                                        // passes multiCheck.selected() to
                                        // integrationArticle.refreshMany.
                                        actions.Add(new WithSelectedAction()
                                        {
                                            Label = "Regenerate from BizTalk ({{countRegenerable()}})",
                                            IconClass = "far fa-fw fa-arrows-rotate",
                                            NgClick = "integrationArticle.refreshMany(multiCheck.selected())",
                                            NgShow = "countRegenerable()>0"
                                        });
                                    }
                                
#line default
#line hidden
#nullable disable
#nullable restore
#line 201 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
               // The header partial receives the finished list, so every Add and AddRange must
               // come before this Write.
               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart() { Actions = actions }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 201 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                                                                                        
                               }

#line default
#line hidden
#nullable disable
            WriteLiteral("                        </th>\r\n");
#nullable restore
#line 204 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                        }

#line default
#line hidden
#nullable disable
            // track by IntegrationId lets AngularJS keep row elements keyed by id across reloads,
            // and two rows sharing one id make ng-repeat throw a duplicates error. The deleted
            // cell uses the same ng-if as its header, and its two badges exclude each other
            // through ng-show on IsDeleted.
            WriteLiteral("\t\t\t\t</tr>\r\n\t\t\t</thead>\r\n            <tbody>\r\n                <tr ng-repeat=\"integration in $data track by integration.IntegrationId\">\r\n                    <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                        <span class=\"badge badge-danger\" ng-show=\"integration.IsDeleted\" title=\"This Integration is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                        <span class=\"badge badge-success\" ng-show=\"!integration.IsDeleted\" title=\"This Integration is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                    </td>\r\n                    <td class=\"table-col-break-all\">\r\n");
#nullable restore
#line 213 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                      
                        // Same hasMapify flag as the component type filter, so the icon and the
                        // filter come and go together.
                        if (hasMapify)
                        {

#line default
#line hidden
            // The icon span appears when either ComponentTypeIconReference or IconReference is
            // set; its title interpolates ComponentTypeName, and the icon element is given type
            // integration and size 20.
            WriteLiteral("                            <span ng-if=\"integration.ComponentTypeIconReference || integration.IconReference\" style=\"margin-right: 4px;\" class=\"component-type-icon\" title=\"{{integration.ComponentTypeName}}\">\r\n                                <component-type-icon type=\"integration\" size=\"20\"></component-type-icon>\r\n                            </span>\r\n");
#nullable restore
#line 220 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        ");
#nullable restore
#line 221 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                   // Builds the name cell for the row held in integration and passes tableParams.
                   // The last argument adds a Show Landscape entry linking to
                   // IntegrationLandscape/{{integration.IntegrationId}} only when landscape
                   // viewing is permitted, and null otherwise.
                   Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.Integration, "integration", null, null, null, "Integration", false, false, false, null, true, "tableParams", Html.IsPermittedViewLandscape(_scopedSettings.Settings) ? new List<(string Label, string Href, string IconClass)> { ("Show Landscape", Url.Action("IntegrationLandscape", "Repository") + "/{{integration.IntegrationId}}", "far fa-fw fa-map") } : null));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </td>\r\n\r\n                    <td>\r\n                        ");
#nullable restore
#line 225 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                   // Row tags bind to integration.Tags and use selectDirectorTags, the same
                   // manager as the tag filter and the bulk tag modal.
                   Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart()
                   {
                       NgModel = "integration.Tags",
                       JSManager = "selectDirectorTags"
                   }));

#line default
#line hidden
#nullable disable
            // The description cell carries the same breakpoint classes as its header, and
            // valrito-read-more receives the description as interpolated text.
            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-sm-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{integration.Description}}\"></div>\r\n                    </td>\r\n");
#nullable restore
#line 231 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                      
                        // Same IntegrationMonitorView check as the header, so the status column is
                        // present on both sides or on neither.
                        if (Html.IsPermitted(PermissionObjectTypes.IntegrationMonitorView, _scopedSettings.Settings))
                        {

#line default
#line hidden
            // A spinner shows while loadingStatuses is true. Statuses are looked up in
            // integrationMonitorStatusesByIntegrationId by row id, so a row missing from that map
            // renders no icons, and only a status with a non-null code becomes a link.
            WriteLiteral("                        <td title=\"Status in Monitor Views\">\r\n                            <span ng-if=\"loadingStatuses\"><i class=\"far fa-spin fa-code-commit\" title=\"Loading status for the Integration\"></i></span>\r\n                            <span ng-repeat=\"status in integrationMonitorStatusesByIntegrationId[integration.IntegrationId]\">\r\n                                <a ng-if=\"status.code!=null\"");
            // The href is assembled from two parts: a server value and a literal client query
            // string.
            BeginWriteAttribute("href", " href=\"", 11894, "\"", 11998, 2);
#nullable restore
#line 238 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// The server part is the Monitor controller URL, written as a value rather than as literal text.
WriteAttributeValue("", 11901, Url.Action("", "Monitor"), 11901, 26, false);

#line default
#line hidden
#nullable disable
            // The literal query string is completed by AngularJS: for status code 2 on integration
            // 17 the link ends in ?statusCode=2&integrationId=17.
            WriteAttributeValue("", 11927, "?statusCode={{status.code}}&integrationId={{integration.IntegrationId}}", 11927, 71, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                    <i class=\"{{status.icon}}\" title=\"Integration included in {{status.count}} Monitor View(s) with status {{status.text}}\"></i>\r\n                                </a>\r\n                            </span>\r\n                        </td>\r\n");
#nullable restore
#line 243 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                        }

#line default
#line hidden
            WriteLiteral("\t\t\t\t\t");
#nullable restore
#line 245 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart()
               {
                   NgModel = "integration"
               }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 249 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                      
                        if (Html.IsPermitted(PermissionObjectTypes.BatchProcess, _scopedSettings.Settings))
                        {

#line default
#line hidden
            // Emitted under the same BatchProcess test as its header cell, and holds the whole
            // action area for the row.
            WriteLiteral("                        <td class=\"table-col-md-action text-right align-middle text-nowrap\">\r\n");
#nullable restore
#line 255 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                      
                                // The article badge needs the ArticleList right. It gets the row
                                // id expression and articleBadge.count(integration.IntegrationId)
                                // for its number, the same count the BizTalk divider below tests.
                                if (@Html.IsPermitted(PermissionObjectTypes.ArticleList, _scopedSettings.Settings))
                                {

#line default
#line hidden
#nullable disable
#nullable restore
#line 258 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                           Write(await Html.PartialAsync("Parts/ArticleBadgePart", new ArticleBadgePart("integration.IntegrationId", "articleBadge.count(integration.IntegrationId)")));

#line default
#line hidden
#nullable disable
#nullable restore
#line 258 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                                                                                      
                                }

#line default
#line hidden
#nullable disable
            // Full Details passes $event and the row id to showFullIntegration, and holds a down
            // caret plus an up caret that starts hidden. data-boundary window makes the Bootstrap
            // dropdown position against the window rather than its scroll parent.
            WriteLiteral("                            <button class=\"btn btn-primary btn-xs my-1 my-md-0\" ng-click=\"showFullIntegration($event, integration.IntegrationId)\" title=\"Full Details\">\r\n                                <i class=\"far fa-square-caret-down\"></i>\r\n                                <i class=\"far fa-square-caret-up ng-hide\"></i>\r\n                            </button>\r\n\r\n                            <div class=\"btn-group\">\r\n                                <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">\r\n                                    Action\r\n                                </button>\r\n    \r\n                                <div class=\"dropdown-menu dropdown-menu-right\">\r\n");
#nullable restore
#line 265 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                      
                                        // Landscape link and its divider use
                                        // IsPermittedViewLandscape, the same check that adds Show
                                        // Landscape to the name cell helper.
                                        if (Html.IsPermittedViewLandscape(_scopedSettings.Settings))
                                        {

#line default
#line hidden
            WriteLiteral("                                        <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 14142, "\"", 14228, 2);
#nullable restore
#line 267 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
WriteAttributeValue("", 14149, Url.Action("IntegrationLandscape", "Repository"), 14149, 49, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 14198, "/{{integration.IntegrationId}}", 14198, 30, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-map\"></i> Show Landscape\r\n                                        </a>\r\n                                        <div class=\"dropdown-divider\"></div>\r\n");
#nullable restore
#line 271 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                        }

#line default
#line hidden
            WriteLiteral("    \r\n                                    ");
#nullable restore
#line 273 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                               // The repository menu part gets a BasePart whose NgModel is
                               // integration, the ng-repeat row variable.
                               Write(await Html.PartialAsync("Parts/RepositoryDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.Base.BasePart(){NgModel = "integration"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    \r\n                                    <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 14858, "\"", 14935, 2);
#nullable restore
#line 275 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// View links to the Repository controller's Integration action plus the row id for everyone who
// reaches this cell.
WriteAttributeValue("", 14865, Url.Action("Integration", "Repository"), 14865, 40, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 14905, "/{{integration.IntegrationId}}", 14905, 30, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                        <i class=\"far fa-fw fa-eye\"></i> View\r\n                                    </a>\r\n");
#nullable restore
#line 278 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                      
                                        // Edit and Duplicate both need the Integration right.
                                        if (Html.IsPermitted(PermissionObjectTypes.Integration, _scopedSettings.Settings))
                                        {
                                            // The Edit target depends on the area. In the
                                            // administration area it is Admin/Integration/{id};
                                            // elsewhere it is the Repository URL followed by
                                            // /Integration/{id}/Edit.
                                            if (Html.IsAdministrationArea())
                                            {

#line default
#line hidden
            WriteLiteral("                                            <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 15467, "\"", 15539, 2);
#nullable restore
#line 281 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
WriteAttributeValue("", 15474, Url.Action("Integration", "Admin"), 15474, 35, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 15509, "/{{integration.IntegrationId}}", 15509, 30, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
#nullable restore
#line 284 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                            }
                                            else
                                            {

#line default
#line hidden
            WriteLiteral("                                            <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href = \"", 15890, "\"", 15974, 2);
#nullable restore
#line 286 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
WriteAttributeValue("", 15899, Url.Action("", "Repository"), 15899, 28, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 15927, "/Integration/{{integration.IntegrationId}}/Edit", 15927, 47, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
#nullable restore
#line 289 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 290 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                     
                                            // Duplicate also needs IntegrationCreate. Its ng-show
                                            // uses integration.IsDeleted==false, so the item shows
                                            // when IsDeleted is false and stays hidden when
                                            // IsDeleted is true or missing, since undefined==false
                                            // is false in JavaScript.
                                            if (Html.IsPermitted(PermissionObjectTypes.IntegrationCreate, _scopedSettings.Settings))
                                            {

#line default
#line hidden
            WriteLiteral("                                            <a class=\"dropdown-item dropdown-item-link\" ng-show=\"integration.IsDeleted==false\" ng-click=\"duplicateSelectedIntegration(integration)\">\r\n                                                <i class=\"fal fa-fw fa-clone\"></i> Duplicate\r\n                                            </a>\r\n");
#nullable restore
#line 295 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                            }
                                        }

#line default
#line hidden
            WriteLiteral("                                    ");
#nullable restore
#line 297 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                               // Export sits outside the Integration check. ExportButtonPart
                               // receives the row variable name integration and true.
                               Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("integration", true)));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    \r\n");
#nullable restore
#line 299 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                      // Same canBizTalk flag as the article run partial and the
                                      // bulk regenerate action.
                                      if (canBizTalk)
                                      {

#line default
#line hidden
            // The divider shows when the row's article count is above 0, while the two BizTalk
            // items show when canRegenerate(integration) is true. The two conditions are tested
            // separately, so each row gets whatever combination they produce.
            WriteLiteral("                                        <div class=\"dropdown-divider\" ng-show=\"articleBadge.count(integration.IntegrationId) > 0\"></div>\r\n                                        <a class=\"dropdown-item dropdown-item-link\" ng-show=\"canRegenerate(integration)\" ng-click=\"integrationArticle.editRoutes(integration.IntegrationId)\" title=\"Change the BizTalk routes the Integration Article documents: the route picker opens with every route it holds\" data-testid=\"integration-row-edit-biztalk-routes\">\r\n                                            <i class=\"far fa-fw fa-route\"></i> Edit BizTalk routes\r\n                                        </a>\r\n                                        <a class=\"dropdown-item dropdown-item-link\" ng-show=\"canRegenerate(integration)\" ng-click=\"integrationArticle.refresh(integration.IntegrationId)\" title=\"Regenerate the Integration Article from BizTalk now; an Article that is up to date is not written\" data-testid=\"integration-row-refresh-from-biztalk\">\r\n                                            <i class=\"far fa-fw fa-arrows-rotate\"></i> Refresh from BizTalk\r\n                                        </a>\r\n");
#nullable restore
#line 308 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                      }

#line default
#line hidden
            WriteLiteral("\r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
#nullable restore
#line 311 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                               // The Mermaid menu takes the entity name and the row id expression.
                               // It follows a fixed divider and is not gated by any check here.
                               Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("Integration", "integration.IntegrationId")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    \r\n");
#nullable restore
#line 313 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                      
                                        // Row delete and restore come from _RowActions under the
                                        // Integration right, the same right that guards the delete
                                        // and restore modals.
                                        if (Html.IsPermitted(PermissionObjectTypes.Integration, _scopedSettings.Settings))
                                        {

#line default
#line hidden
            WriteLiteral("                                        <div class=\"dropdown-divider\"></div>\r\n");
#nullable restore
#line 316 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                   // Administrators also get hardDelete.confirm([integration]),
                                   // which wraps the single row in a one-element array and uses
                                   // the same hardDelete manager the bulk header names.
                                   Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("integration"){
                                       HardDeleteNgClick = Html.IsAdministrator() ? "hardDelete.confirm([integration])" : null
                                   }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 318 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                             
                                        }

#line default
#line hidden
            WriteLiteral("                                </div>\r\n                            </div>\r\n");
#nullable restore
#line 321 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                              
                                // The selection checkbox uses the same Integration check as the
                                // bulk-action header, so rows are selectable exactly when bulk
                                // actions are offered.
                                if (Html.IsPermitted(PermissionObjectTypes.Integration, _scopedSettings.Settings))
                                {

#line default
#line hidden
            WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
#nullable restore
#line 324 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                               // Row names the row variable and RowId keys the selection by
                               // IntegrationId.
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart(){
                                                Row = "integration",
                                                RowId = "integration.IntegrationId"
                                            }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </span>\r\n");
#nullable restore
#line 328 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                                }

#line default
#line hidden
            WriteLiteral("                        </td>\r\n");
#nullable restore
#line 330 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
                        }

#line default
#line hidden
            WriteLiteral("                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n    ");
#nullable restore
#line 335 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// The pagination count sits inside the wrapper, so it is hidden along with the table whenever
// numberOfItems is not above zero.
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Integration")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</div>\r\n");
#nullable restore
#line 337 "Views/Shared/Admin/Repository/IntegrationsPartial.cshtml"
// Outside the wrapper, the no-results part reads tableData and numberOfItems, the same names as
// the table panel and the wrapper's ng-show.
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart()
    {
        NgModel = "tableData",
        DisplayName = "Integrations",
        Id = "integrations",
        NumberOfItems = "numberOfItems"
    }));

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// _scopedSettings.Settings is passed to every IsPermitted and IsPermittedViewLandscape
        /// call in this page, so all permission checks read this one injected settings object.
        /// </summary>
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
        /// <summary>
        /// Html supplies PartialAsync and the permission, area and feature helpers the page
        /// branches on: IsPermitted, IsAdministrator, IsAdministrationArea and IsPartActive.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
