/*
 * Renders the administration partial that lists monitor views as an AngularJS template: the server
 * writes markup in order, and the browser fills in every {{...}} placeholder and ng- directive
 * later. Everything sits inside one adminMonitorViewsController element, so names such as filters,
 * tableParams, numberOfItems, selectedMonitorView and $data must come from that scope. The order
 * of output is modals, message panels, the filter bar, a loading panel, a hidden notifications
 * widget, the ng-table and its pagination, and then a no-results panel.
 * ViewBag.currentUserIsAdministrator is read twice. Both checks must agree, because one adds the
 * header cell for batch actions and the other adds the matching action cell in each row.
 */
namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.Razor;
#nullable restore
#line (1,2)-(5,15) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
using System.Collections.Generic;

using Gallerel.Libraries.Authorization.Policies;

using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,2)-(24,25) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Modals;
using Gallerel.WebClientCore.Models.Panels;
using Gallerel.WebClientCore.Models.Parts;
using Gallerel.WebClientCore.Models.Parts.Filters;
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
    // The identifier ties this page type to its view path, so MVC can find it when the partial is
    // requested by that path. The second attribute makes a metadata update create a new type
    // rather than patch this one in place.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Admin_MonitorViews_MonitorViewsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Each Write or WriteLiteral appends to the response in call order, so moving a call moves
        /// its markup on the page. Each await on PartialAsync finishes rendering that partial
        /// before the next piece is written.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // This div is closed by the final literal, so every binding below resolves against
            // adminMonitorViewsController.
            WriteLiteral("<div ng-controller=\"adminMonitorViewsController\">\r\n\r\n    ");
            // The C# string keeps {{selectedMonitorView.Name}} untouched; AngularJS fills it in
            // the browser from whichever monitor view is currently selected.
            Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal()
            {
                ModalId = "DuplicateModal",
                AriaLabelledBy = "duplicateModal",
                Title = "Duplicate Monitor View: {{selectedMonitorView.Name}}",
                Icon = "<i class=\"far fa-fw fa-clone\"></i>",
                Text = "Monitor View",
                JSManager = "duplicateManager"
            }));
            WriteLiteral("\r\n\r\n    ");
            // The delete and restore dialogs use the same ConfirmModal partial, so their distinct
            // ConfirmModalId values are what let the page open one without the other. YesClick
            // names the scope function that runs on confirmation.
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
            {
                ConfirmModalId = "ConfirmModalDelete",
                AriaLabelledBy = "confirmModal",
                Title = "Confirm intent to Delete",
                Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
                Text = "Are you sure you want to Delete Monitor View: <strong>{{selectedMonitorView.Name}}</strong>?",
                YesClick = "deleteMonitorView()"
            }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
            {
                ConfirmModalId = "ConfirmModalRestore",
                AriaLabelledBy = "confirmModal",
                Title = "Confirm intent to Restore",
                Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
                Text = "Are you sure you want to Restore Monitor View: <strong>{{selectedMonitorView.Name}}</strong>?",
                YesClick = "restoreMonitorView()"
            }));
            WriteLiteral("\r\n\r\n");
            WriteLiteral("    ");
            // The href mixes a server-resolved URL with an AngularJS placeholder. If Url.Action
            // returns /Admin/MonitorView, the partial receives /Admin/MonitorView/{{item.id}}.
            // SelectDirector is the same selectDirectorTags name used by the tag filter and the
            // row tag buttons.
            Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Monitor View")
            {
                ItemHref = @Url.Action("MonitorView", "Admin") + "/{{item.id}}",
                ShowTags = true,
                SelectDirector = "selectDirectorTags"
            }));
            WriteLiteral("\r\n\r\n    ");
            // There are two message panels, one per scope manager. apiCallsNotifications is the
            // one handed to the notifications widget further down.
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel()
            {
                JSManager = "apiCalls"
            }));
            WriteLiteral("\r\n    ");
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel()
            {
                JSManager = "apiCallsNotifications"
            }));
            // Every filter part below is bound to the same filters object, so one scope object
            // holds text, tags, status, integration and includeDeleted. The table later reads
            // filters.includeDeleted to decide whether its first column exists.
            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart()
            {
                NgModel = "filters"
            }));
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart()
            {
                NgModel = "filters",
                SelectDirector = "selectDirectorTags",
                IsMultiple = true
            }));
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/StatusCode", new StatusCodePart()
            {
                NgModel = "filters",
                SelectDirector = "selectDirectorStatusCodes",
                IconHelper = "statusCodeHelper"
            }));
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/Integration", new IntegrationPart()
            {
                NgModel = "filters",
                SelectDirector = "selectDirectorIntegrations"
            }));
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart()
            {
                NgModel = "filters",
                DisplayName = "Monitor Views"
            }));
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
            // Shows the loading state for tableData; numberOfItems is the scope value that the
            // table and the no-results panel also check.
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel()
            {
                JSManager = "tableData",
                ShowLoadingNumberOfItemsVariable = "numberOfItems"
            }));
            // ng-init runs init() before setApiCalls(apiCallsNotifications), in that order. The
            // table container starts with the ng-hide class, so it stays hidden until AngularJS
            // evaluates numberOfItems > 0 as true; a count of zero or none keeps it hidden.
            WriteLiteral(@"

    
    <!-- this is included here but not used to render any alerts, so we can get badges in the table below -->
    <div ng-controller=""widgetMonitorViewNotifications"" ng-init=""init(); setApiCalls(apiCallsNotifications)""></div>

    <div class=""ng-hide"" ng-show=""numberOfItems > 0"">
        <div class=""table-responsive"">
            <table ng-table=""tableParams"" class=""table table-striped table-hover table-sm table-sm-header-light border border-top-0 table-monitor-status"" template-pagination=""custom-ng-table/pager.html"">
                <thead>
				    <tr>
					    ");
            // Header cells must stay in the same order as the body cells below. This one uses the
            // same filters.includeDeleted ng-if as the deleted-state cell, so both appear or
            // vanish together and the columns stay aligned.
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "IsDeleted",
                Text = "",
                Title = "Is Deleted",
                NgIf = "filters.includeDeleted"
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            // The Sortable values are field names handed to the table header part, for example
            // StatusCode here and IsDeleted above.
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "StatusCode",
                Text = "",
                Title = "Sort by Status Code"
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            // This header belongs to the name cell, which shows the link, the created/changed sort
            // output and the notification badges.
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                IsNameWithChangedCreated = true
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Text = "Tags",
                Title = "Tags",
                Class = "text-left align-top"
            }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart()
            {
                Sortable = "Description",
                Text = "Description",
                Title = "Description",
                Class = "text-left sortable d-none d-sm-table-cell align-top"
            }));
            WriteLiteral("\r\n                        \r\n");
