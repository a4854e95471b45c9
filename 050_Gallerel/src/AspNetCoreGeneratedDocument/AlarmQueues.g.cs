#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Admin_AlarmQueues), @"mvc.1.0.view", @"/Views/Admin/AlarmQueues.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor;
    using global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.Libraries.Authorization.Policies;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Panels;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Models.Parts.Filters;
    using global::Gallerel.WebClientCore.Models.Parts.Tables;
    using global::System.Threading.Tasks;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/AlarmQueues.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_AlarmQueues : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            ViewBag.Title = "Alarm Queue";
            Layout = "~/Views/Shared/_Layout.cshtml";
            WriteLiteral("\r\n\r\n<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-bell-slash\"></i> Alarm Queue\r\n        <div class=\"small\">\r\n            This queue should be empty. If any items exist on this page, this indicates there are possibly issues in some alarm configurations. \r\n            Gallerel will try to send these alarms again. If the issue is caused by a temporary disruption, the queue will clear up by itself.\r\n            Please use the Exception column below to confirm whether the issue is a configuration error, or temporary.\r\n            Administrators can change the maximum number of retries and the timeout for sending each alarm in the AlarmQueueSettings <a");
            BeginWriteAttribute("href", " href=\"", 790, "\"", 872, 1);
            WriteAttributeValue("", 797, global::Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(Url, "SystemParameter", "Admin", new { key = "AlarmQueueSettings" }), 797, 75, false);
            EndWriteAttribute();
            WriteLiteral(">system parameter</a>.\r\n        </div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div ng-controller=\"alarmQueuesController\">\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to <strong>permanently delete</strong> the selected item?", YesClick = "delete()" }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalResetRetries", AriaLabelledBy = "confirmModal", Title = "Confirm intent to reset the retry counter", Icon = "<i class=\"far fa-fw fa-rotate-left\"></i>", Text = "Are you sure you want to <strong>reset the retry counter</strong> for the selected item? Gallerel will start trying to send it again.", YesClick = "resetRetries()" }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalResetAllRetries", AriaLabelledBy = "confirmModal", Title = "Confirm intent to reset all retry counters", Icon = "<i class=\"far fa-fw fa-rotate-left\"></i>", Text = "Are you sure you want to <strong>reset the retry counter for every alarm in the queue?</strong> Gallerel will start trying to send all of them again.", YesClick = "resetAllRetries()" }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalPurge", AriaLabelledBy = "confirmModal", Title = "Confirm intent to delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to <strong>permanently delete all items in the queue?</strong>", YesClick = "deleteAll()" }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "apiCalls" }));
            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "filters" }));
            WriteLiteral("\r\n                </div>\r\n");
            WriteLiteral(@"                <div class=""n-filter-item n-filter-auto n-filter-end d-flex"">
                    <button type=""button"" class=""btn btn-danger mr-2"" ng-disabled=""unfilteredNumberOfItems === 0""
                        data-toggle=""modal"" data-target=""#ConfirmModalResetAllRetries"">
                        <i class=""far fa-fw fa-rotate-left""></i> Reset All Retries
                    </button>
                    <button type=""button"" class=""btn btn-danger"" ng-disabled=""unfilteredNumberOfItems === 0""
                        data-toggle=""modal"" data-target=""#ConfirmModalPurge"">
                        <i class=""far fa-fw fa-trash-can""></i> Purge Queue
                    </button>
                </div>
            </div>
        </div>
    </div>

    ");
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" data-ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "", Text = "Alarm Plugin", Title = "The Alarm Plugin entry the alert is for; click to edit it", IsNameWithChangedCreated = true, SortableChangedCreated = true }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "", Text = "Monitor Views", Title = "The Monitor Views the alert is about, with the state each had when it was raised" }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "", Text = "Retries", Title = "Number of retries / Last retry at" }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "", Text = "Last Exception", Title = "The exception that prevented the alarm from being sent" }));
            WriteLiteral("\r\n\t\t\t\t\t    ");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart() { Sortable = "", Text = "JSON Data", Title = "The raw data used by the backend service to send the alarm" }));
            WriteLiteral("\r\n\r\n\t\t\t\t\t\t<th></th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                \r\n                <tbody>\r\n                    <tr ng-repeat=\"item in $data track by item.AlarmQueueId\">\r\n                        <td data-testid=\"alarm-queue-plugin\">\r\n                            <a");
            BeginWriteAttribute("href", " href=\"", 6720, "\"", 6778, 2);
            WriteAttributeValue("", 6727, global::Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(Url, "AlarmPlugin", "Admin"), 6727, 34, false);
            WriteAttributeValue("", 6761, "/{{item.AlarmId}}", 6761, 17, true);
            EndWriteAttribute();
            WriteLiteral(@" title=""Edit Alarm Plugin"">
                                <span class=""break-word"" ng-bind=""item.AlarmName || ('Alarm Plugin ' + item.AlarmId)""></span>
                            </a>
                            <span class=""badge badge-danger ng-hide"" ng-show=""item.AlarmIsDeleted === true"" title=""This Alarm Plugin entry is deleted; restore it, or delete this queued alert"">
                                <i class=""fal fa-fw fa-trash-can""></i> Deleted
                            </span>
                            <span class=""badge badge-secondary ng-hide"" ng-show=""item.AlarmIsDeleted == null"" title=""This Alarm Plugin entry no longer exists; delete this queued alert"">
                                <i class=""far fa-fw fa-ban""></i> Missing
                            </span>
                            ");
            Write(Html.CreatedChangedSort("item", "tableParams"));
            WriteLiteral(@"
                        </td>
                        <td data-testid=""alarm-queue-monitor-views"">
                            <div ng-repeat=""view in item.MonitorViews track by $index"" class=""text-nowrap"" title=""{{view.Name}}: {{statusCodeHelper.getName(view.StatusCode)}} when the alert was raised"">
                                <span ng-bind-html=""statusCodeHelper.getIcon(view.StatusCode)""></span>
                                <span class=""break-word"" ng-bind=""view.Name""></span>
                            </div>
                            <span class=""text-black-50 ng-hide"" ng-show=""!item.MonitorViews || item.MonitorViews.length === 0"">Not stored in the alert</span>
                        </td>
                        <td>
                            <span ng-class=""{'text-danger font-weight-bold': isRetriesExhausted(item)}"" title=""{{getRetriesTitle(item)}}"">
                                {{item.Retries}}<span ng-if=""maxRetries > 0""> / {{maxRetries}}</span>
                            ");
            WriteLiteral(@"</span>
                            <span class=""badge badge-danger"" ng-if=""isRetriesExhausted(item)"" title=""{{getRetriesTitle(item)}}"">
                                <i class=""far fa-ban""></i> No longer retried
                            </span>
                            <span class=""badge badge-secondary"" title=""Last Retry At: {{nCommon.fromOffsetToLocalFormatted(item.LastRetry)}}"">
                                <span ng-show=""false"">...</span>
                                <span class=""ng-hide"" ng-show=""true""><i class=""far fa-calendar-pen""></i> {{nCommon.formatDurationHumanized(item.LastRetry)}}</span>
                            </span>
                        </td>
                        <td>
                            <div valrito-read-more valrito-text=""{{item.LastException}}""></div>
                            <div class=""btn btn-xs btn-secondary"" ng-show=""item.LastException"" ng-click=""copyToClipboard(item.LastException, $event)""><i class=""far fa-copy""></i> Copy</div>
                ");
            WriteLiteral(@"        </td>
                        <td>
                            {{floor(item.Data.length / 1024)}} kb
                            <div class=""btn btn-xs btn-secondary"" ng-click=""copyToClipboard(item.Data, $event)""><i class=""far fa-copy""></i> Copy</div>
                        </td>
                        <td class=""table-col-action text-right align-middle"">
                            <button class=""btn btn-primary btn-xs dropdown-toggle"" data-boundary=""window"" data-toggle=""dropdown"">
                                Action
                            </button>

                            <div class=""dropdown-menu dropdown-menu-right"">
                                <a class=""dropdown-item item-link""
                                   data-toggle=""modal"" data-target=""#ConfirmModalResetRetries""
                                   ng-click=""setSelected(item)"">
                                    <i class=""far fa-rotate-left""></i> Reset retry counter
                                </a>
 ");
            WriteLiteral(@"                               <a class=""dropdown-item item-link""
                                   data-toggle=""modal"" data-target=""#ConfirmModalDelete""
                                   ng-click=""setSelected(item)"">
                                    <i class=""far fa-trash-can""></i> Delete
                                </a>
                            </div>
                        </td>
                    </tr>
                </tbody>
            </table>
        </div>
        ");
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Alarm Queue")));
            WriteLiteral("\r\n    </div>\r\n    ");
            Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart() { NgModel = "tableData", DisplayName = "Alarm Queues", Id = "alarmQueues", NumberOfItems = "numberOfItems" }));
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
    }
}
#pragma warning restore 1591
