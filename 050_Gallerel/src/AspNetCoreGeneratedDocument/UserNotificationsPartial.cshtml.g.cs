#pragma warning disable 1591
#nullable disable
#nullable restore
#line hidden
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Connections.Features;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Diagnostics;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.Compilation;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewComponents;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.AspNetCore.RequestDecompression;
using Microsoft.AspNetCore.Razor;
using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
using Microsoft.AspNetCore.ResponseCaching;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Constraints;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;
using Gallerel;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Panels;
using Gallerel.WebClientCore.Models.Parts;
using Gallerel.WebClientCore.Models.Parts.Filters;
using Gallerel.WebClientCore.Models.Parts.Tables;
#nullable restore
#line (1,2)-(1,37) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line (2,2)-(2,35) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable disable
#nullable restore
#line (3,2)-(3,57) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Razor.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line (4,2)-(4,31) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line (5,2)-(5,49) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line (6,2)-(6,53) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,2)-(7,56) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
#nullable restore
#line (8,2)-(8,52) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,2)-(9,62) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,2)-(10,60) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (11,2)-(11,62) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
#nullable restore
#line (12,2)-(12,31) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (13,2)-(13,26) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (14,2)-(14,43) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line (15,2)-(15,34) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Text.Json;

#line default
#line hidden
#nullable disable