#nullable restore
#line (175,25)-(185,34) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
                         // ViewBag is dynamic, so this value must be set to a bool before the page
                         // renders. When it is false, neither the batch header below nor the
                         // per-row action cells are written.
                         if (ViewBag.currentUserIsAdministrator)
                        {
                            // The batch action list starts with tag management bound to
                            // batch.tags. The delete and restore actions returned by
                            // BatchDeleteRestore are then appended after it.
                            var actions = new List<WithSelectedAction>()
                            {
                                WithSelectedAction.BatchManageTags("batch.tags")
                            };
                            actions.AddRange(WithSelectedAction.BatchDeleteRestore());

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <th class=\"text-right\">\r\n");
            WriteLiteral("                                ");
#nullable restore
#line (187,40)-(196,41) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
                                // The actions list is declared inside the same if block, so this
                                // header cell only exists for administrators.
                                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart()
                                {
                                    Actions = actions
                                }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            </th>\r\n");
#nullable restore
#line (197,32)-(199,33) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
                        }

#line default
#line hidden
#nullable disable
            // track by MonitorViewId makes AngularJS reuse rows by id, so ids must be unique
            // within $data. StatusCode values 0 to 4 pick the row colour. For example, 2 gives
            // bg-danger, and any other value gives no colour class.
            WriteLiteral("\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                <tbody>\r\n                    <tr ng-repeat=\"monitorView in $data track by monitorView.MonitorViewId\" ng-class=\"{\'bg-success\': monitorView.StatusCode==0, \'bg-warning\': monitorView.StatusCode==1, \'bg-danger\': monitorView.StatusCode==2, \'bg-light\': monitorView.StatusCode==3, \'bg-dark\': monitorView.StatusCode==4}\">\r\n" +
                    "                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"monitorView.IsDeleted\" title=\"This Monitor View is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!monitorView.IsDeleted\" title=\"This Monitor View is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                        </td>\r\n");
            // This ng-switch uses the same 0 to 4 codes to pick an icon. Any code outside that
            // range falls through to the empty-set icon, so a new code needs both a colour and an
            // icon added.
            WriteLiteral("                        <td class=\"table-col-status-code\" ng-switch=\"monitorView.StatusCode\">\r\n                            <span ng-switch-when=\"0\"><i class=\"far fa-fw fa-circle-check\"></i></span>\r\n                            <span ng-switch-when=\"1\"><i class=\"far fa-fw fa-triangle-exclamation\"></i></span>\r\n                            <span ng-switch-when=\"2\"><i class=\"far fa-fw fa-circle-xmark\"></i></span>\r\n                            <span ng-switch-when=\"3\"><i class=\"far fa-fw fa-hexagon-xmark\"></i></span>\r\n                            <span ng-switch-when=\"4\"><i class=\"fas fa-fw fa-octagon-xmark\"></i></span>\r\n                            <span ng-switch-default><i class=\"far fa-fw fa-empty-set\"></i></span>\r\n                        </td>\r\n                        <td>\r\n                            <a class=\"table-monitor-status-link\"");
            // The href is written in two parts: the server-resolved Admin MonitorView URL, then
            // the literal /{{monitorView.MonitorViewId}}, which AngularJS fills per row. For
            // example, /Admin/MonitorView with id 7 becomes /Admin/MonitorView/7.
            BeginWriteAttribute("href", " href=\"", 8416, "\"", 8488, 2);
            WriteAttributeValue("", 8423, Url.Action("MonitorView", "Admin"), 8423, 35, false);
