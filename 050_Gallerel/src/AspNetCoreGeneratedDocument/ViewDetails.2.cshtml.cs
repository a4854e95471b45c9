/*
 * Renders the details page for one logged event, taking its data from FlowEventViewModel. It sets
 * the title and layout, then opens a messageDetailsController element that wraps all other markup.
 * Event values are written into JavaScript object literals inside ng-init and ng-click attributes,
 * and into MVC action URLs. The toolbar depends on three inputs: the log view's permission checks,
 * whether the event has a stored message body (hasMessageBody, computed once and reused by both
 * menu blocks) and the administrator flag. After the toolbar come the API status panel, a notice
 * shown once the event is removed, and the event partial.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Core;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Panels;

    /// <summary>
    /// The identifier links this class to the Razor view path under which the page is found and
    /// rendered.
    /// </summary>
    [RazorCompiledItemMetadata("Identifier", "/Views/Log/ViewDetails.cshtml")]
    [CreateNewOnMetadataUpdate]
    internal sealed class Views_Log_ViewDetails : RazorPage<FlowEventViewModel>
    {
        /// <summary>
        /// Writes the page top to bottom, so the order of the Write calls is the order of the
        /// markup. The awaited partials are written inline at the point where they are called.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Both values must be set before output so that this body is rendered inside the
            // shared layout, which receives the title.
            ViewBag.Title = "Event Details";
            Layout = "~/Views/Shared/_Layout.cshtml";

            // Holds JavaScript source rather than a C# value: the text null is written when the
            // event has no message type, so the script receives a null literal.
            var messageType = "null";
            if (Model.FlowEvent.MessageType is not null)
            {
                // The doubled braces in the interpolated string give single braces in the output.
                // With id 7 the text starts {MessageTypeId: 7, Name: ' and the name passes through
                // Html.JsonSafe because it lands inside a quoted script string.
                messageType = $"{{MessageTypeId: {Model.FlowEvent.MessageType.MessageTypeId}, Name: '{Html.JsonSafe(Model.FlowEvent.MessageType.Name)}', IsDeleted: {Html.JsonTrueFalse(Model.FlowEvent.MessageType.IsDeleted)}}}";
            }

            // Every later element nests inside this div, which is closed by the final literal.
            // init receives the log view id and true or false depending on Html.IsAdministrator().
            WriteLiteral("\r\n<div ng-controller=\"messageDetailsController\" ng-init=\"init(");
            Write(ViewBag.logViewId);
            WriteLiteral(", ");
            Write(Html.IsAdministrator() ? "true" : "false");
            WriteLiteral(")\">\r\n    ");

            // YesClick is script text run by the confirm button. With LogViewId 3, EventId E1 and
            // LogDatabaseId 2 it reads removeEvent(3,'E1',2). Only the event id is quoted, because
            // the other two values are numeric.
            var removeEventModal = new RemoveEventModal
            {
                RemoveModalId = "RemoveEventModal",
                GallerelId = Model.FlowEvent.SequenceNo,
                AriaLabelledBy = "RemoveEventModal",
                Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
                Title = "Confirm intent to Delete Log Event #" + Model.FlowEvent.SequenceNo,
                YesClick = "removeEvent(" + Model.LogView.LogViewId + ",'" + Model.FlowEvent.EventId + "'," + Model.FlowEvent.LogDatabaseId + ")"
            };
            // The modal's markup is emitted here so that the Remove link in the Advanced menu can
            // open it by the id RemoveEventModal.
            Write(await Html.PartialAsync("Modals/RemoveEventModal", removeEventModal));
            WriteLiteral("\r\n\r\n    ");

            // The id ShareEvents matches the data-target of the Share Event button further down.
            // The value to copy is the model's CopyUrl.
            var copyValueModal = new CopyValueModal
            {
                ModalId = "ShareEvents",
                AriaLabelledBy = "shareEventsModal",
                Title = "Share Event Details",
                Text = "Copy the URL to the clipboard",
                Icon = "<i class=\"far fa-fw fa-share\"></i>",
                Label = "URL",
                Value = Model.CopyUrl
            };
            Write(await Html.PartialAsync("Modals/CopyValueModal", copyValueModal));
            // Passes the event to the search field wizard. The message id is written quoted, or as
            // the bare word null when MessageGuid has no value, so the script gets either a string
            // or null.
            WriteLiteral("\r\n\r\n    <div ng-init=\"eventToSearchFieldManager.setEvent({ eventId:'");
            Write(Model.FlowEvent.EventId);
            WriteLiteral("', messageId: ");
            Write(Model.FlowEvent.MessageGuid.HasValue ? $"'{Model.FlowEvent.MessageGuid.Value}'" : "null");
            WriteLiteral(" , logViewId:");
            Write(Model.LogView.LogViewId);
            WriteLiteral(", logDatabaseId:");
            Write(Model.FlowEvent.LogDatabaseId);
            WriteLiteral(" , messageType:");
            // WriteLiteral is used so the prepared object literal keeps its braces and quotes
            // unencoded.
            WriteLiteral(messageType);
            WriteLiteral(" })\">\r\n");

            WriteHtmlLine("        <div class=\"page-title-flex\">");
            WriteHtmlLine("            <div class=\"page-title\">");
            WriteHtmlLine("                <i class=\"far fa-fw fa-envelope-open-text text-black-50\"></i> Log Event Details");
            WriteHtmlLine("                <div class=\"small\">All information and advanced management options for the Log Event</div>");
            WriteHtmlLine("            </div>");
            WriteHtmlLine("            <div class=\"page-btn-toolbar\">");
            // The toolbar is hidden once eventIsDeleted becomes true. The resize class stacks the
            // buttons vertically on xs and sm screens.
            WriteHtmlLine("                <div class=\"btn-group\" ng-show=\"!eventIsDeleted\" n-resize-class=\"{xs:'btn-group-vertical',sm:'btn-group-vertical','md':'btn-group', 'lg':'btn-group', 'xl':'btn-group'}\">");

            // A body counts as present only when Size has a value and MessageGuid has a non-empty
            // value. For example, Size 512 with a null MessageGuid gives false, and the disabled
            // variants are rendered instead.
            var hasMessageBody = Model.FlowEvent.Size.HasValue && Model.FlowEvent.MessageGuid.HasValue && Model.FlowEvent.MessageGuid.Value != Guid.Empty;

            // && binds tighter than ||, so the format menu appears for raw-view permission alone,
            // or for formatted-view permission together with at least one stylesheet.
            if (Model.LogView.IsPermitted(PermissionObjectTypes.MessageViewRaw) ||
                Model.LogView.IsPermitted(PermissionObjectTypes.MessageViewFormatted) && HasStylesheets())
            {
                WriteHtmlLine("                        <div class=\"btn-group\">");
                WriteHtmlLine("                            <button class=\"btn btn-primary dropdown-toggle\" data-toggle=\"dropdown\">");
                WriteHtmlLine("                                Choose view format");
                WriteHtmlLine("                            </button>");
                WriteHtmlLine("                            <div class=\"dropdown-menu\">");

                // Without a body the menu still opens but offers only a disabled raw entry with a
                // tooltip, whichever permission let the menu appear.
                if (hasMessageBody)
                {
                    if (Model.LogView.IsPermitted(PermissionObjectTypes.MessageViewRaw))
                    {
                        WriteHtmlLine("                                        <h6 class=\"dropdown-header dropdown-header-inline-separator\">");
                        WriteHtmlLine("                                            <div class=\"dropdown-header-container\">");
                        WriteHtmlLine("                                                View raw message");
                        WriteHtmlLine("                                            </div>");
                        WriteHtmlLine("                                        </h6>");
                        // The inline entry opens the raw message in the page through
                        // openViewRawMessage, passing the same identifiers as the setEvent call
                        // plus the size.
                        WriteLiteral("                                        <a class=\"dropdown-item dropdown-item-link\" ng-click=\"openViewRawMessage({eventId:'");
                        Write(Model.FlowEvent.EventId);
                        WriteLiteral("', messageId:'");
                        Write(Model.FlowEvent.MessageGuid);
                        WriteLiteral("', logViewId:");
                        Write(Model.LogView.LogViewId);
                        WriteLiteral(", logDatabaseId:");
                        Write(Model.FlowEvent.LogDatabaseId);
                        WriteLiteral(", size:");
                        // The size is written as a bare number, or as null when absent, so the
                        // script sees a numeric literal.
                        Write(Model.FlowEvent.Size.HasValue ? Model.FlowEvent.Size.ToString() : "null");
                        WriteHtmlLine("});\"><i class=\"far fa-fw fa-file-code\"></i> View raw message</a>");
                        WriteLiteral("                                        <a class=\"dropdown-item dropdown-item-link\" target=\"_blank\" href=\"");
                        // The second raw entry goes to the Message View action in a new tab. It
                        // identifies the message by its GUID, not by the event id.
                        Write(Url.Action("View", "Message", new { logViewId = Model.LogView.LogViewId, messageid = Model.FlowEvent.MessageGuid, logDatabaseId = Model.FlowEvent.LogDatabaseId }));
                        WriteHtmlLine("\">");
                        WriteHtmlLine("                                            <i class=\"far fa-fw fa-file-code\"></i> View raw message <sup><i class=\"far fa-external-link\"></i></sup>");
                        WriteHtmlLine("                                        </a>");
                    }

                    if (Model.LogView.IsPermitted(PermissionObjectTypes.MessageViewFormatted) && HasStylesheets())
                    {
                        WriteHtmlLine("                                            <h6 class=\"dropdown-header\">");
                        WriteHtmlLine("                                                Stylesheet formatted");
                        WriteHtmlLine("                                            </h6>");

                        // HasStylesheets has already confirmed that MessageType and its list are
                        // non-null. Deleted stylesheets are skipped one by one, and the header
                        // above is written whatever the loop emits.
                        foreach (var stylesheet in Model.FlowEvent.MessageType.Stylesheets)
                        {
                            if (!stylesheet.IsDeleted)
                            {
                                WriteLiteral("                                                    <a class=\"dropdown-item\" target=\"_blank\" href=\"");
                                // The same View action as the raw link, with stylesheetId added so
                                // the message is shown through that stylesheet.
                                Write(Url.Action("View", "Message", new { logViewId = Model.LogView.LogViewId, messageid = Model.FlowEvent.MessageGuid, logDatabaseId = Model.FlowEvent.LogDatabaseId, stylesheetId = stylesheet.StylesheetId }));
                                WriteHtmlLine("\">");
                                WriteLiteral("                                                        <i class=\"far fa-fw fa-file-lines\"></i> View message formatted as '");
                                Write(stylesheet.Name);
                                WriteHtmlLine("' <sup><i class=\"far fa-external-link\"></i></sup>");
                                WriteHtmlLine("                                                    </a>");
                            }
                        }
                    }
                }
                else
                {
                    WriteHtmlLine("                                    <h6 class=\"dropdown-header dropdown-header-inline-separator\">");
                    WriteHtmlLine("                                        <div class=\"dropdown-header-container\">");
                    WriteHtmlLine("                                            View raw message");
                    WriteHtmlLine("                                        </div>");
                    WriteHtmlLine("                                    </h6>");
                    WriteHtmlLine("                                    <div class=\"dropdown-item disabled\" title=\"No message body found\" style=\"cursor:no-drop\"><i class=\"far fa-fw fa-ban text-danger\"></i> View raw message</div>");
                }

                WriteHtmlLine("                            </div>");
                WriteHtmlLine("                        </div>");
            }

            if (hasMessageBody)
            {
                if (Model.LogView.IsPermitted(PermissionObjectTypes.MessageViewRaw))
                {
                    WriteHtmlLine("                            <div class=\"btn-group\">");
                    WriteHtmlLine("                                <button class=\"btn btn-primary dropdown-toggle\" data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\">");
                    WriteHtmlLine("                                    <i class=\"fas fa-download\"></i> Download");
                    WriteHtmlLine("                                </button>");
                    WriteHtmlLine("                                <div class=\"dropdown-menu\">");
                    WriteLiteral("                                    <a class=\"dropdown-item\" title=\"The message body exactly as it was logged\" href=\"");
                    // Without an encoding value, Download returns the body as logged. The links
                    // below add messageEncodingType to request a conversion.
                    Write(Url.Action("Download", "Message", new { logViewId = Model.LogView.LogViewId, eventid = Model.FlowEvent.EventId, logDatabaseId = Model.FlowEvent.LogDatabaseId }));
                    WriteHtmlLine("\">");
                    WriteHtmlLine("                                        <i class=\"fas fa-fw fa-download\"></i> Download");
                    WriteHtmlLine("                                    </a>");
                    WriteHtmlLine("                                    <h6 class=\"dropdown-header dropdown-header-inline-separator\">");
                    WriteHtmlLine("                                        <div class=\"dropdown-header-container\">");
                    WriteHtmlLine("                                            Download converted to");
                    WriteHtmlLine("                                        </div>");
                    WriteHtmlLine("                                    </h6>");

                    // One link is written for each encoding that MessageEncodingManager returns
                    // for download use. The enum is cast to int so the route value is a number.
                    foreach (var encoding in MessageEncodingManager.GetAll(MessageEncodingUsage.Download))
                    {
                        WriteLiteral("                                        <a class=\"dropdown-item\" title=\"The message body read with the encoding set for it and converted to ");
                        Write(encoding.Name);
                        WriteLiteral("\" href=\"");
                        Write(Url.Action("Download", "Message", new { logViewId = Model.LogView.LogViewId, eventid = Model.FlowEvent.EventId, logDatabaseId = Model.FlowEvent.LogDatabaseId, messageEncodingType = (int)encoding.MessageEncodingType }));
                        WriteHtmlLine("\">");
                        WriteLiteral("                                            <i class=\"far fa-fw fa-text\"></i> ");
                        Write(encoding.Name);
                        WriteHtmlLine("");
                        WriteHtmlLine("                                        </a>");
                    }

                    WriteHtmlLine("                                </div>");
                    WriteHtmlLine("                            </div>");
                }

                if (Model.LogView.IsPermitted(PermissionObjectTypes.ButtonResend))
                {
                    // Resend gets an events array holding just this event, together with a true
                    // flag as its second argument.
                    WriteLiteral("                            <button class=\"btn btn-primary\" ng-click=\"openResendMessage({logViewId:");
                    Write(Model.LogView.LogViewId);
                    WriteLiteral(", events: [{EventId:'");
                    Write(Model.FlowEvent.EventId);
                    WriteLiteral("', LogDatabaseId:");
                    Write(Model.FlowEvent.LogDatabaseId);
                    WriteHtmlLine("}]}, true)\"><i class=\"fas fa-repeat\"></i> Resend</button>");
                }

                // Repair and Resubmit requires both the resend and the resend-repair permissions.
                if (Model.LogView.IsPermitted(PermissionObjectTypes.ButtonResend) && Model.LogView.IsPermitted(PermissionObjectTypes.ButtonResendRepair))
                {
                    WriteLiteral("                            <button class=\"btn btn-primary\" ng-click=\"openRepairMessage({eventId:'");
                    Write(Model.FlowEvent.EventId);
                    WriteLiteral("', messageId:'");
                    Write(Model.FlowEvent.MessageGuid);
                    WriteLiteral("', logViewId:");
                    Write(Model.LogView.LogViewId);
                    WriteLiteral(", logDatabaseId:");
                    Write(Model.FlowEvent.LogDatabaseId);
                    WriteLiteral(", messageWrapper: ");
                    // MessageWrapperJson goes out raw through WriteLiteral, so it appears in the
                    // script as an object rather than an encoded string.
                    WriteLiteral(Model.MessageWrapperJson);
                    WriteHtmlLine(" });\">");
                    WriteHtmlLine("                                <i class=\"fas fa-file-pen\"></i> Repair and Resubmit");
                    WriteHtmlLine("                            </button>");
                }
            }
            else
            {
                // Without a body, a disabled Download button is shown regardless of permissions.
                // Resend and Repair appear disabled only when their permissions would have shown
                // them.
                WriteHtmlLine("                        <button style=\"cursor:no-drop\" class=\"btn btn-primary\" title=\"No message body found\" disabled>");
                WriteHtmlLine("                            <i class=\"fas fa-download\"></i> Download");
                WriteHtmlLine("                        </button>");

                if (Model.LogView.IsPermitted(PermissionObjectTypes.ButtonResend))
                {
                    WriteHtmlLine("                            <button style=\"cursor:no-drop\" class=\"btn btn-primary\" title=\"No message body found\" disabled>");
                    WriteHtmlLine("                                <i class=\"fas fa-repeat\"></i> Resend");
                    WriteHtmlLine("                            </button>");
                }

                if (Model.LogView.IsPermitted(PermissionObjectTypes.ButtonResend) && Model.LogView.IsPermitted(PermissionObjectTypes.ButtonResendRepair))
                {
                    WriteHtmlLine("                            <button style=\"cursor:no-drop\" class=\"btn btn-primary\" title=\"No message body found\" disabled>");
                    WriteHtmlLine("                                <i class=\"fas fa-file-pen\"></i> Repair and Resubmit");
                    WriteHtmlLine("                            </button>");
                }
            }

            // Share Event is shown to everyone and opens the copy-URL modal rendered at the top.
            WriteHtmlLine("                    <button class=\"btn btn-primary\" data-toggle=\"modal\" data-target=\"#ShareEvents\"><i class=\"far fa-fw fa-share\"></i> Share Event</button>");

            // The Advanced menu depends on ViewBag.currentUserIsAdministrator, a separate value
            // from the Html.IsAdministrator() result passed to init.
            if (ViewBag.currentUserIsAdministrator)
            {
                WriteHtmlLine("                        <div class=\"btn-group\">");
                WriteHtmlLine("                            <button class=\"btn btn-primary dropdown-toggle\" data-toggle=\"dropdown\" title=\"Advanced\">Advanced</button>");
                WriteHtmlLine("                            <div class=\"dropdown-menu dropdown-menu-right\">");
                WriteHtmlLine("                                <h6 class=\"dropdown-header dropdown-header-inline-separator\">");
                WriteHtmlLine("                                    <div class=\"dropdown-header-container\">");
                WriteHtmlLine("                                        Advanced");
                WriteHtmlLine("                                    </div>");
                WriteHtmlLine("                                </h6>");
                WriteHtmlLine("");
                // Opens the wizard that received this event through setEvent earlier on the page.
                WriteHtmlLine("                                <a class=\"dropdown-item dropdown-item-link\" ng-click=\"eventToSearchFieldManager.show()\"><i class=\"fas fa-fw fa-wand-magic-sparkles\"></i> Search Field Wizard</a>");
                WriteHtmlLine("                                <a class=\"dropdown-item dropdown-item-link\" data-toggle=\"modal\" data-target=\"#ConfirmModalReindex\"><i class=\"fal fa-fw fa-gear-complex-code\"></i> Reindex</a>");
                WriteHtmlLine("");
                WriteLiteral("                                <a class=\"dropdown-item\" href=\"");
                // Export links to the Message ExportEvent action using the same three identifiers
                // as the download links.
                Write(Url.Action("ExportEvent", "Message", new { logViewId = Model.LogView.LogViewId, eventid = Model.FlowEvent.EventId, logDatabaseId = Model.FlowEvent.LogDatabaseId }));
                WriteHtmlLine("\"><i class=\"fas fa-fw fa-sign-out\"></i> Export Event</a>");
                // Clearing removeEventModalGallerelId before the modal opens ties it to this
                // page's event, whose sequence number was passed to the modal partial above.
                WriteHtmlLine("                                <a class=\"dropdown-item dropdown-item-link\" data-toggle=\"modal\" data-target=\"#RemoveEventModal\" ng-click=\"removeEventModalGallerelId=null\"><i class=\"far fa-fw fa-trash-can\"></i> Remove this Event</a>");
                WriteHtmlLine("                            </div>");
                WriteHtmlLine("                        </div>");
            }

            WriteHtmlLine("                </div>");
            WriteHtmlLine("            </div>");
            WriteHtmlLine("        </div>");
            WriteHtmlLine("        <hr />");
            WriteHtmlLine("    </div>");
            WriteLiteral("    ");

            // The panel is bound to the script object apiCalls and starts in its loading state.
            // The event content below stays hidden while that state is Loading.
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel
            {
                JSManager = "apiCalls", InitLoading = true
            }));

            WriteHtmlLine("");
            // The ng-hide class keeps this notice hidden until Angular evaluates ng-show and
            // eventIsDeleted becomes true.
            WriteHtmlLine("    <div ng-show=\"eventIsDeleted\" class=\"alert alert-success ng-hide\">");
            WriteHtmlLine("        <div class=\"row\">");
            WriteHtmlLine("            <div class=\"col alert-icon-col\">");
            WriteHtmlLine("                <i class=\"fas fa-fw fa-check\"></i>");
            WriteHtmlLine("            </div>");
            WriteHtmlLine("            <div class=\"col\">");
            WriteHtmlLine("                <strong>Event was removed</strong>");
            WriteLiteral("                <p>The event was successfully removed! Go back to the Log View <strong>");
            Write(Model.LogView.Name);
            WriteHtmlLine("</strong> to continue your work</p>");
            WriteLiteral("                <a class=\"btn btn-primary\" href=\"");
            // The route value is taken from ViewBag.LogViewId, not from the model's log view.
            Write(Url.Action("LogView", "Log", new { logviewid = ViewBag.LogViewId }));
            WriteHtmlLine("\" role=\"button\"> <i class=\"far fa-reply\"> </i> Go back to Log View</a>");
            WriteHtmlLine("            </div>");
            WriteHtmlLine("        </div>");
            WriteHtmlLine("    </div>");
            // The event content is shown only after apiCalls leaves its Loading state and as long
            // as the event has not been removed.
            WriteHtmlLine("    <div class=\"ng-hide\" ng-show=\"(apiCalls.apiState != apiCalls.enumState.Loading) && !eventIsDeleted\">");
            WriteLiteral("        ");
            // The FlowEvent partial receives the whole view model, not only the event.
            Write(await Html.PartialAsync("Log/FlowEvent", Model));
            WriteHtmlLine("");
            WriteHtmlLine("    </div>");
            // Closes the messageDetailsController div opened at the top of the page.
            WriteLiteral("</div>");
        }

        /// <summary>
        /// Returns false when MessageType is null, when its Stylesheets list is null, or when the
        /// list is empty. Deleted stylesheets still count, so a type whose stylesheets are all
        /// deleted gives true.
        /// </summary>
        private bool HasStylesheets()
        {
            return Model.FlowEvent.MessageType is not null && Model.FlowEvent.MessageType.Stylesheets is not null && Model.FlowEvent.MessageType.Stylesheets.Count > 0;
        }

        /// <summary>
        /// Appends CRLF and writes the text without HTML encoding, so it is used only for fixed
        /// markup and never for model values.
        /// </summary>
        private void WriteHtmlLine(string html)
        {
            WriteLiteral(html + "\r\n");
        }

        [RazorInject]
        public ScopedSettings _scopedSettings { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        /// <summary>
        /// Set by the view activator before ExecuteAsync runs. Every action URL on the page is
        /// built through this helper.
        /// </summary>
        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        /// <summary>
        /// Set by the view activator. The page uses it for the partials and for the JsonSafe,
        /// JsonTrueFalse and IsAdministrator helpers.
        /// </summary>
        [RazorInject]
        public IHtmlHelper<FlowEventViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