namespace AspNetCoreGeneratedDocument
{
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/UserNotifications/UserNotificationsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_UserNotifications_UserNotificationsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div ng-controller=\"userNotificationsController\">\r\n\t");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
            {
                ConfirmModalId = "ConfirmModalTurnOffUserNotification",
                AriaLabelledBy = "ConfirmModalTurnOffUserNotification",
                Title = "Confirm intent",
                Icon = "<span ng-bind-html='UserNotificationIconHelper.getDeleteIcon(selectedUserNotification.Status)'></span>",
                Text = "Are you sure you want to turn off (or postpone) the User Notification: <strong>{{selectedUserNotification.Title}}</strong>?<br/> If it has a recurrence, it will instead be postponed by that amount.",
                YesClick = "turnOffUserNotification(selectedUserNotification, true)",
            }));

            WriteLiteral("\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
            {
                ConfirmModalId  = "ConfirmModalAddOneHourUserNotification",
                AriaLabelledBy  = "ConfirmModalAddOneHourUserNotification",
                Title           = "Confirm intent to prolong User Notification",
                Icon            = "<span class='fa-layers fa-fw'>\r\n                <i class='fas fa-bell text-info'></i>\r\n                <i class='fas fa-plus text-white' data-fa-transform='shrink-2 down-5 right-5'></i>\r\n                <i class='fas fa-plus' data-fa-transform='shrink-3 down-5.5 right-5.5'></i>\r\n            </span>",
                Text            = "Are you sure you want to add one hour to User Notification: <strong>{{selectedUserNotification.Title}}</strong>?",
                YesClick        = "addOneHourToUserNotification(selectedUserNotification, true)",
            }));

            WriteLiteral("\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
            {
                ConfirmModalId = "ConfirmModalDelete",
                AriaLabelledBy = "ConfirmModalDelete",
                Title = "Confirm intent to Delete",
                Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
                Text = "Are you sure you want to Delete User Notification: <strong>{{selectedUserNotification.Title}}</strong>?<br/>It is no longer shown to anyone until it is restored.",
                YesClick = "deleteUserNotification()",
            }));

            WriteLiteral("\r\n    ");
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
            {
                ConfirmModalId = "ConfirmModalRestore",
                AriaLabelledBy = "ConfirmModalRestore",
                Title = "Confirm intent to Restore",
                Icon = "<i class=\"fas fa-fw fa-trash-can-arrow-up\"></i>",
                Text = "Are you sure you want to Restore User Notification: <strong>{{selectedUserNotification.Title}}</strong>?",
                YesClick = "restoreUserNotification()",
            }));

            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel()
            {
                JSManager = "apiCalls",
            }));

            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart
            {
                NgModel = "filters",
            }));

                WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
                Write(await Html.PartialAsync("Parts/Filters/IncludeInactive", new ShowOldUserNotifications
                {
                    NgModel = "filters",
                    DisplayName = "User Notifications",
                }));

                WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
                Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart
                {
                    NgModel = "filters",
                    DisplayName = "User Notifications",
                }));

                WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
                Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel()
                {
                    JSManager = "tableData",
                    ShowLoadingNumberOfItemsVariable = "numberOfItems",
                }));

                WriteLiteral("\r\n   \r\n    <div class=\"ng-hide\"  ng-show=\"numberOfItems > 0\" >\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                {
                    Sortable = "IsDeleted",
                    Text = "",
                    Title = "Is Deleted",
                    NgIf = "filters.includeDeleted"
                }));

                WriteLiteral("\r\n\t\t\t\t\t    ");
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                {
                    Sortable = "Status",
                    Text = "",
                    Title = "Status",
                }));

                WriteLiteral("\r\n\t\t\t\t\t    ");
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                {
                    IsNameWithChangedCreated = true,
                    Sortable = "Title",
                    Text = "Title",
                    Title = "Title",
                }));

                WriteLiteral("\r\n\t\t\t\t\t    ");
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                {
                    Sortable = "",
                    Text = "",
                    Title = "",
                }));

                WriteLiteral("\r\n\t\t\t\t\t    ");
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                {
                    Sortable = "StartDate",
                    Text = "Start Date",
                    Title = "Start Date",
                }));

                WriteLiteral("\r\n\t\t\t\t\t    ");
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                {
                    Sortable = "EndDate",
                    Text = "End Date",
                    Title = "End Date",
                }));

                WriteLiteral("\r\n\t\t\t\t\t    ");
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                {
                    Sortable = "IsPromoted",
                    Text = "Promoted",
                    Title = "Promoted",
                }));

                WriteLiteral("\r\n\t\t\t\t\t    ");
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                {
                    Sortable = "IsGlobal",
                    Text = "Global",
                    Title = "Global",
                }));

                WriteLiteral("\r\n\t\t\t\t\t\t<th></th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                \r\n                <tbody>\r\n                    <tr ng-repeat=\"userNotification in $data track by userNotification.UserNotificationId\" ng-class=\"{'deleted' :(userNotification.IsDeleted == true)}\">\r\n                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"userNotification.IsDeleted\" title=\"This User Notification is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!userNotification.IsDeleted\" title=\"This User Notification is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                        </td>\r\n                        <td class=\"table-col-status-code\">\r\n                            <span ng-bind-html=\"UserNotificationIconHelper.getIcon(userNotification.Status)\"></span>\r\n                        </td>\r\n                        <td>\r\n                            <a");
                BeginWriteAttribute("href", " href=\"", 7014, "\"", 7101, 2);
                WriteAttributeValue("", 7021, Url.Action("UserNotification", "Admin"), 7021, 40, false);