#nullable restore
#line (217,171)-(217,203) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
WriteAttributeValue("", 8458, "/{{monitorView.MonitorViewId}}", 8458, 30, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">{{monitorView.Name}}</a>\r\n                            ");
#nullable restore
#line (218,29)-(218,69) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
// The helper receives the row variable name and the table parameters name as strings, so that its
// markup can bind to monitorView and tableParams in the browser.
Write(Html.CreatedChangedSort("monitorView", "tableParams"));

#line default
#line hidden
#nullable disable
            // Badges come from monitorViewNotifications, looked up by this row's MonitorViewId.
            // ng-bind-html inserts v.text as HTML rather than as plain text.
            WriteLiteral(@"
                            <span ng-show=""monitorViewNotifications.hasBadges(monitorView.MonitorViewId)"">
                                <span ng-repeat=""v in monitorViewNotifications.getBadges(monitorView.MonitorViewId)"" 
                                        class=""badge badge-secondary mr-1""
                                      title=""This Monitor View has one or more User Notifications"">
                                    <span ng-bind-html=""v.text""></span>
                                </span>
                            </span>
                        </td>
                        <td>
                            ");
#nullable restore
#line (228,29)-(233,41) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
// Each row's tag button edits monitorView.Tags through the same selectDirectorTags manager used by
// the filter bar and the batch modals.
Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart()
                            {
                                NgModel = "monitorView.Tags",
                                Id = "MonitorViewTags",
                                JSManager = "selectDirectorTags"
                            }));

#line default
#line hidden
#nullable disable
            // The description is handed to the valrito-read-more directive through an interpolated
            // attribute rather than being written into the cell directly.
            WriteLiteral("\r\n                        </td>\r\n                        <td class=\"d-none d-sm-table-cell\">\r\n                            <div valrito-read-more valrito-text=\"{{monitorView.Description}}\"></div>\r\n                        </td>\r\n");
