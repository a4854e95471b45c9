/*
 * Renders the Log Event Details page for one logged event as HTML inside an AngularJS controller,
 * with a toolbar whose buttons depend on the log view's permissions and on whether a message body
 * is stored. ExecuteAsync writes the page from top to bottom. It sets the title and layout, builds
 * a JavaScript object literal for the message type, and emits ng-init and ng-click expressions
 * that pass the event id, message GUID, log view id and log database id to client-side functions.
 * Permission checks go through Model.LogView.IsPermitted and stored-body checks through
 * Model.FlowEvent.HasStoredMessageBody, while ViewBag.currentUserIsAdministrator alone gates the
 * Advanced menu. Two modal partials are written first and toolbar items open them by id; the event
 * detail partial comes last and is shown once the apiCalls panel stops loading and the event is
 * not deleted.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Collections.Generic;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.ComponentModel;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Linq;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Net;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Security.Principal;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Security.Claims;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Runtime.Loader;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Linq.Expressions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Abstractions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Infrastructure;

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Routing;

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.DataProtection;

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable

    // Ties this page class to the view path /Views/Log/ViewDetails.cshtml, which view lookup uses
    // to find it. The model type FlowEventViewModel is what gives Model its FlowEvent, LogView,
    // CopyUrl and MessageWrapperJson members used below.
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Log/ViewDetails.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Log_ViewDetails : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.FlowEventViewModel>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole response in document order into the page's current writer. Each awaited
        /// PartialAsync finishes before the next literal is written, so partial output lands
        /// exactly where it appears in the markup.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 5 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
      
        // The layout reads ViewBag.Title, so it must be set before the layout renders around this
        // body.
        ViewBag.Title = "Event Details";
        Layout = "~/Views/Shared/_Layout.cshtml";

        // Holds JavaScript source text, not a C# null: when the event has no message type, the
        // ng-init expression receives the literal null.
        var messageType = "null";
        if (Model.FlowEvent.MessageType is not null)
        {
            // Doubled braces in the interpolated string give literal braces. For MessageTypeId 4
            // and Name Orders this yields {MessageTypeId: 4, Name: 'Orders', IsDeleted: …}, with
            // Name passed through Html.JsonSafe and the flag formatted by Html.JsonTrueFalse.
            messageType = $"{{MessageTypeId: {Model.FlowEvent.MessageType.MessageTypeId}, Name: '{Html.JsonSafe(Model.FlowEvent.MessageType.Name)}', IsDeleted: {Html.JsonTrueFalse(Model.FlowEvent.MessageType.IsDeleted)}}}";
        }

    
#line default
#line hidden
#nullable disable

            // Opens the AngularJS controller element that wraps the rest of the page; every
            // ng-click and ng-show below is evaluated on its scope.
            WriteLiteral("\r\n<div ng-controller=\"messageDetailsController\"");
            // BeginWriteAttribute writes the attribute name and opening quote, and its last
            // argument is the count of WriteAttributeValue calls that follow (five here). The
            // other numbers are position and length tags for tracing and do not change the text.
            // Each value is written after its prefix; a true flag writes it as is, and false
            // HTML-encodes it.
            BeginWriteAttribute("ng-init", " ng-init=\"", 548, "\"", 628, 5);
            WriteAttributeValue("", 558, "init(", 558, 5, true);
#nullable restore
#line 14 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// With log view 7 and an administrator, the finished attribute reads init(7, true).
WriteAttributeValue("", 563, ViewBag.logViewId, 563, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 581, ",", 581, 1, true);
#nullable restore
#line 14 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// The leading space prefix gives the space after the comma. The ternary turns the helper's result
// into a JavaScript boolean literal, not the C# True or False text.
WriteAttributeValue(" ", 582, Html.IsAdministrator() ? "true" : "false", 583, 44, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 627, ")", 627, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    ");
#nullable restore
#line 15 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// The modal's id RemoveEventModal is the target of the Remove this Event item in the Advanced
// menu. YesClick is JavaScript built by concatenation: log view 7, event abc and database 2 give
// removeEvent(7,'abc',2), so the event id is quoted and the two numbers are not.
Write(await Html.PartialAsync("Modals/RemoveEventModal", new Gallerel.WebClientCore.Models.Modals.RemoveEventModal()
    {
        RemoveModalId = "RemoveEventModal",
        GallerelId = Model.FlowEvent.SequenceNo,
        AriaLabelledBy = "RemoveEventModal",
        Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
        Title = $"Confirm intent to Delete Log Event #{Model.FlowEvent.SequenceNo}",
        YesClick = $"removeEvent({Model.LogView.LogViewId}" + @",'" + $"{Model.FlowEvent.EventId}" + @"'," + $"{Model.FlowEvent.LogDatabaseId})"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 25 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// The modal id ShareEvents matches the data-target of the Share Event button, which is always
// shown; Model.CopyUrl is the value offered for copying.
Write(await Html.PartialAsync("Modals/CopyValueModal", new Gallerel.WebClientCore.Models.Modals.CopyValueModal()
    {
        ModalId = "ShareEvents",
        AriaLabelledBy = "shareEventsModal",
        Title = "Share Event Details",
        Text = "Copy the URL to the clipboard",
        Icon = "<i class=\"far fa-fw fa-share\"></i>",
        Label = "URL",
        Value = Model.CopyUrl
    }));

#line default
#line hidden
#nullable disable
            // This div's ng-init hands the event to eventToSearchFieldManager on the client, and
            // the Search Field Wizard item later calls show on that same manager.
            WriteLiteral("\r\n\r\n    <div");
            // The 21 values build one setEvent call. With event abc, no GUID, log view 7, database
            // 2 and no body count or type, it reads setEvent({ eventId:'abc', messageId: null ,
            // logViewId:7, logDatabaseId:2, bodyId: 0, numberOfMessageBodies: 1, messageType:null
            // }).
            BeginWriteAttribute("ng-init", " ng-init=\"", 1546, "\"", 1971, 21);
            WriteAttributeValue("", 1556, "eventToSearchFieldManager.setEvent({", 1556, 36, true);
            WriteAttributeValue(" ", 1592, "eventId:\'", 1593, 10, true);
#nullable restore
#line 35 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 1602, Model.FlowEvent.EventId, 1602, 24, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1626, "\',", 1626, 2, true);
            WriteAttributeValue(" ", 1628, "messageId:", 1629, 11, true);
#nullable restore
#line 35 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// A missing GUID becomes the JavaScript null, and a present one is wrapped in quotes. The value is
// HTML-encoded, so its quotes become character references that the browser turns back into quotes
// when it reads the attribute.
WriteAttributeValue(" ", 1639, Model.FlowEvent.MessageGuid.HasValue ? $"'{Model.FlowEvent.MessageGuid.Value}'" : "null", 1640, 108, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 1748, ",", 1749, 2, true);
            WriteAttributeValue(" ", 1750, "logViewId:", 1751, 11, true);
#nullable restore
#line 35 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 1761, Model.LogView.LogViewId, 1761, 24, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1785, ",", 1785, 1, true);
            WriteAttributeValue(" ", 1786, "logDatabaseId:", 1787, 15, true);
#nullable restore
#line 35 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 1801, Model.FlowEvent.LogDatabaseId, 1801, 30, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1831, ",", 1831, 1, true);
            WriteAttributeValue(" ", 1832, "bodyId:", 1833, 8, true);
            // bodyId is always 0 in this expression, whatever the number of bodies.
            WriteAttributeValue(" ", 1840, "0,", 1841, 3, true);
            WriteAttributeValue(" ", 1843, "numberOfMessageBodies:", 1844, 23, true);
#nullable restore
#line 35 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// A null body count is sent as 1 rather than left empty.
WriteAttributeValue(" ", 1866, Model.FlowEvent.NumberOfMessageBodies.GetValueOrDefault(1), 1867, 45, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1912, ",", 1912, 1, true);
            WriteAttributeValue(" ", 1913, "messageType:", 1914, 13, true);
            // Wrapping messageType in a HelperResult that calls WriteLiteral puts the prepared
            // object literal into the attribute without HTML encoding, unlike the plain values
            // above, which are encoded.
            WriteAttributeValue("", 1926, new Microsoft.AspNetCore.Mvc.Razor.HelperResult(async(__razor_attribute_value_writer) => {
                PushWriter(__razor_attribute_value_writer);
#nullable restore
#line 35 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteLiteral(messageType);

#line default
#line hidden
#nullable disable
                PopWriter();
            }
            ), 1926, 42, false);
            WriteAttributeValue(" ", 1968, "})", 1969, 3, true);
            EndWriteAttribute();
            // ng-show on the button group hides the whole toolbar once the client sets
            // eventIsDeleted after a removal.
            WriteLiteral(">\r\n        <div class=\"page-title-flex\">\r\n            <div class=\"page-title\">\r\n                <i class=\"far fa-fw fa-envelope-open-text text-black-50\"></i> Log Event Details\r\n                <div class=\"small\">All information and advanced management options for the Log Event</div>\r\n            </div>\r\n            <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n                <div class=\"btn-group\" ng-show=\"!eventIsDeleted\" n-resize-class=\"{xs:\'btn-group-vertical\',sm:\'btn-group-vertical\',\'md\':\'btn-group\', \'lg\':\'btn-group\', \'xl\':\'btn-group\'}\">\r\n");
#nullable restore
#line 42 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                     // The view-format menu appears if the user may see the raw body, or may see
                     // formatted messages and the message type has at least one stylesheet. A null
                     // Stylesheets makes ?.Count yield null, and null > 0 is false, so that branch
                     // fails without throwing.
                     if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ViewMessageBody) || (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ViewFormattedMessage) && Model.FlowEvent.MessageType != null && Model.FlowEvent.MessageType.Stylesheets?.Count > 0))
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                        <div class=""btn-group"">
                            <button class=""btn btn-primary dropdown-toggle"" data-toggle=""dropdown"" title=""Choose view format"">
                                <i class=""far fa-fw fa-file-lines""></i><span class=""n-btn-label""> Choose view format</span>
                            </button>
                            <div class=""dropdown-menu"">
");
#nullable restore
#line 48 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                 // Inside the menu, raw and formatted entries exist only when a
                                 // body is stored; otherwise a single disabled raw entry is shown
                                 // instead.
                                 if (Model.FlowEvent.HasStoredMessageBody())
                                {

#line default
#line hidden
#nullable disable
#nullable restore
#line 50 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                     // Raw viewing needs ViewMessageBody, even when the outer menu
                                     // was shown only because of formatted-view rights.
                                     if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ViewMessageBody))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                        <h6 class=""dropdown-header dropdown-header-inline-separator"">
                                            <div class=""dropdown-header-container"">
                                                View raw message
                                            </div>
                                        </h6>
                                        <a class=""dropdown-item dropdown-item-link""");
            // Builds the client call for the in-page raw viewer, for example
            // openViewRawMessage({eventId:'abc', messageId:'…', logViewId:7, logDatabaseId:2,
            // size:1024}); with its 15 values.
            BeginWriteAttribute("ng-click", " ng-click=\"", 4095, "\"", 4365, 15);
            WriteAttributeValue("", 4106, "openViewRawMessage({eventId:\'", 4106, 29, true);
#nullable restore
#line 57 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 4135, Model.FlowEvent.EventId, 4135, 24, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4159, "\',", 4159, 2, true);
            WriteAttributeValue(" ", 4161, "messageId:\'", 4162, 12, true);
#nullable restore
#line 57 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// The GUID is written between literal quotes; a null GUID writes nothing, giving messageId:''.
WriteAttributeValue("", 4173, Model.FlowEvent.MessageGuid, 4173, 28, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4201, "\',", 4201, 2, true);
            WriteAttributeValue(" ", 4203, "logViewId:", 4204, 11, true);
#nullable restore
#line 57 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 4214, Model.LogView.LogViewId, 4214, 24, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4238, ",", 4238, 1, true);
            WriteAttributeValue(" ", 4239, "logDatabaseId:", 4240, 15, true);
#nullable restore
#line 57 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 4254, Model.FlowEvent.LogDatabaseId, 4254, 30, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4284, ",", 4284, 1, true);
            WriteAttributeValue(" ", 4285, "size:", 4286, 6, true);
#nullable restore
#line 57 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// Size is sent as its digits, or as the JavaScript null when it has no value, so the expression
// stays a valid object literal.
WriteAttributeValue("", 4291, (Model.FlowEvent.Size.HasValue ? Model.FlowEvent.Size.ToString() : "null"), 4291, 71, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4362, "});", 4362, 3, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-file-code\"></i> View raw message</a>\r\n                                        <a class=\"dropdown-item dropdown-item-link\" target=\"_blank\"");
            // An href with a single value is left out entirely if that value is null, so a
            // Url.Action that finds no route drops the attribute rather than writing an empty
            // link.
            BeginWriteAttribute("href", " href=\"", 4527, "\"", 4697, 1);
#nullable restore
#line 58 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// Opens the same raw message in a new tab through the View action of the Message controller,
// addressed by log view, message GUID and log database.
WriteAttributeValue("", 4534, Url.Action("View", "Message", new { logViewId = Model.LogView.LogViewId, messageId = Model.FlowEvent.MessageGuid, logDatabaseId = Model.FlowEvent.LogDatabaseId }), 4534, 163, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-file-code\"></i> View raw message <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                        </a>\r\n");
#nullable restore
#line 60 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 61 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                     // Repeats the outer formatted-view test, so the stylesheet
                                     // section appears only when the user holds
                                     // ViewFormattedMessage and the message type has stylesheets.
                                     if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ViewFormattedMessage) && Model.FlowEvent.MessageType != null && Model.FlowEvent.MessageType.Stylesheets?.Count > 0)
                                    {

#line default
#line hidden
#nullable disable
            // The header is written before the loop, so it still appears when every stylesheet is
            // marked deleted.
            WriteLiteral(@"                                            <h6 class=""dropdown-header"">
                                                Stylesheet formatted
                                            </h6>
");
#nullable restore
#line 64 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                             foreach (var stylesheet in Model.FlowEvent.MessageType.Stylesheets)
                                            {
                                                // Deleted stylesheets get no menu entry.
                                                if (!stylesheet.IsDeleted)
                                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                    <a class=\"dropdown-item\" target=\"_blank\"");
            BeginWriteAttribute("href", " href=\"", 5953, "\"", 6163, 1);
#nullable restore
#line 67 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// Same View action as the raw link, plus stylesheetId to pick the formatting stylesheet.
WriteAttributeValue("", 5960, Url.Action("View", "Message", new { logViewId = Model.LogView.LogViewId, messageId = Model.FlowEvent.MessageGuid, logDatabaseId = Model.FlowEvent.LogDatabaseId, stylesheetId = stylesheet.StylesheetId }), 5960, 203, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                        <i class=\"far fa-fw fa-file-lines\"></i> View message formatted as \'");
#nullable restore
#line 68 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                                                                                         // The stylesheet name is passed through
                                                                                                         // Html.AngularSafe before it is written between the
                                                                                                         // quotes of the link text.
                                                                                                         Write(Html.AngularSafe(stylesheet.Name));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"' <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
                                                    </a>
");
#nullable restore
#line 70 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                                }
                                            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 72 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 73 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                }
                                else
                                {

#line default
#line hidden
#nullable disable
            // Without a stored body the menu shows only this disabled raw entry; no stylesheet
            // entries are offered even when the user could view formatted messages.
            WriteLiteral(@"                                    <h6 class=""dropdown-header dropdown-header-inline-separator"">
                                        <div class=""dropdown-header-container"">
                                            View raw message
                                        </div>
                                    </h6>
                                    <div class=""dropdown-item disabled"" title=""No message body found"" style=""cursor:no-drop""><i class=""far fa-fw fa-ban text-danger""></i> View raw message</div>
");
#nullable restore
#line 82 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                }

#line default
#line hidden
#nullable disable
            // Closes the dropdown menu and its button group opened when the outer condition held.
            WriteLiteral("                            </div>\r\n                        </div>\r\n");
#nullable restore
#line 85 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 87 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                     // This second stored-body test governs Download, Resend and Repair, and is
                     // separate from the view-format menu above. Its else branch renders disabled
                     // versions of the same buttons.
                     if (Model.FlowEvent.HasStoredMessageBody())
                    {
                        // Download needs ViewMessageBody, while Resend and Repair below are
                        // checked independently of it.
                        if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ViewMessageBody))
                        {

#line default
#line hidden
#nullable disable
            // Opens the Download dropdown; its first item fetches the body unchanged, and the
            // items after the header fetch it converted.
            WriteLiteral(@"                            <div class=""btn-group"">
                                <button class=""btn btn-primary dropdown-toggle"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"" title=""Download"">
                                    <i class=""fas fa-download""></i><span class=""n-btn-label""> Download</span>
                                </button>
                                <div class=""dropdown-menu"">
                                    <a class=""dropdown-item"" title=""The message body exactly as it was logged""");
            BeginWriteAttribute("href", " href=\"", 8333, "\"", 8501, 1);
#nullable restore
#line 94 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// No destinationEncoding is passed, so this link fetches the body exactly as stored, as its title
// says.
WriteAttributeValue("", 8340, Url.Action("Download", "Message", new { logViewId = Model.LogView.LogViewId, eventId = Model.FlowEvent.EventId, logDatabaseId = Model.FlowEvent.LogDatabaseId }), 8340, 161, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                        <i class=\"fas fa-fw fa-download\"></i> Download\r\n                                    </a>\r\n                                    <h6 class=\"dropdown-header dropdown-header-inline-separator\">\r\n                                        <div class=\"dropdown-header-container\">\r\n                                            Download converted to\r\n                                        </div>\r\n                                    </h6>\r\n");
#nullable restore
#line 101 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                     // One converted-download link is written for each encoding
                                     // returned by MessageEncodingManager.GetAll for
                                     // MessageEncodingUsage.Both.
                                     foreach (var encoding in Gallerel.Libraries.Core.MessageEncodingManager.GetAll(Gallerel.Libraries.Model.Config.MessageEncodingUsage.Both))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"dropdown-item\"");
            // The 14 values form the tooltip word by word, each with a leading space prefix. With
            // an encoding named UTF-8 it reads: The message body read with the encoding set for it
            // and converted to UTF-8.
            BeginWriteAttribute("title", " title=\"", 9261, "\"", 9349, 14);
            WriteAttributeValue("", 9269, "The", 9269, 3, true);
            WriteAttributeValue(" ", 9272, "message", 9273, 8, true);
            WriteAttributeValue(" ", 9280, "body", 9281, 5, true);
            WriteAttributeValue(" ", 9285, "read", 9286, 5, true);
            WriteAttributeValue(" ", 9290, "with", 9291, 5, true);
            WriteAttributeValue(" ", 9295, "the", 9296, 4, true);
            WriteAttributeValue(" ", 9299, "encoding", 9300, 9, true);
            WriteAttributeValue(" ", 9308, "set", 9309, 4, true);
            WriteAttributeValue(" ", 9312, "for", 9313, 4, true);
            WriteAttributeValue(" ", 9316, "it", 9317, 3, true);
            WriteAttributeValue(" ", 9319, "and", 9320, 4, true);
            WriteAttributeValue(" ", 9323, "converted", 9324, 10, true);
            WriteAttributeValue(" ", 9333, "to", 9334, 3, true);
#nullable restore
#line 103 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue(" ", 9336, encoding.Name, 9337, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Same Download action as the unconverted link, plus destinationEncoding taken from
            // the encoding's MessageEncodingType, while the visible label shows its Name.
            BeginWriteAttribute("href", " href=\"", 9350, "\"", 9579, 1);
#nullable restore
#line 103 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 9357, Url.Action("Download", "Message", new { logViewId = Model.LogView.LogViewId, eventId = Model.FlowEvent.EventId, logDatabaseId = Model.FlowEvent.LogDatabaseId, destinationEncoding = encoding.MessageEncodingType }), 9357, 222, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-text\"></i> ");
#nullable restore
#line 104 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                                                  Write(encoding.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </a>\r\n");
#nullable restore
#line 106 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </div>\r\n                            </div>\r\n");
#nullable restore
#line 109 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 110 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                         // Resend needs only ResendMessage; the button sends this one event as a
                         // one-element list.
                         if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ResendMessage))
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <button class=\"btn btn-primary\"");
            BeginWriteAttribute("ng-click", " ng-click=\"", 10089, "\"", 10255, 11);
            // For event abc in log view 7 on database 2 the handler reads
            // openResendMessage({logViewId:7, events: [{EventId:'abc', LogDatabaseId:2}]}, true).
            WriteAttributeValue("", 10100, "openResendMessage({logViewId:", 10100, 29, true);
#nullable restore
#line 112 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 10129, Model.LogView.LogViewId, 10129, 24, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10153, ",", 10153, 1, true);
            WriteAttributeValue(" ", 10154, "events:", 10155, 8, true);
            WriteAttributeValue(" ", 10162, "[{EventId:\'", 10163, 12, true);
#nullable restore
#line 112 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 10174, Model.FlowEvent.EventId, 10174, 24, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10198, "\',", 10198, 2, true);
            WriteAttributeValue(" ", 10200, "LogDatabaseId:", 10201, 15, true);
#nullable restore
#line 112 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 10215, Model.FlowEvent.LogDatabaseId, 10215, 30, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10245, "}]},", 10245, 4, true);
            WriteAttributeValue(" ", 10249, "true)", 10250, 6, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Resend\"><i class=\"fas fa-repeat\"></i><span class=\"n-btn-label\"> Resend</span></button>\r\n");
#nullable restore
#line 113 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 114 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                         // Repair and Resubmit needs both ResendMessage and ResubmitMessage;
                         // holding only one hides the button.
                         if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ResendMessage) && Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ResubmitMessage))
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <button class=\"btn btn-primary\"");
            // With 15 values this builds openRepairMessage({eventId:'abc', messageId:'…',
            // logViewId:7, logDatabaseId:2, messageWrapper: … });, where the wrapper is the
            // model's prepared JSON.
            BeginWriteAttribute("ng-click", " ng-click=\"", 10714, "\"", 10994, 15);
            WriteAttributeValue("", 10725, "openRepairMessage({eventId:\'", 10725, 28, true);
#nullable restore
#line 116 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 10753, Model.FlowEvent.EventId, 10753, 24, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10777, "\',", 10777, 2, true);
            WriteAttributeValue(" ", 10779, "messageId:\'", 10780, 12, true);
#nullable restore
#line 116 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 10791, Model.FlowEvent.MessageGuid, 10791, 28, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10819, "\',", 10819, 2, true);
            WriteAttributeValue(" ", 10821, "logViewId:", 10822, 11, true);
#nullable restore
#line 116 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 10832, Model.LogView.LogViewId, 10832, 24, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10856, ",", 10856, 1, true);
            WriteAttributeValue(" ", 10857, "logDatabaseId:", 10858, 15, true);
#nullable restore
#line 116 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
WriteAttributeValue("", 10872, Model.FlowEvent.LogDatabaseId, 10872, 30, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10902, ",", 10902, 1, true);
            WriteAttributeValue(" ", 10903, "messageWrapper:", 10904, 16, true);
            WriteAttributeValue(" ", 10919, new Microsoft.AspNetCore.Mvc.Razor.HelperResult(async(__razor_attribute_value_writer) => {
                PushWriter(__razor_attribute_value_writer);
#nullable restore
#line 116 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// MessageWrapperJson goes through WriteLiteral inside a HelperResult, so it reaches the attribute
// unencoded and must already form a valid JavaScript value there.
WriteLiteral(Model.MessageWrapperJson);

#line default
#line hidden
#nullable disable
                PopWriter();
            }
            ), 10920, 70, false);
            WriteAttributeValue(" ", 10990, "});", 10991, 4, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Repair and Resubmit\">\r\n                                <i class=\"fas fa-file-pen\"></i><span class=\"n-btn-label\"> Repair and Resubmit</span>\r\n                            </button>\r\n");
#nullable restore
#line 118 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 119 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            // The disabled Download button is shown with no permission check, unlike the enabled
            // one, which needs ViewMessageBody.
            WriteLiteral("                        <button style=\"cursor:no-drop\" class=\"btn btn-primary\" title=\"No message body found\" disabled>\r\n                            <i class=\"fas fa-download\"></i><span class=\"n-btn-label\"> Download</span>\r\n                        </button>\r\n");
#nullable restore
#line 124 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                         // Disabled Resend and Repair buttons use the same permission tests as the
                         // enabled ones, so users without those rights see neither version.
                         if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ResendMessage))
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <button style=\"cursor:no-drop\" class=\"btn btn-primary\" title=\"No message body found\" disabled>\r\n                                <i class=\"fas fa-repeat\"></i><span class=\"n-btn-label\"> Resend</span>\r\n                            </button>\r\n");
#nullable restore
#line 128 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 129 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                         if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ResendMessage) && Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ResubmitMessage))
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <button style=\"cursor:no-drop\" class=\"btn btn-primary\" title=\"No message body found\" disabled>\r\n                                <i class=\"fas fa-file-pen\"></i><span class=\"n-btn-label\"> Repair and Resubmit</span>\r\n                            </button>\r\n");
#nullable restore
#line 133 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                        }
                    }

#line default
#line hidden
#nullable disable
            // Share Event is offered in every case and opens the ShareEvents modal written at the
            // top of the page.
            WriteLiteral("                    <button class=\"btn btn-primary\" data-toggle=\"modal\" data-target=\"#ShareEvents\" title=\"Share Event\"><i class=\"far fa-fw fa-share\"></i><span class=\"n-btn-label\"> Share Event</span></button>\r\n");
#nullable restore
#line 135 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                     // The Advanced menu is gated by ViewBag.currentUserIsAdministrator, not by
                     // the Html.IsAdministrator result passed to init. Because ViewBag is dynamic,
                     // this needs a bool there; a null value cannot convert to bool and throws
                     // when the if is evaluated.
                     if (ViewBag.currentUserIsAdministrator)
            {

#line default
#line hidden
#nullable disable
            // Search Field Wizard calls show on the manager that received this event through
            // setEvent; Reindex opens the modal whose id is ConfirmModalReindex.
            WriteLiteral(@"                        <div class=""btn-group"">
                            <button class=""btn btn-primary dropdown-toggle"" data-toggle=""dropdown"" title=""Advanced""><i class=""far fa-fw fa-ellipsis""></i><span class=""n-btn-label""> Advanced</span></button>
                            <div class=""dropdown-menu dropdown-menu-right"">
                                <h6 class=""dropdown-header dropdown-header-inline-separator"">
                                    <div class=""dropdown-header-container"">
                                        Advanced
                                    </div>
                                </h6>

                                <a class=""dropdown-item dropdown-item-link"" ng-click=""eventToSearchFieldManager.show()""><i class=""fas fa-fw fa-wand-magic-sparkles""></i> Search Field Wizard</a>
                                <a class=""dropdown-item dropdown-item-link"" data-toggle=""modal"" data-target=""#ConfirmModalReindex""><i class=""fal fa-fw fa-gear-complex-code""></i> Reindex</a>
");
            WriteLiteral("\r\n                                <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 13981, "\"", 14152, 1);
#nullable restore
#line 146 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// Export Event links to the ExportEvent action of the Message controller with log view, event and
// log database ids, the same triple that identifies the event in every action above.
WriteAttributeValue("", 13988, Url.Action("ExportEvent", "Message", new { logViewId = Model.LogView.LogViewId, eventId = Model.FlowEvent.EventId, logDatabaseId = Model.FlowEvent.LogDatabaseId }), 13988, 164, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Remove this Event opens the RemoveEventModal written at the top and clears a scope
            // variable before the modal's YesClick runs removeEvent.
            WriteLiteral("><i class=\"fas fa-fw fa-arrow-right-from-bracket\"></i> Export Event</a>\r\n                                <a class=\"dropdown-item dropdown-item-link\" data-toggle=\"modal\" data-target=\"#RemoveEventModal\" ng-click=\"removeEventModalGallerelId=null\"><i class=\"far fa-fw fa-trash-can\"></i> Remove this Event</a>\r\n                            </div>\r\n                        </div>\r\n");
#nullable restore
#line 149 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Closes the toolbar, the title area and the setEvent div; the panels below sit
            // directly inside the controller element.
            WriteLiteral("                </div>\r\n            </div>\r\n        </div>\r\n        <hr />\r\n    </div>\r\n    ");
#nullable restore
#line 155 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// The panel is bound to the client object apiCalls with loading on at start, and the detail
// container below tests apiCalls.apiState against that object's Loading state.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "apiCalls", InitLoading = true }));

#line default
#line hidden
#nullable disable
            // This success alert and the detail container are opposite ng-show branches on
            // eventIsDeleted. The ng-hide class keeps both hidden until Angular first evaluates
            // them.
            WriteLiteral("\r\n    <div ng-show=\"eventIsDeleted\" class=\"alert alert-success ng-hide\">\r\n        <div class=\"row\">\r\n            <div class=\"col alert-icon-col\">\r\n                <i class=\"fas fa-fw fa-check\"></i>\r\n            </div>\r\n            <div class=\"col\">\r\n                <strong>Event was removed</strong>\r\n                <p>The event was successfully removed! Go back to the Log View <strong>");
#nullable restore
#line 162 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
                                                                                   // The log view name is passed through
                                                                                   // Html.AngularSafe before it is written into the
                                                                                   // alert text.
                                                                                   Write(Html.AngularSafe(Model.LogView.Name));

#line default
#line hidden
#nullable disable
            WriteLiteral("</strong> to continue your work</p>\r\n                <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 15304, "\"", 15372, 1);
#nullable restore
#line 163 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// The back link takes its id from ViewBag.LogViewId, not from Model.LogView.LogViewId.
WriteAttributeValue("", 15311, Url.Action("LogView", "Log", new { id = ViewBag.LogViewId }), 15311, 61, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Details stay hidden while apiCalls is loading and after the event is removed; both
            // terms must hold for them to appear.
            WriteLiteral(" role=\"button\"> <i class=\"far fa-reply\"> </i> Go back to Log View</a>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <div class=\"ng-hide\" ng-show=\"(apiCalls.apiState != apiCalls.enumState.Loading) && !eventIsDeleted\">\r\n        ");
#nullable restore
#line 168 "D:\Gallerel\gallerel-api-clients\src\Gallerel.WebClientCore\Views\Log\ViewDetails.cshtml"
// The event's fields are rendered by the Log/FlowEvent partial with the same FlowEventViewModel
// this page received.
Write(await Html.PartialAsync("Log/FlowEvent", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n");
            // The Resend Message modal the toolbar's Resend button opens (openResendMessage), under the
            // same permission as the button.
            if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ResendMessage))
            {
                Write(await Html.PartialAsync("Modals/ResendMessageModal", new Gallerel.WebClientCore.Models.ResendMessageModal
                {
                    ModalId = "ResendMessageModal",
                    Title = "Resend Message",
                    Icon = "<i class=\"fas fa-fw fa-repeat\"></i>",
                    JSManager = "resendMessageManager",
                    RepairPermission = Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.MessageRepairManual)
                }));
            }
            // The modals of the toolbar's Repair and Resubmit (openRepairMessage) and the View raw message entry
            // (openViewRawMessage), under the same permissions as their openers.
            if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ResendMessage) && Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ResubmitMessage))
            {
                Write(await Html.PartialAsync("Modals/RepairMessageModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal { ModalId = "RepairMessageModal", AriaLabelledBy = "repairMessageModal", Title = "Repair and Resubmit", JSManager = "repairMessageManager" }));
            }
            if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ViewMessageBody))
            {
                Write(await Html.PartialAsync("Modals/ViewRawMessageModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal { ModalId = "ViewRawMessageModal", AriaLabelledBy = "viewRawMessageModal", Title = "View Message", JSManager = "viewRawMessageManager" }));
            }
            // Closes the div opened with ng-controller, ending the scope that every Angular
            // expression above relies on.
            WriteLiteral("</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are set by injection when the page is activated, before ExecuteAsync
        /// runs. The body relies on Url for every action link and on Html for partials and the
        /// model-typed helpers.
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
        /// Typed to FlowEventViewModel, which matches the page model; the helper calls
        /// IsAdministrator, JsonSafe, JsonTrueFalse and AngularSafe are made on this instance.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.FlowEventViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
