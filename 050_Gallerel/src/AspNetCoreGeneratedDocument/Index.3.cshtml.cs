/*
 * Renders the monitor views list page. It sets the title and layout, opens an AngularJS element
 * run by monitorViewsController and starts it with the model's status code and integration id. It
 * then writes a status chart, a timeline, notification and message panels, a filter bar, and an
 * ng-table whose rows are filled in the browser. The server decides which parts exist:
 * ViewBag.currentUserIsAdministrator gates the delete and batch modals, the add button, the batch
 * header and the row action column, and Html.IsPermitted on Integration gates the integration
 * filter, header and cell. Scope names written as strings here, such as tableParams, filters,
 * selectDirectorTags and tableData, must match what the controller exposes.
 */
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models.Parts.Tables;
    using Gallerel.WebClientCore.Models.Widget;

#line default

#line hidden
#nullable restore
    /// <summary>
    /// The Identifier metadata registers this page under /Views/Monitor/Index.cshtml, which is how
    /// the view engine finds it for the Monitor Index view. The model type supplies StatusCode and
    /// IntegrationId, and both values travel twice: into the Angular init call and into the chart
    /// widget.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Monitor/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Monitor_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Widget.WidgetGrapIdStatusCodeViewModel>
    {
        /// <summary>
        /// Writes the whole response body in document order. Each awaited PartialAsync finishes
        /// writing its partial before the next literal is written, so opening and closing tags
        /// around the partials stay correctly nested.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("\r\n");
WriteLiteral("\r\n");

#nullable restore
#line 5 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
  
    // Both assignments run before any markup is written. Setting Layout makes the output of this
    // page render inside the shared layout view.
    ViewBag.Title = "Monitor";
    Layout = "~/Views/Shared/_Layout.cshtml";

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n\r\n<div ng-controller=\"monitorViewsController\"");
// Builds ng-init from five pieces: "init(", StatusCode, ",", IntegrationId with a leading space,
// and ")". With StatusCode 2 and IntegrationId 15, the element gets ng-init="init(2, 15)", so the
// controller receives the same filter the server model carried.
BeginWriteAttribute("ng-init", " ng-init=\"", 486, "\"", 541, 5);
WriteAttributeValue("", 496, "init(", 496, 5, true);
#nullable restore
#line 11 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
WriteAttributeValue("", 501, Model.StatusCode, 501, 17, false);

#line default
#line hidden
#nullable restore
WriteAttributeValue("", 518, ",", 518, 1, true);
// The " " prefix puts the space between the comma and the integration id, giving "init(2, 15)"
// rather than "init(2,15)".
WriteAttributeValue(" ", 519, 
#nullable restore
#line 11 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                             Model.IntegrationId

#line default
#line hidden
#nullable restore
, 520, 20, false);
WriteAttributeValue("", 540, ")", 540, 1, true);
EndWriteAttribute();
WriteLiteral(">\r\n\r\n");
#nullable restore
#line 13 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
     // The administrator flag comes from ViewBag, so the action rendering this page must set it.
     // The same flag is checked again for the add button, the batch header cell and the row action
     // cell. The header and body checks must stay in step, or the action column would be
     // misaligned.
     if (ViewBag.currentUserIsAdministrator)
    {
        // The delete confirmation text holds the Angular expression {{selectedMonitorView.Name}},
        // and YesClick calls deleteMonitorView(). Both are resolved on the controller scope, so
        // the controller must expose them under exactly these names.
        Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
        {
            ConfirmModalId = "ConfirmModalDelete",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Delete",
            Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
            Text = "Are you sure you want to delete Monitor View: <strong>{{selectedMonitorView.Name}}</strong>?",
            YesClick = "deleteMonitorView()"
        }));

        // ItemHref joins the MonitorView action URL with "/{{item.id}}". If the action URL is
        // /Monitor/MonitorView and an item's id is 7, the link becomes /Monitor/MonitorView/7.
        // SelectDirector points at selectDirectorTags, the same tag source used by the tag filter
        // and the row tag buttons.
        Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedModalsPart("Monitor View")
        {
            ItemHref = @Url.Action("MonitorView", "Monitor") + "/{{item.id}}",
            ShowTags = true,
            SelectDirector = "selectDirectorTags"
        }));
    }

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n\t<div class=\"mb-3 p-0 card card-body\">\r\n\t\t");
#nullable restore
#line 34 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
   // The chart gets a new model that copies StatusCode and IntegrationId from the page model, so
   // the chart covers the same subset as the table. OptionTrueFalse is set as the string "false",
   // not a bool.
   Write(await Html.PartialAsync("Widgets/MonitorViewsChartSmallWidget", new WidgetGrapIdStatusCodeViewModel{ ChartId = "MonitorViewsChartWidget", StatusCode = Model.StatusCode, IntegrationId = Model.IntegrationId, OptionTrueFalse ="false", BarChart = true}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n\r\n\t\t<div class=\"m-0 bg-dark\" style=\"border-top:1px solid #ffffff80\"></div>\r\n\r\n\t\t");
#nullable restore
#line 38 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
   // ListOfTimelineControllers names the scope variable monitorTimelines, which the timeline
   // reads. StartCollapsed keeps it closed until the user opens it.
   Write(await Html.PartialAsync("Monitor/MonitorTimelineChart", new Gallerel.WebClientCore.Models.Parts.MonitorTimelineChartPart()
         {
             ListOfTimelineControllers = "monitorTimelines",
             ShowCustomizeButton = true,
             StartCollapsed = true,
             Id = "MonitorViewTimeline"
         }));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n    </div>\r\n    \r\n    ");
#nullable restore
#line 49 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
// Rendered with an empty model. The table rows below call monitorViewNotifications.hasBadges,
// getBadges and clickBadge on the scope, keyed by MonitorViewId.
Write(await Html.PartialAsync("Widgets/MonitorViewNotificationsWidget", new Gallerel.WebClientCore.Models.Widget.WidgetMonitorViewNotifications()));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n    \r\n    ");
#nullable restore
#line 51 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
// Two message panels are bound to different managers: apiCalls here and apiCallsNotifications
// next. Messages from each group of calls therefore show in their own panel.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
         {
             JSManager = "apiCalls"
         }));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n    ");