#nullable restore
#line (238,26)-(266,33) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
                         // This condition must match the one around the batch header. Otherwise
                         // rows would have one more or one fewer cell than the header.
                         if (ViewBag.currentUserIsAdministrator)
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <td class=\"table-col-action text-right align-middle\">\r\n                                <div class=\"btn-group\">\r\n                                    <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                                    <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                        <a class=\"dropdown-item\" \r\n                                            ng-if=\"!monitorView.IsDeleted\"");
            // Show links to the Monitor controller rather than Admin. The extra " " prefixes put
            // spaces inside the braces, which AngularJS still evaluates. If the action URL is
            // /Monitor/MonitorView and the id is 42, the link becomes /Monitor/MonitorView/42.
            BeginWriteAttribute("href", " \r\n                                            href=\"", 10385, "\"", 10507, 4);
            WriteAttributeValue("", 10438, Url.Action("MonitorView", "Monitor"), 10438, 37, false);
            WriteAttributeValue("", 10475, "/{{", 10475, 3, true);
            WriteAttributeValue(" ", 10478, "monitorView.MonitorViewId", 10479, 26, true);
            WriteAttributeValue(" ", 10504, "}}", 10505, 3, true);
            EndWriteAttribute();
            // Deleted rows get a greyed Show entry with no href or click, so a deleted monitor
            // view cannot be opened from this menu.
            WriteLiteral("><i class=\"far fa-fw fa-display\"></i> Show\r\n                                        </a>\r\n                                        <a class=\"dropdown-item text-black-50\"\r\n                                           ng-if=\"monitorView.IsDeleted\"\r\n                                        >\r\n                                            <i class=\"far fa-fw fa-ban\"></i> Show\r\n                                            <div class=\"small\">Can\'t show deleted Monitor View.</div>\r\n                                        </a>\r\n                                        <a class=\"dropdown-item\"");
            // Edit uses the same Admin MonitorView URL as the name link and is offered whether or
            // not the item is deleted.
            BeginWriteAttribute("href", " href=\"", 11091, "\"", 11165, 4);
            WriteAttributeValue("", 11098, Url.Action("MonitorView", "Admin"), 11098, 35, false);
            WriteAttributeValue("", 11133, "/{{", 11133, 3, true);
            WriteAttributeValue(" ", 11136, "monitorView.MonitorViewId", 11137, 26, true);
            WriteAttributeValue(" ", 11162, "}}", 11163, 3, true);
            EndWriteAttribute();
            // Duplicate passes the whole row object to duplicateSelectedMonitorView. It uses
            // ng-show, so it stays in the DOM for deleted rows but is hidden, unlike Show, which
            // uses ng-if.
            WriteLiteral("><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</a>\r\n                                        <a class=\"dropdown-item dropdown-item-link\" ng-show=\"monitorView.IsDeleted==false\" ng-click=\"duplicateSelectedMonitorView(monitorView)\"><i class=\"fal fa-fw fa-clone\"></i> Duplicate</a>\r\n                                        <div class=\"dropdown-divider\"></div>\r\n                                        ");
#nullable restore
#line (254,41)-(254,141) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
                                   // The menu part receives the entity type and the AngularJS
                                   // expression for the row id, leaving the id to be resolved per
                                   // row in the browser.
                                   Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("MonitorView", "monitorView.MonitorViewId")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        <div class=\"dropdown-divider\"></div>\r\n                                        ");
#nullable restore
#line (256,41)-(256,112) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
                                   // Row actions are told only the row variable name, so any scope
                                   // calls they generate refer to monitorView.
                                   Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("monitorView")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
#nullable restore
#line (260,37)-(263,44) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
                               // Each row checkbox is keyed by monitorView.MonitorViewId, and it
                               // is the row selection that the batch actions in the header act on.
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart()
                                {
                                    Row = "monitorView",
                                    RowId = "monitorView.MonitorViewId"
                                }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </span>\r\n                            </td>\r\n");
#nullable restore
#line (265,32)-(266,33) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
                        }

#line default
#line hidden
#nullable disable
            // Pagination and its item count render after the table but inside the container that
            // numberOfItems > 0 controls.
            WriteLiteral("                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
#nullable restore
#line (271,39)-(271,117) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Monitor View")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n     ");
#nullable restore
#line (273,39)-(273,184) "Views/Shared/Admin/MonitorViews/MonitorViewsPartial.cshtml"
   // The no-results panel sits outside that container, so it can still show when numberOfItems is
   // zero while the table stays hidden.
   Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart()
    {
        NgModel = "tableData",
        DisplayName = "Monitor Views",
        Id = "monitorviews",
        NumberOfItems = "numberOfItems"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("    \r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The RazorInject properties are assigned by the view activator before ExecuteAsync runs.
        /// The default! initialisers only silence nullability warnings until then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Url resolves the Admin and Monitor action paths used by the links above.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Html renders every partial on this page, and it is also the target of the
        /// CreatedChangedSort extension.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
