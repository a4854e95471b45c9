/*
 * Writes one AngularJS template in a single pass, which the browser then repeats and binds against
 * the surrounding scope. The server decides only four things: the collection expression from
 * Model.NgModel, the Url.Action base paths, and which "not in diagram" marker to emit after a
 * permission check. Everything else is left as Angular expressions resolved on the client. These
 * include row repetition, expansion state in expandedServices, paging, permissions flags,
 * logViewId and the action handlers. The injected helper properties must be set before
 * ExecuteAsync runs, because the permission check and every Url.Action call read them.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text.Encodings.Web;
    using global::System.Text.RegularExpressions;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Hosting;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Http.Features;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.ModelBinding;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.Routing;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.Extensions.Configuration;
    using global::Microsoft.Extensions.DependencyInjection;
    using global::Microsoft.Extensions.Logging;
    using global::Gallerel.Libraries.Authorization.Policies;
    using global::Gallerel.Libraries.Model.Config.Permissions;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::System.Threading;
    using System.Security.Claims;
    using global::System.Collections.ObjectModel;

    #line default
    #line hidden
    #nullable restore
    /// <summary>
    /// Page typed to BPMLogViewPart, so Model is that part; the only member read from it is
    /// NgModel, which names the client-side collection the table iterates.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/BPMLogViewTable.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_BPMLogViewTable : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<BPMLogViewPart>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Emits the markup strictly in document order with no awaits. Literal chunks are written
        /// back to back, and some split mid-token ("clas" then "s=", "fa-b" then "an"), so nothing
        /// may be inserted between consecutive WriteLiteral calls without corrupting the HTML. Each
        /// BeginWriteAttribute/EndWriteAttribute pair must enclose exactly the number of
        /// WriteAttributeValue calls given as its last argument.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Expansion rows are visible as table rows by default and hidden only while they also
            // carry expandedServiceHidden, which the ng-class on the expansion row adds when
            // expandedServices has no entry for that service.
            WriteLiteral("\r\n<style>\r\n    .expandedService {\r\n    display:table-row;\r\n    }\r\n    .expandedService.expandedServiceHidden {\r\n    display:none;\r\n    }\r\n</style>\r\n\r\n");
            // The tbody tag is left open so the ng-repeat attribute can be written onto it next;
            // each repetition of the tbody holds one service's summary row plus its expansion row.
            WriteLiteral(@"<table class=""table table-sm mb-0"">
    <thead>
        <tr>
            <th>Service</th>
            <th>
                <div><i class=""far fa-caret-down align-bottom""></i> Log Date Time</div>
            </th>
            <th>Log Text</th>
            <th></th>
        </tr>
    </thead>
    <tbody");
            // Builds ng-repeat from three values ("row", "in", the model expression), matching the
            // count of 3. With NgModel set to "services", the output is ng-repeat="row in
            // services"; the single-space prefixes on the second and third values supply the
            // separators.
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 719, "\"", 752, 3);
            WriteAttributeValue("", 731, "row", 731, 3, true);
            WriteAttributeValue(" ", 734, "in", 735, 3, true);
            // The false flag marks this as a runtime value, so it is HTML-encoded into the
            // attribute; it is an Angular expression evaluated in the client scope, not data.
            WriteAttributeValue(" ", 737, Model.NgModel, 738, 14, false);
            EndWriteAttribute();
            // The summary row carries the class expandService_{{ServiceId}}, which the Show
            // Details button later passes as a selector. When ArtifactRenaming is set, the renamed
            // label is shown and the original service name moves into the tooltip, so exactly one
            // of the two name spans is visible.
            WriteLiteral(" class=\"border-top\">\r\n        <tr  \r\n        ng-mouseenter=\"onMouseEnter(row)\" ng-mouseleave=\"onMouseLeave(row)\"\r\n        class=\"clickable expandService_{{row.Service.ServiceId}}\" ng-click=\"expandService(row, $event, true)\"\r\n        ng-class=\"row.trClass\">\r\n            <td class=\"align-middle table-log-search-row\">\r\n                <span ng-bind-html=\"directionHelper.getSpanIcon(row.Service.Direction, null, true)\"></span> \r\n                <span ng-show=\"!row.Service.ArtifactRenaming\">{{row.Service.Name}}</span>\r\n                <span ng-show=\"row.Service.ArtifactRenaming\" ng-attr-title=\"{{row.Service.ArtifactRenaming ? \'Service: \' + row.Service.Name : undefined}}\">{{row.Service.ArtifactRenaming}}</span>\r\n\r\n");
            // Evaluated on the server against the injected scoped settings, so users without
            // designer permission never receive the designer link, only a warning icon. Both
            // branches start with ng-hide and rely on serviceInDiagram on the client to reveal
            // them, which keeps them hidden until Angular has run.
            if (Gallerel.WebClientCore.Extensions.HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.BPMServicesDesigner, _scopedSettings.Settings)) {
                WriteLiteral("                    <a class=\"btn btn-secondary btn-xxs ng-hide align-baseline\"\r\n                    title=\"This service is not present in the BPM diagram. This button will open the BPM Designer in a new tab and add the Service to it for you. After opening the Designer, reposition the service and press Save to add it.\"\r\n                    target=\"_blank\"\r\n                    ng-show=\"!serviceInDiagram(row.Service.ServiceId)\"");
                // Two values build the href: the server-resolved BPM action path, then a literal
                // tail with Angular interpolation. If Url.Action returned /Admin/BPM, with
                // bpm.BPMId 7 and ServiceId 12, the link becomes
                // /Admin/BPM/7?designer=1&addService=12.
                BeginWriteAttribute("href", "\r\n                    href=\"", 2056, "\"", 2173, 2);
                // Marked as a runtime value, so the resolved path is HTML-encoded, while the
                // literal tail that follows is written as is.
                WriteAttributeValue("", 2084, Url.Action("BPM", "Admin"), 2084, 27, false);
                WriteAttributeValue("", 2111, "/{{bpm.BPMId}}?designer=1&addService={{row.Service.ServiceId}}", 2111, 62, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                        <i class=\"fas fa-fw fa-plus\"></i> Add to BPM <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                    </a>\r\n");
            } else {
                // Shown under the same serviceInDiagram condition as the link, but offers no
                // action.
                WriteLiteral("                    <span ng-show=\"!serviceInDiagram(row.Service.ServiceId)\" class=\"ng-hide\"\r\n                          title=\"This service is not present in the BPM diagram.\">\r\n                        <i class=\"far fa-fw fa-triangle-exclamation text-warning\"></i>\r\n                    </span>\r\n");
            }
            // The status bubble appears only when hasServiceResourceStatus is true for the
            // service, and its classes come from serviceResourceStatusClasses. The row's date and
            // text cells show the MainEvent, the event that the nested list marks with the pin
            // badge.
            WriteLiteral(@"
                <div class=""btn btn-xxs"" 
                    ng-click=""openResourceStatusModal(row.Service.ServiceId, $event)""
                    ng-show=""hasServiceResourceStatus(row.Service.ServiceId)""
                    style=""border-radius: 12px;border: 1px solid black;width: 24px;height: 24px;font-size: 12px;padding: 1px 1px 1px 2px;display: inline-block;""
                    ng-class=""serviceResourceStatusClasses(row.Service.ServiceId)"">
                    <i class=""far fa-lightbulb-on""></i>
                </div>
            </td>

            <td class=""align-middle table-log-search-row"">
                <span ng-bind=""nCommon.fromOffsetToLocalFormatted(row.MainEvent.LogDateTime)""></span>
            </td>
            <td class=""align-middle table-log-search-row"">
                <div valrito-read-more valrito-limit='40' valrito-line-limit='1' valrito-text=""{{row.MainEvent.LogText}}""></div>
            </td>
            <td class=""table-col-action"" style=""width:1%"">
                <div clas");
            // The selector '.expandService_' plus ServiceId matches this summary row, and true is
            // passed as the third argument; the nested rows call the same function with their own
            // selector and no third argument. The ng-class distinguishes the most recently pressed
            // event from events pressed earlier, which are recorded in previouslyPressed.
            WriteLiteral(@"s=""d-flex text-nowrap justify-content-end align-items-center flex-row"" style=""gap:4px;height:32px;"">
                    <div class=""d-flex justify-content-end align-items-center flex-row"" style=""gap:2px;"">
                        <button class=""btn btn-primary btn-xxxs my-1 my-md-0""
                                ng-click=""showAdditionalInfoBPM(row.MainEvent, '.expandService_'+row.Service.ServiceId, true)""
                                ng-class=""{'btn-previously-pressed':mostRecentlyPressed==row.MainEvent.EventId,'btn-previously-pressed-2':previouslyPressed[row.MainEvent.EventId]&&mostRecentlyPressed!=row.MainEvent.EventId}""
                                title=""Show Details"">
                            <span ng-show=""row.MainEvent.additionalInfoShown"">
                                <i class=""far fa-square-caret-up""></i>
                            </span>
                            <span ng-hide=""row.MainEvent.additionalInfoShown"">
                                <i class=""far fa-square-ca");
            // Actions menu for the main event. The leading divider is shown only when the service
            // is missing from the diagram, under the same condition as the add-to-BPM marker.
            WriteLiteral(@"ret-down""></i>
                            </span>
                        </button>

                        <div class=""dropdown d-flex align-items-center"">
                            <div class=""btn btn-xxxs btn-primary dropdown-toggle highlight-after-click"" data-toggle=""dropdown"" data-boundary=""window"">Action</div>
                            <div class=""dropdown-menu dropdown-menu-right"">
                                <div class=""dropdown-divider ng-hide"" ng-show=""!serviceInDiagram(row.Service.ServiceId)""></div>
                                <a class=""dropdown-item"" target=""_blank""");
            // Two values: the server-resolved Log/ViewDetails path followed by a literal query
            // string whose parameters Angular interpolates from the main event, logViewId and
            // searchJsonStr.
            BeginWriteAttribute("href", "\r\n                                   href=\"", 5363, "\"", 5572, 2);
            WriteAttributeValue("", 5406, Url.Action("ViewDetails", "Log"), 5406, 33, false);
            WriteAttributeValue("", 5439, "?eventId={{row.MainEvent.EventId}}&logViewId={{logViewId}}&logDatabaseId={{row.MainEvent.LogDatabaseId}}&searchJson={{searchJsonStr}}", 5439, 133, true);
            EndWriteAttribute();
            // ng-repeat (priority 1000) runs before ng-if (600), so the permission and stored-body
            // test is applied to each repeated link. range(NumberOfMessageBodies) gives zero-based
            // ids: for 3 bodies, links get bodyId 0, 1, 2 and labels #1, #2, #3, and the suffix is
            // omitted when there is only one body. setEventForSearchField runs before
            // openViewRawMessage in the same click, with the same identifiers plus messageType.
            WriteLiteral(">\r\n                                    <i class=\"far fa-fw fa-envelope-open-text\"></i> View details <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                </a>\r\n\r\n                                <!-- Message Body -->\r\n                                <a class=\"dropdown-item dropdown-item-link\"\r\n                                   ng-if=\"permissions.viewBody && hasStoredBody(row.MainEvent)\"\r\n                                   ng-repeat=\"bodyId in range(row.MainEvent.NumberOfMessageBodies)\"\r\n                                   ng-click=\"\r\n                                    setEventForSearchField({\r\n                                    eventId:row.MainEvent.EventId,\r\n                                    messageId: row.MainEvent.MessageGuid,\r\n                                    logViewId: logViewId,\r\n                                    logDatabaseId: row.MainEvent.LogDatabaseId,\r\n                                    messageType: row.MainEvent.MessageType,\r\n                       ");
            WriteLiteral(@"             bodyId: bodyId
                                    });
                                    openViewRawMessage({
                                    eventId:row.MainEvent.EventId,
                                    messageId:row.MainEvent.MessageGuid,
                                    logViewId:logViewId,
                                    logDatabaseId:row.MainEvent.LogDatabaseId,
                                    size:row.MainEvent.Size,
                                    bodyId:bodyId
                                    });"">

                                    <i class=""far fa-fw fa-file-code""></i> View message body <span ng-if=""row.MainEvent.NumberOfMessageBodies>1"">#{{bodyId+1}}</span>
                                </a>


                                <a class=""dropdown-item disabled"" style=""cursor:no-drop""
                                   ng-if=""permissions.viewBody && !hasStoredBody(row.MainEvent)"">
                                    <i class=""fas fa-fw fa-b");
            // One button per stylesheet of the event's message type. Because ng-repeat runs first,
            // the ng-if can test each stylesheet's IsDeleted flag, and deleted stylesheets produce
            // no button. The guard also requires viewTransformedBody and a stored body.
            WriteLiteral(@"an text-danger"" title=""No message body found""></i> View message body
                                </a>

                                <!-- Message Body Formatted -->
                                <button class=""dropdown-item dropdown-item-link""
                                        ng-repeat=""stylesheet in row.MainEvent.MessageType.Stylesheets""
                                        ng-if=""permissions.viewTransformedBody && row.MainEvent.MessageType && row.MainEvent.MessageType.Stylesheets && row.MainEvent.MessageType.Stylesheets.length>0 && hasStoredBody(row.MainEvent) && !stylesheet.IsDeleted""");
            // Builds a JavaScript call from eight values, matching the count. The result reads
            // openViewMessageModal(stylesheet.Name, '<View action path>?logViewId=' + logViewId +
            // '&messageId=' + ...), so the server path sits inside a single-quoted JS string that
            // Angular concatenates at click time. The single-space prefixes restore the spaces
            // between tokens.
            BeginWriteAttribute("ng-click", "\r\n                                        ng-click=\"", 8239, "\"", 8548, 8);
            WriteAttributeValue("", 8291, "openViewMessageModal(stylesheet.Name,", 8291, 37, true);
            WriteAttributeValue(" ", 8328, "\'", 8329, 2, true);
            // The only runtime value in this attribute; it is HTML-encoded and must not contain a
            // single quote or it would end the JS string early.
            WriteAttributeValue("", 8330, Url.Action("View", "Message"), 8330, 30, false);
            WriteAttributeValue("", 8360, "?logViewId=\'", 8360, 12, true);
            WriteAttributeValue(" ", 8372, "+", 8373, 2, true);
            WriteAttributeValue(" ", 8374, "logViewId", 8375, 10, true);
            WriteAttributeValue(" ", 8384, "+", 8385, 2, true);
            WriteAttributeValue(" ", 8386, "\'&messageId=\'+row.MainEvent.MessageGuid+\'&stylesheetId=\'+stylesheet.StylesheetId+\'&logDatabaseId=\'+row.MainEvent.LogDatabaseId+\'&eventId=\'+row.MainEvent.EventId)", 8387, 162, true);
            EndWriteAttribute();
            // Resend passes an events array holding only this event. A disabled twin with a ban
            // icon is shown instead whenever resend is permitted but no body is stored, and the
            // same pairing is repeated for the body and download actions.
            WriteLiteral(">\r\n                                    <i class=\"far fa-fw fa-file-lines\"></i> View message formatted as \'{{stylesheet.Name}}\' <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                </button>\r\n                                <!-- Resend -->\r\n                                <a class=\"dropdown-item dropdown-item-link\"\r\n                                   ng-if=\"permissions.resend && hasStoredBody(row.MainEvent)\"\r\n                                   ng-click=\"openResendMessage({logViewId:logViewId, events: [{EventId:row.MainEvent.EventId, LogDatabaseId:row.MainEvent.LogDatabaseId}]}, true)\">\r\n                                    <i class=\"far fa-fw fa-arrow-rotate-left\"></i> Resend\r\n                                </a>\r\n                                <a class=\"dropdown-item disabled\" style=\"cursor:no-drop\"\r\n                                   ng-if=\"permissions.resend && !hasStoredBody(row.MainEvent)\">\r\n                                    <i class=\"fas fa-fw fa-ban text-danger");
            // Download is gated by viewBody, the same flag as viewing the raw body, not by a
            // separate permission.
            WriteLiteral("\" title=\"No message body found\"></i> Resend\r\n                                </a>\r\n                                <!-- Download -->\r\n                                <a class=\"dropdown-item\"\r\n                                   ng-if=\"permissions.viewBody && hasStoredBody(row.MainEvent)\"");
            // Two values: the server-resolved Message/Download path, then a literal query string
            // naming the log view, event and log database.
            BeginWriteAttribute("href", "\r\n                                   href=\"", 9860, "\"", 10041, 2);
            WriteAttributeValue("", 9903, Url.Action("Download", "Message"), 9903, 34, false);
            WriteAttributeValue("", 9937, "?logViewId={{logViewId}}&eventId={{row.MainEvent.EventId}}&logDatabaseId={{row.MainEvent.LogDatabaseId}}", 9937, 104, true);
            EndWriteAttribute();
            // The event count and the expand chevron appear only when more than one event is bound
            // to the service; with exactly one event the row shows neither. The chevron direction
            // follows whether expandedServices has an entry for the service.
            WriteLiteral(@">
                                    <i class=""far fa-fw fa-download""></i> Download
                                </a>
                                <a class=""dropdown-item disabled"" style=""cursor:no-drop""
                                   ng-if=""permissions.viewBody && !hasStoredBody(row.MainEvent)"">
                                    <i class=""fas fa-fw fa-ban text-danger"" title=""No message body found""></i> Download
                                </a>
                            </div>
                        </div>
                    </div>

                    <div class=""ml-3"" title=""Total number of events bound to this Service"" ng-show=""row.TotalNumberOfEvents>1"">
                        # {{row.TotalNumberOfEvents}}
                    </div>

                    <div class=""ml-1 mr-2"" ng-show=""row.TotalNumberOfEvents>1"">
                        <span ng-show=""!expandedServices[row.Service.ServiceId]"" class=""table-td-open-close""><i class=""fas fa-chevron-right""></i></span>
    ");
            // Expansion row for the service. expandedServices[ServiceId] acts both as the open
            // flag and as the holder of per-service paging state: loadingEvents,
            // TotalNumberOfEvents, page, paginator and itemsPerPage. While loadingEvents is true,
            // only the loading notice shows, and both the pager and the event table are hidden.
            WriteLiteral(@"                    <span ng-show=""expandedServices[row.Service.ServiceId]"" class=""table-td-open-close""><i class=""fas fa-chevron-down""></i></span>
                    </div>
                </div>
            </td>
        </tr>
        <tr class=""expandedService_{{row.Service.ServiceId}} expandedService"" ng-class=""{'expandedServiceHidden':!expandedServices[row.Service.ServiceId]}"">
            <td colspan=""5"" class=""p-0"">
				<div class=""alert alert-light p-1"" ng-show=""expandedServices[row.Service.ServiceId].loadingEvents"">
                    <div class=""row"">
					    <div class=""col alert-icon-col"">
                            <i class=""far fa-fw fa-spin fa-code-commit""></i>
                        </div>
					    <div class=""col"">
                            <strong>Loading Events...</strong>
					        <p class=""m-0"">Preparing the data, this operation may take several seconds</p>
                        </div>
                    </div>
                </div>
				

                ");
            // The pager appears only after loading finishes and only when TotalNumberOfEvents
            // exceeds 25. With 30 events it shows; with 25 it does not. The previous button is
            // styled disabled on page 1, and the leading ellipsis appears when the page window
            // starts after page 1.
            WriteLiteral(@"<div class='d-flex p-1 justify-content-between w-100 flex-row mb-1' 
                    ng-show=""!expandedServices[row.Service.ServiceId].loadingEvents && expandedServices[row.Service.ServiceId].TotalNumberOfEvents > 25"">
                    <ul class='pagination mb-0'>
                        <li class='page-item' 
                            ng-class=""{'disabled':expandedServices[row.Service.ServiceId].page==1}""
                            ng-click=""paginate(row,expandedServices[row.Service.ServiceId].page-1)"">
                            <button class='page-link'>«</button>
                        </li>
                        <li class='page-item disabled' 
                            ng-show=""expandedServices[row.Service.ServiceId].paginator.start>1"">
                            <button class='page-link'>...</button>
                        </li>
                        <li class='page-item' ng-repeat=""pg in range(expandedServices[row.Service.ServiceId].paginator.start,expandedServices[row.S");
            // Page buttons cover range(paginator.start, paginator.stop), and the active one
            // matches the current page. The trailing ellipsis appears when the window stops before
            // totalNumberOfPages. The next button is styled disabled on the last page.
            WriteLiteral(@"ervice.ServiceId].paginator.stop)""
                            ng-class=""{'active':expandedServices[row.Service.ServiceId].page==pg}""
                            ng-click=""paginate(row,pg)"">
                            <button class='page-link'>{{pg}}</button>
                        </li>
                        <li class='page-item disabled' 
                            ng-show=""expandedServices[row.Service.ServiceId].paginator.stop<expandedServices[row.Service.ServiceId].paginator.totalNumberOfPages"">
                            <button class='page-link'>...</button>
                        </li>
                        <li class='page-item' 
                            ng-class=""{'disabled':expandedServices[row.Service.ServiceId].page==expandedServices[row.Service.ServiceId].paginator.totalNumberOfPages}""
                            ng-click=""paginate(row,expandedServices[row.Service.ServiceId].page+1)"">
                            <button class='page-link'>»</button>
                        ");
            // Page-size choices are fixed at 10, 25, 50, 100, 200 and 500; the active button is
            // the one equal to itemsPerPage, and setNumberOfItemsPerPage receives the row and the
            // chosen size.
            WriteLiteral(@"</li>
                    </ul>
                    <div class=""btn-group"">
                        <button ng-repeat=""n in [10,25,50,100,200,500]""
                                type=""button"" class=""btn btn-primary"" ng-class=""{'active':expandedServices[row.Service.ServiceId].itemsPerPage==n}""
                                ng-click=""setNumberOfItemsPerPage(row,n)"">
                            {{n}}
                        </button>
                    </div>
                </div>

                <table class='table table-sm w-100 table-log-search' ng-show=""!expandedServices[row.Service.ServiceId].loadingEvents"">
                    <thead>
                        <tr>
                            <th><i class=""far fa-caret-down align-bottom""></i> Log Date Time</th>
                            <th>Message Type</th>
                            <th>Log Text</th>
                            <th></th>
                        </tr>
                    </thead>
                    <tbody>
  ");
            // Nested rows are tracked by EventId, so two events with the same id in row.Events
            // make AngularJS raise a duplicate-key error. Each row's class
            // expandedService_Event_{{ServiceId}}_{{EventId}} is unique per service and event and
            // serves as the selector for that row's Show Details button. The pin badge marks the
            // event that equals row.MainEvent.
            WriteLiteral(@"                      <tr ng-repeat=""event in row.Events track by event.EventId""
                            class=""expandedService_Event_{{row.Service.ServiceId}}_{{event.EventId}} {{event.trClass}}"">
                            <td class=""table-log-search-row"">
                                <span title=""{{event.LogDateTime}}"">{{nCommon.fromOffsetToLocalFormatted(event.LogDateTime)}}</span>

                                <span ng-show=""row.MainEvent.EventId==event.EventId""
                                      class=""badge badge-secondary""
                                      title=""This is the 'main' Event which gives this Service its Status & color, but the Service may have more than one Event related to it at once."">
                                    <i class=""far fa-location-pin""></i>
                                </span>
                            </td>
                            <td class=""table-log-search-row"">
                                <span ng-show=""!(event.MessageType.A");
            // The renamed label and the rename icon show only when ArtifactRenaming is neither an
            // empty string nor null. The badge class and the tooltip test the same condition with
            // strict equality.
            WriteLiteral(@"rtifactRenaming == '' || event.MessageType.ArtifactRenaming == null)"">{{event.MessageType.ArtifactRenaming}}</span>
                                <span ng-class=""{ 'badge badge-secondary' : !(event.MessageType.ArtifactRenaming === '' || event.MessageType.ArtifactRenaming === null)}""
                                      ng-attr-title=""{{(event.MessageType.ArtifactRenaming === '' || event.MessageType.ArtifactRenaming === null)?'':'This Message Type is artifact renamed'}}"">
                                    <span ng-show=""!(event.MessageType.ArtifactRenaming == '' || event.MessageType.ArtifactRenaming == null)"">
                                        <span class=""fa-layers n-icon-1-5"">
                                            <i class=""far fa-font"" data-fa-transform=""shrink-6 left-8""></i>
                                            <i class=""fas fa-right"" data-fa-transform=""shrink-8""></i>
                                            <i class=""far fa-bold"" data-fa-transform=""shrink-6 right-8""></i>");
            // The message type name becomes a link when WebSite is set and stays plain text
            // otherwise, so exactly one of the two spans is visible.
            WriteLiteral(@"
                                        </span>
                                    </span>
                                    <!-- show link if website is set -->
                                    <a ng-show=""event.MessageType.WebSite"" href=""{{event.MessageType.WebSite}}"" class=""table-log-search-row-link ng-hide"">
                                        <span valrito-read-more valrito-parent="".table-log-search-row"" valrito-text=""{{event.MessageType.Name}}""></span>
                                        <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
                                    </a>
                                    <!-- show plain text if website is not set -->
                                    <span ng-hide=""event.MessageType.WebSite"" class=""table-log-search-row-link"">
                                        <span valrito-read-more valrito-parent="".table-log-search-row"" valrito-text=""{{event.MessageType.Name}}""></span>
                                    </span>
                      ");
            // Per-event Show Details passes the nested row's selector and omits the third argument
            // that the summary row passes as true.
            WriteLiteral(@"          </span>
                            </td>
                            <td class=""table-log-search-row""><div valrito-read-more valrito-limit='40' valrito-line-limit='1' valrito-text=""{{event.LogText}}""></div></td>
                            <td class=""table-col-action"">
                                <div class=""d-flex justify-content-end align-items-center flex-row"" style=""gap:4px;height:32px;"">
			                        <button class=""btn btn-primary btn-xxs my-1 my-md-0""
					                        ng-click=""showAdditionalInfoBPM(event,'.expandedService_Event_'+row.Service.ServiceId+'_'+event.EventId)""
                                            ng-class=""{'btn-previously-pressed':mostRecentlyPressed==event.EventId,'btn-previously-pressed-2':previouslyPressed[event.EventId]&&mostRecentlyPressed!=event.EventId}""
					                        title=""Show Details"">
				                        <span ng-show=""event.additionalInfoShown"">
					                        <i class=""far fa-square-caret-up""></");
            // Nested menu. Unlike the summary menu, these hrefs are relative paths such as
            // Log/ViewDetails with no Url.Action, so the browser resolves them against the current
            // page's URL.
            WriteLiteral(@"i>
				                        </span>
				                        <span ng-hide=""event.additionalInfoShown"">
					                        <i class=""far fa-square-caret-down""></i>
				                        </span>
			                        </button>

			                        <div class=""dropdown"" style='margin-top:-2.5px'>
				                        <div class=""btn btn-xxs btn-primary dropdown-toggle highlight-after-click"" data-toggle=""dropdown"" data-boundary=""window"">Action</div>
				                        <div class=""dropdown-menu dropdown-menu-right"">
					                        <a class=""dropdown-item"" target=""_blank""
                                                href=""Log/ViewDetails?eventId={{event.EventId}}&logViewId={{logViewId}}&logDatabaseId={{event.LogDatabaseId}}&searchJson={{searchJsonStr}}"">
						                        <i class=""far fa-fw fa-envelope-open-text""></i> View details <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
					                        </a");
            // Same body-link logic as the summary menu, but reading from the nested event: one
            // link per stored body, with the search-field setup done before the raw viewer opens.
            WriteLiteral(@">

                                            <!-- Message Body -->
                                            <a class=""dropdown-item dropdown-item-link""
                                                ng-if=""permissions.viewBody && hasStoredBody(event)""
                                                ng-repeat=""bodyId in range(event.NumberOfMessageBodies)""
                                                ng-click=""
                                                    setEventForSearchField({
                                                        eventId:event.EventId,
                                                        messageId: event.MessageGuid,
                                                        logViewId: logViewId,
                                                        logDatabaseId: event.LogDatabaseId,
                                                        messageType: event.MessageType,
                                                        bodyId: bodyId
                 ");
            WriteLiteral(@"                                   });
                                                    openViewRawMessage({
                                                        eventId:event.EventId,
                                                        messageId:event.MessageGuid,
                                                        logViewId:logViewId,
                                                        logDatabaseId:event.LogDatabaseId,
                                                        size:event.Size,
                                                        bodyId:bodyId
                                                    });"">

                                                <i class=""far fa-fw fa-file-code""></i> View message body <span ng-if=""event.NumberOfMessageBodies>1"">#{{bodyId+1}}</span>
                                            </a>


                                            <a class=""dropdown-item disabled"" style=""cursor:no-drop""
                                         ");
            // Formatted-view buttons for the nested event. The URL passed to openViewMessageModal
            // is the relative string 'Message/View?...', built entirely on the client.
            WriteLiteral(@"       ng-if=""permissions.viewBody && !hasStoredBody(event)"">
                                                <i class=""fas fa-fw fa-ban text-danger"" title=""No message body found""></i> View message body
                                            </a>

                                            <!-- Message Body Formatted -->
                                            <button class=""dropdown-item dropdown-item-link""
                                                ng-repeat=""stylesheet in event.MessageType.Stylesheets""
                                                ng-if=""permissions.viewTransformedBody && event.MessageType && event.MessageType.Stylesheets && event.MessageType.Stylesheets.length>0 && hasStoredBody(event) && !stylesheet.IsDeleted""
                                                    ng-click=""openViewMessageModal(stylesheet.Name, 'Message/View?logViewId=' + logViewId + '&messageId='+event.MessageGuid+'&stylesheetId='+stylesheet.StylesheetId+'&logDatabaseId='+event.LogDatabaseId+'&even");
            WriteLiteral(@"tId='+event.EventId)"">
                                                <i class=""far fa-fw fa-file-lines""></i> View message formatted as '{{stylesheet.Name}}' <sup><i class=""far fa-arrow-up-right-from-square""></i></sup>
                                            </button>
                                            <!-- Resend -->
                                            <a class=""dropdown-item dropdown-item-link""
                                                ng-if=""permissions.resend && hasStoredBody(event)""
                                                ng-click=""openResendMessage({logViewId:logViewId, events: [{EventId:event.EventId, LogDatabaseId:event.LogDatabaseId}]}, true)"">
                                                <i class=""far fa-fw fa-arrow-rotate-left""></i> Resend
                                            </a>
                                            <a class=""dropdown-item disabled"" style=""cursor:no-drop""
                                                ng-if=""permissio");
            // The relative Message/Download link carries the same query parameters as the summary
            // row's download link.
            WriteLiteral(@"ns.resend && !hasStoredBody(event)"">
                                                <i class=""fas fa-fw fa-ban text-danger"" title=""No message body found""></i> Resend
                                            </a>
                                            <!-- Download -->
                                            <a class=""dropdown-item""
                                                ng-if=""permissions.viewBody && hasStoredBody(event)""
                                                href=""Message/Download?logViewId={{logViewId}}&eventId={{event.EventId}}&logDatabaseId={{event.LogDatabaseId}}"">
                                                <i class=""far fa-fw fa-download""></i> Download
                                            </a>
                                            <a class=""dropdown-item disabled"" style=""cursor:no-drop""
                                                ng-if=""permissions.viewBody && !hasStoredBody(event)"">
                                                <i class");
            WriteLiteral(@"=""fas fa-fw fa-ban text-danger"" title=""No message body found""></i> Download
                                            </a>
				                        </div>
			                        </div>
		                        </div>
                            </td>
                        </tr>
                    </tbody>
        
                </table>
            </td>
        </tr>
    </tbody>
</table>");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Scoped settings supplied by dependency injection; its Settings value is passed to the
        /// designer-permission check that chooses between the add-to-BPM link and the warning icon.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Supplies every server-resolved action path in the summary row's menus and in the
        /// add-to-BPM link.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to BPMLogViewPart and passed to IsPermitted together with the permission object
        /// type for the BPM services designer.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<BPMLogViewPart> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