#nullable restore
#line 53 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
         {
             JSManager = "apiCallsNotifications"
         }));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
#nullable restore
#line 59 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
               // The text filter, the tag filter and the integration filter all bind to the same
               // filters object, so their values combine into one filter state.
               Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart{ NgModel = "filters" }));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item\">\r\n                    ");
#nullable restore
#line 62 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
               // IsMultiple allows several tags at once. selectDirectorTags is shared with the
               // batch tag modal and each row's tag button, so all three use one tag source.
               Write(await Html.PartialAsync("Parts/Filters/Tag", new Gallerel.WebClientCore.Models.Parts.Filters.TagPart{ NgModel = "filters", SelectDirector = "selectDirectorTags", IsMultiple = true }));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n                </div>\r\n");
#nullable restore
#line 64 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                 // Evaluated against _scopedSettings.Settings. The same Integration permission
                 // check appears again for the header cell and the body cell. All three must
                 // agree, or the integrations column count would differ between header and rows.
                 if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Integration, _scopedSettings.Settings))
                {
                    

#line default
#line hidden
#nullable restore
WriteLiteral("\t\t\t\t    <div class=\"n-filter-item\">\r\n                        ");
#nullable restore
#line 67 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                   // Integrations use their own selector, selectDirectorIntegrations, but still
                   // write into filters.
                   Write(await Html.PartialAsync("Parts/Filters/Integration", new Gallerel.WebClientCore.Models.Parts.Filters.IntegrationPart{ NgModel = "filters", SelectDirector = "selectDirectorIntegrations"}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n\t\t\t\t    </div>\r\n");
#nullable restore
#line 69 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                }

#line default
#line hidden
#nullable restore
#line 70 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                 if (ViewBag.currentUserIsAdministrator)
                {

#line default
#line hidden
#nullable restore
WriteLiteral("                    <div class=\"n-filter-item n-filter-auto n-filter-end\">\r\n                        <a");
// Points to the Admin MonitorView action with no id appended. The Edit link in each row uses the
// same action followed by "/{{ monitorView.MonitorViewId }}".
BeginWriteAttribute("href", " href=\"", 4056, "\"", 4097, 1);
#nullable restore
#line 73 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
WriteAttributeValue("", 4063, Url.Action("MonitorView", "Admin"), 4063, 34, false);

#line default
#line hidden
#nullable restore
EndWriteAttribute();
WriteLiteral(" class=\"btn btn-secondary\"><i class=\"fa fa-plus\"></i> Add Monitor View</a>\r\n                    </div>\r\n");
#nullable restore
#line 75 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                }

#line default
#line hidden
#nullable restore
WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line 80 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
// ShowLoadingNumberOfItemsVariable names numberOfItems. The table wrapper below is shown only when
// numberOfItems > 0, and the no-results part at the end reads the same variable and tableData.
// These three names must stay identical.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
              {
                  JSManager = "tableData",
                  ShowLoadingNumberOfItemsVariable = "numberOfItems"
              }));

#line default
#line hidden
#nullable restore
// Column order is status, name, tags, description, integrations (permission only), time, and
// actions (admin only). The td cells in the row template follow the same order under the same
// conditions. ng-table binds to tableParams and uses the custom pager template.
WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-striped table-hover table-sm table-sm-header-light border border-top-0 table-monitor-status\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
#nullable restore
#line 89 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
               // The Sortable values StatusCode, Description and LastStatusCodeChange match the
               // monitorView fields the row template reads for the same columns.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable = "StatusCode", Text = "", Title = "Sort by Status Code"}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line 90 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{IsNameWithChangedCreated = true}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line 91 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{ Text = "Tags", Title = "Tags", Class="text-left align-top"}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line 92 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable = "Description", Text = "Description", Title = "Description", Class="text-left sortable d-none d-sm-table-cell text-nowrap align-top"}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n");
#nullable restore
#line 93 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                         if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Integration, _scopedSettings.Settings))
                        {
                            

#line default
#line hidden
#nullable restore
#line 95 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                       // An empty Sortable leaves the integrations column without a sort key.
                       Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable = "", Text = "Integrations", Title = "Integrations", Class="text-left text-nowrap align-top d-none d-md-table-cell"}));