#nullable restore
#line (140,82)-(140,138) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\UserNotifications\UserNotificationsPartial.cshtml"
WriteAttributeValue("", 7061, "/{{userNotification.UserNotificationId}}", 7061, 40, true);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n                                <span class=\"break-word\" valrito-read-more valrito-text=\"{{userNotification.Title}}\"></span>\r\n                            </a>\r\n                            ");
                Write(Html.CreatedChangedSort("userNotification", "tableParams"));

                WriteLiteral("\r\n                        </td>\r\n                        <td class=\"table-col-deleted\">\r\n                            <span ng-class=\"{'badge badge-success':userNotificationActivityStatus(userNotification).status ==2,\r\n                                  'badge badge-danger': userNotificationActivityStatus(userNotification).status==3, \r\n                                  'badge badge-secondary': userNotificationActivityStatus(userNotification).status==1}\" \r\n                                  title=\"This User Notification is {{userNotificationActivityStatus(userNotification).title}} \">\r\n");
                WriteLiteral("                                    <span ng-switch=\"userNotificationActivityStatus(userNotification).status\">\r\n                                        <span ng-switch-when=\"1\"><i class=\"far fa-fw fa-info\"></i></span>\r\n                                        <span ng-switch-when=\"2\"><i class=\"far fa-fw fa-check\"></i></span>\r\n                                        <span ng-switch-when=\"3\"><i class=\"far fa-fw fa-circle-xmark\"></i></span>\r\n                                    </span>\r\n                                    {{userNotificationActivityStatus(userNotification).title}}\r\n                            </span>\r\n                        </td>\r\n                        <td ng-attr-title=\"{{userNotification.StartDate}}\" class=\"table-col-log-date-time\">\r\n                            {{formatDate(userNotification.StartDate)}}\r\n                        </td>\r\n                        <td ng-attr-title=\"{{userNotification.EndDate}}\" class=\"table-col-log-date-time\">\r\n                            {{formatDate(userNotification.EndDate)}}\r\n                        </td>\r\n                        <td>\r\n                            <span ng-if=\"userNotification.IsPromoted===true\"><i class=\"fa fa-check\"></i></span>\r\n                        </td>\r\n                        <td>\r\n                            <span ng-if=\"userNotification.IsGlobal===true\"><i class=\"fa fa-check\"></i></span>\r\n                        </td>\r\n\r\n                        <td class=\"table-col-action text-right align-middle\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item\"");
                BeginWriteAttribute("href", " href=\"", 9890, "\"", 9977, 2);
                WriteAttributeValue("", 9897, Url.Action("UserNotification", "Admin"), 9897, 40, false);
#nullable restore
#line (196,82)-(196,138) "D:\source\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\UserNotifications\UserNotificationsPartial.cshtml"
WriteAttributeValue("", 9937, "/{{userNotification.UserNotificationId}}", 9937, 40, true);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n\t\t\t\t\t\t\t\t</a>\r\n                                <a class=\"dropdown-item item-link\"\r\n                                    ng-click=\"addOneHourToUserNotification(userNotification)\">\r\n                                    <span class='fa-layers fa-fw'>\r\n                                        <i class='fas fa-bell text-info'></i>\r\n                                        <i class='fas fa-plus text-white' data-fa-transform='shrink-2 down-5 right-5'></i>\r\n                                        <i class='fas fa-plus' data-fa-transform='shrink-3 down-5.5 right-5.5'></i>\r\n                                    </span>\r\n                                    Add one hour <span class=\"text-muted\">to User Notification</span>\r\n                                </a>\r\n                                <a class=\"dropdown-item item-link\" \r\n                                   ng-hide=\"isPassed(userNotification)\"\r\n                                    ng-click=\"turnOffUserNotification");
                WriteLiteral("(userNotification)\">\r\n                                    <span ng-bind-html=\"UserNotificationIconHelper.getDeleteIcon(userNotification.Status)\"></span>\r\n                                    <span ng-if=\"!userNotification.TimeIntervalConfig\">Deactivate</span>\r\n\t\t\t\t\t\t\t\t\t<span ng-if=\"userNotification.TimeIntervalConfig\">Postpone</span>\r\n\t\t\t\t\t\t\t\t\t<span class=\"text-muted\"> User Notification</span>\r\n                                </a>\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
                Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("UserNotification", "userNotification.UserNotificationId")));

                WriteLiteral("\r\n                                <div class=\"dropdown-divider\"></div>\r\n                                ");
                Write(await Html.PartialAsync("Parts/Tables/_RowActions", new RowActionsPart("userNotification")));

                WriteLiteral("\r\n                            </div>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
                Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("User Notification", "User Notifications")));

                WriteLiteral("\r\n    </div>\r\n      \r\n     ");
                Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart
                {
                    NgModel = "tableData",
                    DisplayName = "User Notifications",
                    Id = "usernotifications",
                    NumberOfItems = "numberOfItems",
                }));

                WriteLiteral("\r\n</div>");
            }
            #pragma warning restore 1998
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