#line default
#line hidden
#nullable restore
#line 95 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                                                                                                                                                                                                                                    
                        }

#line default
#line hidden
#nullable restore
WriteLiteral("                        ");
#nullable restore
#line 97 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                   // Text carries raw icon markup instead of words, and Title gives the hover text
                   // for the column.
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable = "LastStatusCodeChange", Text = "<i class='fa far fa-stopwatch'></i>", Title = "Time since last status change", Class="text-left sortable d-none d-sm-table-cell text-nowrap align-top"}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n");
#nullable restore
#line 98 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                         if (ViewBag.currentUserIsAdministrator)
                        {
                            

#line default
#line hidden
#nullable restore
WriteLiteral("                            <th class=\"text-right\">\r\n");
#nullable restore
#line 101 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                                 // BatchManageTags is placed first, and the delete and restore
                                 // actions from BatchDeleteRestore are appended after it. The
                                 // strings "batch.tags" and "batch" name scope paths. The
                                 // resulting list is handed to the batch header partial.
                                 var withSelectedActions = new List<WithSelectedAction> { WithSelectedAction.BatchManageTags("batch.tags") };
                                withSelectedActions.AddRange(WithSelectedAction.BatchDeleteRestore("batch"));

#line default
#line hidden
#nullable restore
WriteLiteral("                                ");
#nullable restore
#line 103 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                           Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedPart() {Actions = withSelectedActions}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n                            </th>\r\n");
#nullable restore
#line 105 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                        }

#line default
#line hidden
#nullable restore
// ng-repeat tracks rows by MonitorViewId, so ids must be unique within the page data, since
// AngularJS rejects duplicate track-by keys. ng-class maps StatusCode 0 to bg-success, 1 to
// bg-warning, 2 to bg-danger, 3 to bg-light and 4 to bg-dark. Any other value gets no row colour.
// The icon call passes allowNothingToMonitor:true.
WriteLiteral("\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                <tbody>\r\n                    <tr ng-repeat=\"monitorView in $data track by monitorView.MonitorViewId\" ng-class=\"{'bg-success': monitorView.StatusCode==0, 'bg-warning': monitorView.StatusCode==1, 'bg-danger': monitorView.StatusCode==2, 'bg-light': monitorView.StatusCode==3, 'bg-dark': monitorView.StatusCode==4}\">\r\n                        <td class=\"table-col-status-code\">\r\n                            <span ng-bind-html=\"StatusCodeHelper.getIcon(monitorView.StatusCode, null, {allowNothingToMonitor:true})\"></span>\r\n                        </td>\r\n                        <td>\r\n\t\t\t\t\t\t    ");
#nullable restore
#line 133 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                   // The row name is built from the scope variable monitorView with id, ngId and
                   // ngHref all null, and the permission type is MonitorView. canEdit is true, and
                   // tableName ties the link to tableParams.
                   Write(Html.NameViewEditUrl(
                        Url,
                        _scopedSettings.Settings,
                        Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.MonitorView,
                        "monitorView",
                        null,
                        null,
                        null,
                        "MonitorView",
                        false,
                        false,
                        false,
                        null,
                        true,
                        "tableParams",
                        null,
                        false,
                        null,
                        true));

#line default
#line hidden
#nullable restore
// Badges appear only when hasBadges returns true for the row's id. Each badge click passes that
// badge's mvId and status back to monitorViewNotifications.
WriteLiteral("\r\n                            <span ng-show=\"monitorViewNotifications.hasBadges(monitorView.MonitorViewId)\">\r\n                                <span ng-repeat=\"v in monitorViewNotifications.getBadges(monitorView.MonitorViewId)\" \r\n                                      class=\"badge badge-secondary item-link mr-1\" \r\n                                      ng-click=\"monitorViewNotifications.clickBadge(v.mvId, v.status)\">\r\n                                    <span ng-bind-html=\"v.text\"></span>\r\n                                </span>\r\n                            </span>\r\n                        </td>\r\n                        <td>\r\n                            ");
#nullable restore
#line 149 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                       // Binds the tag button to monitorView.Tags and uses selectDirectorTags as
                       // its manager, the same one the filter uses.
                       Write(await Html.PartialAsync("Parts/Filters/TagButton", new Gallerel.WebClientCore.Models.Parts.TagsPart{NgModel = "monitorView.Tags", Id="MonitorViewTags", JSManager = "selectDirectorTags"}));

#line default
#line hidden
#nullable restore
// The description goes through the valrito-read-more directive, which is capped at 450px wide. This
// cell uses the same d-sm-table-cell class as its header, so both hide together on narrow screens.
WriteLiteral("\r\n                        </td>\r\n                        <td class=\"d-none d-sm-table-cell\">\r\n                            <div valrito-read-more valrito-text=\"{{monitorView.Description}}\" style=\"max-width:450px;\"></div>\r\n                        </td>\r\n\r\n");
#nullable restore
#line 154 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                         if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Integration, _scopedSettings.Settings))
                        {
                            

#line default
#line hidden
#nullable restore
// Integrations are listed in Name order through the orderBy filter, one per line in a vertical
// flex column.
WriteLiteral("                            <td class=\"d-none d-md-table-cell\" style=\"max-width:350px;\">\r\n" +
"\t\t\t\t\t\t\t\t<div class=\"d-flex flex-column\">\r\n\t\t\t\t\t\t\t\t\t<div ng-repeat=\"integration" +
" in monitorView.Integrations | orderBy:\'Name\'\"\r\n\t\t\t\t\t\t\t\t\t\t class=\"text-nowrap mt-1 d-fle" +
"x flex-row\">\r\n\t\t\t\t\t\t\t\t\t\t");
#nullable restore
#line 157 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                                   // Integration links go to the Repository Integration view with
                                   // canEdit false, and they show value paths and copy buttons.
                                   // The single bookmark, "Show Landscape", joins the
                                   // IntegrationLandscape URL with
                                   // "/{{integration.IntegrationId}}" for each integration.
                                   Write(Html.NameViewEditUrl(
                                    Url,
                                    _scopedSettings.Settings,
                                    Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryIntegration,
                                    "integration",
                                    null,
                                    null,
                                    "{{integration.Name}}",
                                    "Integration",
                                    false,
                                    true,
                                    true,
                                    "Repository",
                                    false,
                                    "tableParams",
                                    new List<(string OptionalText, string OptionalLink, string OptionalIcon)>
                                    {
                                        ("Show Landscape", @Url.Action("IntegrationLandscape", "Repository") + "/{{integration.IntegrationId}}", "far fa-fw fa-map")
                                    },
                                    false,
                                    null,
                                    true));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t</td>\r\n");
#nullable restore
#line 187 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                        }

#line default
#line hidden
#nullable restore
// Both the hover title and the visible text come from monitorView.LastStatusCodeChange. The title
// shows a local formatted time, and the visible text shows a humanized duration; both are scope
// functions.
WriteLiteral("                        <td class=\"d-none d-sm-table-cell text-nowrap\">\r\n                            <span title=\"{{fromOffsetToLocalFormatted(monitorView.LastStatusCodeChange)}}\">{{formatDurationHumanized(monitorView.LastStatusCodeChange)}}</span>\r\n                        </td>\r\n");
#nullable restore
#line 191 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                         if (ViewBag.currentUserIsAdministrator)
                        {
                            

#line default
#line hidden
#nullable restore
WriteLiteral("                            <td class=\"table-col-action text-right align-middle\">\r\n                " +
"                <div class=\"btn-group\">\r\n                                    <button" +
" class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=" +
"\"dropdown\">Action</button>\r\n                                    <div class=\"dropdown-" +
"menu dropdown-menu-right\">\r\n                                        <a class=\"drop" +
"down-item\"");
// The href is built from four pieces: the Monitor MonitorView URL, "/{{", "
// monitorView.MonitorViewId" and " }}". Each space prefix is kept, giving .../MonitorView/{{
// monitorView.MonitorViewId }}, which Angular fills in for each row.
BeginWriteAttribute("href", " href=\"", 12090, "\"", 12166, 4);
#nullable restore
#line 196 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
WriteAttributeValue("", 12097, Url.Action("MonitorView","Monitor"), 12097, 37, false);

#line default
#line hidden
#nullable restore
WriteAttributeValue("", 12134, "/{{", 12134, 3, true);
WriteAttributeValue(" ", 12137, "monitorView.MonitorViewId", 12138, 26, true);
WriteAttributeValue(" ", 12163, "}}", 12164, 3, true);
EndWriteAttribute();
WriteLiteral("><i class=\"fas fa-fw fa-display\"></i> Show</a>\r\n                            " +
"            <a class=\"dropdown-item\"");
// Same pattern as Show but on the Admin controller, so Show and Edit differ only by controller.
BeginWriteAttribute("href", " href=\"", 12279, "\"", 12353, 4);
#nullable restore
#line 197 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
WriteAttributeValue("", 12286, Url.Action("MonitorView","Admin"), 12286, 35, false);

#line default
#line hidden
#nullable restore
WriteAttributeValue("", 12321, "/{{", 12321, 3, true);
WriteAttributeValue(" ", 12324, "monitorView.MonitorViewId", 12325, 26, true);
WriteAttributeValue(" ", 12350, "}}", 12351, 3, true);
EndWriteAttribute();
WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n\t\t\t\t\t\t" +
"\t\t\t\t\t\t</a>\r\n                                        <div class=\"dropdown-divider\"" +
"></div>\r\n                                        ");
#nullable restore
#line 201 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                                   // Passes the object type "MonitorView" and the Angular id
                                   // expression, so the menu entries resolve per row.
                                   Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("MonitorView", "monitorView.MonitorViewId")));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n                                        <div class=\"dropdown-divider\"></div>\r\n                    " +
"                    ");
#nullable restore
#line 203 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                                   // ShowRestore is false, so the row menu offers no restore. The
                                   // batch header above still includes restore through
                                   // BatchDeleteRestore.
                                   Write(await Html.PartialAsync("Parts/Tables/_RowActions", new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("monitorView") { ShowRestore = false}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n                                    </div>\r\n                                </div>");

WriteLiteral("\r\n                                <span class=\"d-inline-block align-middle\">\r\n                    " +
"                ");
#nullable restore
#line 206 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                               // Row and RowId register each row's checkbox by MonitorViewId.
                               // These selections are what the batch actions in the header act on.
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedRowPart{ Row = "monitorView", RowId = "monitorView.MonitorViewId"}));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n                                </span>\r\n                            </td>\r\n");
#nullable restore
#line 209 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
                        }

#line default
#line hidden
#nullable restore
WriteLiteral("                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
#nullable restore
#line 214 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
   // The count is labelled "Monitor View" and sits inside the wrapper, so it shows only when
   // numberOfItems > 0.
   Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Monitor View")));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n    </div>\r\n\r\n    ");
#nullable restore
#line 217 "/_/_TrueNorth2909/Views/Monitor/Index.cshtml"
// Uses NgModel tableData and NumberOfItems numberOfItems, the same names as the table panel. This
// makes it the counterpart of the table wrapper's ng-show.
Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart()
      {
          NgModel = "tableData",
          DisplayName = "Monitor Views",
          Id = "monitorviews",
          NumberOfItems = "numberOfItems"
      }));

#line default
#line hidden
#nullable restore
WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Its Settings are passed to every IsPermitted check and both NameViewEditUrl calls.
        /// Permission decisions on this page all come from this one injected object.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// The typed helper on which the page calls PartialAsync and the extension methods
        /// IsPermitted and NameViewEditUrl.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Widget.WidgetGrapIdStatusCodeViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
