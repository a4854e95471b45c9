/*
 * Renders a full-screen dialog as server HTML that the AngularJS controller c4LogViewController
 * then drives in the browser. The dialog holds a table of participant rows, an empty canvas
 * surface for the diagram, a floating steps list and a nested resource status dialog. The server
 * does its share in one pass. It computes the permission data and the administrator flag once at
 * the top and writes them into ng-init calls. The same values drive C# branches that decide
 * whether admin-only or permission-gated menu entries exist in the markup at all. Double-brace
 * interpolations and ng-if, ng-show and ng-click expressions are left as text for the browser to
 * evaluate per row, while the model's LogViewId is stamped into every link and click handler that
 * opens, resends or downloads a message.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;
    #line 1 "..\..\Views\Shared\Parts\C4LogView.cshtml"

#line default
#line hidden
    #line 2 "..\..\Views\Shared\Parts\C4LogView.cshtml"

#line default
#line hidden
#nullable restore
    /// <summary>
    /// Razor page typed to BPMLogViewPart. The Identifier metadata ties the class to its view path
    /// so the view engine can locate it, and CreateNewOnMetadataUpdate tells hot reload to create a
    /// new type on edits instead of patching this one.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/C4LogView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_C4LogView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.BPMLogViewPart>
    {
#pragma warning disable 1998
        /// <summary>
        /// Streams the whole fragment to the page writer strictly in call order, so moving any
        /// Write or WriteLiteral call moves its markup. The permission part and the administrator
        /// flag are computed before the first write because attributes and branches written later
        /// read them.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Builds the canvas permission part from the injected scoped settings through a static
            // call on the HtmlExtensions class. It is read only by the first ng-init attribute
            // below, where it is turned into JSON.
            global::Gallerel.WebClientCore.Models.Parts.C4PermissionsPart permissions = global::Gallerel.WebClientCore.Extensions.HtmlExtensions.C4Permissions(Html, _scopedSettings.Settings);

            // Evaluated once and reused by every administrator branch below: the Missing TC badge
            // text, the wizard entry in the Action menu and the wizard button in the inspector
            // row. All rows of one render therefore follow the same decision.
            var currentUserIsAdministrator = global::Gallerel.WebClientCore.Extensions.HtmlExtensions.IsAdministrator(Html);


            // Opens the controller element. Its closing tag is the last thing written, after the
            // resource status dialog, so that dialog sits inside this controller's element as
            // well.
            WriteLiteral("\r\n<div ng-controller=\"c4LogViewController\"");

            // Starts an ng-init attribute whose three values follow, so the output reads
            // ng-init="setCanvasPermissions(<json>)". The controller receives the permission JSON
            // when Angular compiles this element. The final argument, 3, is the number of values
            // written before EndWriteAttribute; the other numbers are position and length
            // bookkeeping, and the text comes from the prefix, the values and the suffix.
            BeginWriteAttribute("ng-init", "\r\n     ng-init=\"", 241, "\"", 317, 3);
            WriteAttributeValue("", 257, "setCanvasPermissions(", 257, 21, true);
#nullable restore
#line 10 "..\..\Views\Shared\Parts\C4LogView.cshtml"
// Written as a non-literal value, so it is HTML-encoded on the way out. Double quotes inside the
// JSON become entities and cannot end the attribute early, and the browser decodes them again
// before Angular parses the expression.
WriteAttributeValue("", 278, global::Gallerel.WebClientCore.Extensions.HtmlExtensions.C4PermissionsJson(Html, permissions), 278, 38, false);

#line default
#line hidden
#nullable disable
            // Closes the setCanvasPermissions call. EndWriteAttribute then writes the closing
            // quote that was given as the suffix, and the following literal closes the start tag.
            WriteAttributeValue("", 316, ")", 316, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n");


            // The dialog id is registered through modal.setId. modal.isMaximized chooses between
            // the fullscreen and the compact class, and the size toggle button further down reads
            // the same flag to pick its colour and icon.
            WriteLiteral(@"    <div class=""modal"" id=""C4LogViewModal"" tabindex=""-1"" role=""dialog""
         ng-init=""modal.setId('C4LogViewModal')""
         ng-class=""{ 'modal-fullscreen': modal.isMaximized, 'modal-no-fullscreen': !modal.isMaximized }""
         aria-labelledby=""C4LogViewModalLabel"" aria-hidden=""true"">
        <div class=""modal-dialog"" role=""document"">
        <div class=""modal-content"">
            <!-- Modal header -->
            <div class=""modal-header c4-logview-modal-header py-2"">
                <div class=""d-flex flex-column mr-3"">
                    <h5 class=""modal-title c4-logview-title mb-0"" id=""C4LogViewModalLabel"">
                        <i class=""far fa-fw fa-diagram-next""></i> C4 Dynamic Diagram
                    </h5>
                    <div class=""small text-black-50 text-wrap"" ng-bind-html=""htmlHeader""></div>
                </div>

                <div class=""d-flex flex-row flex-wrap align-items-center"" style=""gap:4px"">
                    <div class=""badge badge-secondary text-");
            // Consecutive WriteLiteral calls land back to back in the output, so a break in the
            // middle of a word, such as between "text-" and "black-50", still yields one unbroken
            // class name. The Steps badge counts stepsConnectors, the same array the Steps list
            // repeats, so the badge and the list always agree.
            WriteLiteral(@"black-50"" title=""Number of underlying runtime events""
                         data-testid=""c4-logview-badge-events"">
                        <i class=""far fa-sigma""></i> Events: {{totalEvents}}
                    </div>
                    <div class=""badge badge-secondary text-black-50"" title=""Number of numbered handoffs between participants, the same steps the Steps panel lists""
                         data-testid=""c4-logview-badge-steps"">
                        <i class=""far fa-shoe-prints""></i> Steps: {{stepsConnectors.length}}
                    </div>
                    <div class=""badge badge-secondary text-black-50"" title=""Total duration"">
                        <i class=""far fa-clock""></i> Duration: {{totalDuration}}
                    </div>
                    <div class=""badge badge-secondary text-black-50"" title=""Number of participants (services, contracts, or synthetic)""
                         data-testid=""c4-logview-badge-participants"">
                        <i class=""f");
            // The Unmatched and Issues badges carry the ng-hide class in the markup itself, so
            // they stay hidden until Angular compiles and ng-show takes over. After that, a count
            // of 0 or a missing count keeps each badge hidden, and any positive count shows it.
            WriteLiteral(@"ar fa-users""></i> Participants: {{totalNumberOfServices}}
                    </div>
                    <div class=""badge badge-secondary text-black-50"" title=""Number of distinct systems across all trace rows""
                         data-testid=""c4-logview-badge-systems"">
                        <i class=""far fa-layer-group""></i> Systems: {{totalSystems}}
                    </div>
                    <div class=""badge badge-warning text-black ng-hide"" ng-show=""totalUnmatchedEvents > 0""
                         title=""Number of unmatched log events without transport contract configuration"">
                        <i class=""far fa-triangle-exclamation""></i> Unmatched: {{totalUnmatchedEvents}}
                    </div>
                    <div class=""badge badge-danger text-white ng-hide"" ng-show=""totalIssues > 0""
                         title=""Number of diagnostic issues including transport-contract and system-placement problems""
                         data-testid=""c4-logview-badge-issues"">");
            // Each mode button passes a fixed string to switchDiagramMode and turns primary only
            // when diagramMode equals exactly that string. With 'Systems' set, the Systems button
            // is primary and Participants is secondary; with any other value, both stay secondary.
            WriteLiteral(@"
                        <i class=""far fa-hexagon-exclamation""></i> Issues: {{totalIssues}}
                    </div>
                </div>

                <div class=""d-flex flex-row align-items-center ml-auto"" style=""gap:4px"">
                    <div class=""btn-group btn-group-sm mr-2"" role=""group""
                         title=""Switch between Participants and Systems grouping""
                         data-testid=""c4-logview-mode-toggle"">
                        <button type=""button"" class=""btn""
                                ng-class=""diagramMode === 'Participants' ? 'btn-primary' : 'btn-secondary'""
                                ng-click=""switchDiagramMode('Participants')""
                                data-testid=""c4-logview-mode-participants"">
                            <i class=""far fa-fw fa-user""></i> Participants
                        </button>
                        <button type=""button"" class=""btn""
                                ng-class=""diagramMode === 'Systems' ? '");
            WriteLiteral(@"btn-primary' : 'btn-secondary'""
                                ng-click=""switchDiagramMode('Systems')""
                                data-testid=""c4-logview-mode-systems"">
                            <i class=""far fa-fw fa-layer-group""></i> Systems
                        </button>
                    </div>
");
            WriteLiteral("                    <div class=\"mr-2\">\r\n                        ");
#nullable restore
#line 64 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                   // The partial receives Angular expressions as plain strings.
                   // hasGroupedProjectionData and openGroupedMermaidDiagram are named here for the
                   // browser to evaluate and are not called on the server; ShowMapify is set to
                   // false and the test id is passed along.
                   Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidButtonsPart() { ButtonClass = "btn-sm", ShowMapify = false, MermaidNgDisabled = "!hasGroupedProjectionData()", MermaidNgClick = "openGroupedMermaidDiagram()", MermaidTestId = "c4-logview-open-mermaid" }));

#line default
#line hidden
#nullable disable
            // ng-change fires after ng-model has written options.showAllServices, so every tick or
            // untick runs search() again with the new value already on scope.
            WriteLiteral("\r\n                    </div>\r\n                    <div class=\"custom-control custom-checkbox text-nowrap\"\r\n                         title=\"If enabled, show all participants in the grouped search.\">\r\n                        <input type=\"checkbox\" class=\"custom-control-input\" id=\"c4ShowAllServices\"\r\n                               ng-model=\"options.showAllServices\" ng-change=\"search()\">\r\n                        <label class=\"custom-control-label\" for=\"c4ShowAllServices\">\r\n                            <i class=\"far fa-fw fa-gear\"></i> Show all participants\r\n                        </label>\r\n                    </div>\r\n                    ");
#nullable restore
#line 78 "..\..\Views\Shared\Parts\C4LogView.cshtml"
               // PartialAsync returns HTML content, which Write emits as markup rather than
               // encoding it as text.
               Write(await Html.PartialAsync("Parts/_SplitOrientationButton", new Gallerel.WebClientCore.Models.Parts.SplitOrientationButtonPart() { CssClass = "btn-sm" }));

#line default
#line hidden
#nullable disable
            // The split directive gets an Angular object literal with two key strings, a default
            // ratio of 0.44 and a minimum of 0.1. onSplitResize(isFinal) is its resize callback,
            // and n-split-api names the scope property, split, under which it publishes its API.
            WriteLiteral(@"
                    <button type=""button"" class=""btn btn-sm"" ng-class=""modal.isMaximized ? 'btn-secondary' : 'btn-primary'""
                            title=""Toggle modal size (compact / fullscreen)""
                            ng-click=""toggleModalSize()"">
                        <span ng-hide=""modal.isMaximized""><i class=""far fa-lg fa-expand""></i></span>
                        <span ng-show=""modal.isMaximized""><i class=""far fa-lg fa-compress""></i></span>
                    </button>
                    <button type=""button"" class=""btn close-btn"" ng-click=""close()""><i class=""fas fa-xmark""></i></button>
                </div>
            </div>

            <!-- Modal body: split layout -->
            <div class=""modal-body p-0 c4-logview-modal-body""
                 n-split-pane=""{ ratioKey: 'gallerel-c4-logview-width', horizontalKey: 'gallerel-c4-logview-horizontal', defaultRatio: 0.44, minRatio: 0.1 }"" n-split-api=""split"" n-split-resize=""onSplitResize(isFinal)""");
            // A second ng-init, on the split body, passes three flags in a fixed order:
            // GetSearchResult, GetMessage, ResendMessage. For a log view that permits search
            // results and resend but not messages, it renders as setPermissions(true, false,
            // true), with a line break before each value and before the closing parenthesis.
            BeginWriteAttribute("ng-init", "\r\n                 ng-init=\"", 7131, "\"", 7647, 7);
            // Opens the call. The values that follow are the bare words true or false, never
            // quoted, so Angular reads them as booleans rather than strings.
            WriteAttributeValue("", 7159, "setPermissions(", 7159, 15, true);
            WriteAttributeValue("\r\n                ", 7174, 
#nullable restore
#line 95 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                  Model.LogView.IsPermitted(PermissionObjectTypes.GetSearchResult)?"true":"false"

#line default
#line hidden
#nullable disable
            , 7192, 131, false);
            // Comma literals sit between the flags. Without one, two flags would run together into
            // an expression Angular cannot parse.
            WriteAttributeValue("", 7323, ",", 7323, 1, true);
            WriteAttributeValue("\r\n                ", 7324, 
#nullable restore
#line 96 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                  Model.LogView.IsPermitted(PermissionObjectTypes.GetMessage)?"true":"false"

#line default
#line hidden
#nullable disable
            , 7342, 142, false);
            WriteAttributeValue("", 7484, ",", 7484, 1, true);
            WriteAttributeValue("\r\n                ", 7485, 
#nullable restore
#line 97 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                  Model.LogView.IsPermitted(PermissionObjectTypes.ResendMessage)?"true":"false"

#line default
#line hidden
#nullable disable
            , 7503, 129, false);
            // The closing parenthesis has its own line-break prefix. Together with the opening
            // text, three flags and two commas, it makes up the seven values announced to
            // BeginWriteAttribute.
            WriteAttributeValue("\r\n            ", 7632, ")", 7646, 15, true);
            EndWriteAttribute();
            // The header defines five columns: status, time, direction and participant, text, and
            // actions. The inspector row further down spans all of them through colspan 5.
            WriteLiteral(">\r\n                <!-- Left pane: service list + unbound events (scrollable) -->\r\n                <div class=\"n-split-sized c4-logview-left-pane\">\r\n                    <div class=\"c4-logview-left-pane-scroll\">\r\n                        <table class=\"table table-sm mb-0\">\r\n                            <thead>\r\n                                <tr>\r\n                                    <th>Status</th>\r\n                                    <th>\r\n                                        <div class=\"badge badge-secondary inline-block d-flex flex-wrap flex-row align-items-center\"\r\n                                             style=\"gap:4px;width:fit-content;\">\r\n                                            <div><i class=\"far fa-caret-down align-bottom\"></i> Log Date Time</div>\r\n                                        </div>\r\n                                    </th>\r\n                                    <th>Direction / Participant</th>\r\n                                    <th>Log Text</th>\r\n                                ");
            // One tbody per participant keeps the main row and its inspector row together when
            // ng-repeat adds, moves or removes an entry. Tracking by RowKey reuses DOM rows across
            // refreshes and requires RowKey to be unique, because two rows with the same key make
            // ng-repeat raise a duplicates error. tabindex 0 makes the row focusable so
            // onParticipantRowKeydown can receive keys. The highlight class and the inspector row
            // both compare _st.highlightedServiceId with this RowKey.
            WriteLiteral(@"    <th>
                                    </th>
                                </tr>
                            </thead>
                            <tbody ng-repeat=""row in services track by row.RowKey"" class=""border-top"">
                                <tr id=""{{row.ParticipantDomId}}""
                                    ng-class=""[row.trClass, {'is-service-highlighted': _st.highlightedServiceId === row.RowKey}]""
                                    ng-click=""highlightServiceNode(row)""
                                    ng-keydown=""onParticipantRowKeydown($event, row)""
                                    data-row-key=""{{row.RowKey}}""
                                    tabindex=""0""
                                    style=""cursor:pointer;""
                                    title=""Click to highlight participant on canvas""
                                    data-testid=""c4-logview-participant-row"">
                                    <td class=""align-middle table-log-search-row"">
    ");
            // The test names undefined and null explicitly instead of relying on truthiness, so a
            // ProcessingState of 0 still gets its icon and name. Only a missing Event or a state
            // that is undefined or null falls through to the N/A badge below.
            WriteLiteral(@"                                        <div ng-if=""row.Event && row.Event.ProcessingState !== undefined && row.Event.ProcessingState !== null""
                                                 class=""badge-direction""
                                                 title=""{{processingStateHelper.getName(row.Event.ProcessingState)}}"">
                                                <span ng-bind-html=""processingStateHelper.getIcon(row.Event.ProcessingState)""></span>
                                            </div>
                                            <div ng-if=""!row.Event || row.Event.ProcessingState === undefined || row.Event.ProcessingState === null""
                                                 class=""badge-direction"">
                                                <i class=""far fa-circle-question""></i> N/A
                                            </div>
                                    </td>
                                    <td class=""align-middle table-log-search-row"">
  ");
            // ng-bind writes the formatted LogDateTime as text, so nothing in the value is read as
            // markup. The formatting happens in the browser through
            // nCommon.fromOffsetToLocalFormatted.
            WriteLiteral(@"                                      <div class=""badge badge-secondary d-flex flex-wrap flex-row align-items-center""
	                                             title=""Event timestamp""
                                             style=""gap:4px;width:fit-content;"">
                                            <div><span ng-bind=""nCommon.fromOffsetToLocalFormatted(row.Event.LogDateTime)""></span></div>
                                        </div>
                                    </td>
                                    <td class=""align-middle table-log-search-row"">
                                        <span ng-bind-html=""directionHelper.getSpanIcon(row.Service.Direction, null, true)""></span>
                                        <span data-testid=""c4-logview-participant-name"">{{row.Service.Name}}</span>
                                        <span class=""badge badge-light ml-1 small"" ng-if=""row.ParticipantKind""
                                              data-testid=""c4-logview-partici");
            WriteLiteral("pant-type\">{{row.ParticipantKind}}</span>\r\n");
#nullable restore
#line 158 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                        // The server decides which Missing TC badge is sent:
                                        // administrators get the event-level tooltip and everyone
                                        // else the participant-level one. Both copies carry the
                                        // same ng-if, so in either case the browser shows the
                                        // badge only when row.HasMissingTransportContract is
                                        // truthy.
                                        if (currentUserIsAdministrator){

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                            <span class=""badge badge-warning ml-1 small""
	                                                  ng-if=""row.HasMissingTransportContract""
	                                                  title=""Missing transport contract for this event."">
	                                                <i class=""far fa-fw fa-triangle-exclamation""></i> Missing TC
                                            </span>
");
#nullable restore
#line 164 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                        }else{

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                            <span class=""badge badge-warning ml-1 small""
                                                  ng-if=""row.HasMissingTransportContract""
                                                  title=""This participant has runtime events without a transport contract match"">
	                                                <i class=""far fa-fw fa-triangle-exclamation""></i> Missing TC
                                            </span>
");
#nullable restore
#line 169 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                        }

#line default
#line hidden
#nullable disable
            // The full log text is handed to the valrito-read-more directive through interpolation,
            // with a limit of 40 and a line limit of 1; any shortening happens inside that
            // directive.
            WriteLiteral(@"                                    </td>
                                    <td class=""align-middle table-log-search-row"">
                                        <div valrito-read-more valrito-limit='40' valrito-line-limit='1' valrito-text=""{{row.Event.LogText}}""></div>
                                    </td>
                                    <td class=""align-middle table-log-search-row text-right text-nowrap"">
                                        <div class=""badge badge-secondary d-flex flex-wrap flex-row align-items-center""
	                                             title=""Event actions""
                                             style=""gap:4px;width:fit-content;"">
                                            <div class=""d-flex justify-content-end align-items-center flex-row"" style=""gap:2px;"">
                                                <button class=""btn btn-primary btn-xxxs my-1 my-md-0""
                                                        type=""button""
                                ");
            // _expandedServiceId is compared with == here, while the highlight checks use ===. A
            // value of 7 and a RowKey of "7" therefore count as expanded in this toggle.
            // toggleServiceDetail also receives $event along with the row.
            WriteLiteral(@"                        ng-click=""toggleServiceDetail(row, $event)""
                                                        title=""Show Details"">
                                                    <!-- Two icons toggled with ng-show: Font Awesome swaps each <i> for an <svg> once, so an ng-class change would never reach the icon -->
                                                    <span ng-show=""_expandedServiceId == row.RowKey""><i class=""far fa-square-caret-up""></i></span>
                                                    <span ng-show=""_expandedServiceId != row.RowKey""><i class=""far fa-square-caret-down""></i></span>
                                                </button>

                                                <div class=""dropdown"">
                                                    <div class=""btn btn-xxxs btn-primary dropdown-toggle"" data-toggle=""dropdown"" data-boundary=""window"">Action</div>
                                                    <div class=""dropdown-menu dropdown-me");
            // data-boundary="window" has Bootstrap place the menu against the window rather than
            // against the scrolling left pane, so the pane's overflow does not cut it off.
            WriteLiteral("nu-right\">\r\n");
#nullable restore
#line 192 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                         // The wizard entry is written only for
                                                         // administrators. The browser then shows it only
                                                         // when the row is missing a transport contract and
                                                         // canOpenTransportContractWizardForRow(row) returns
                                                         // a truthy value.
                                                         if (currentUserIsAdministrator){

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                                            <button class=""dropdown-item""
                                                                    type=""button""
                                                                    ng-if=""row.HasMissingTransportContract && canOpenTransportContractWizardForRow(row)""
                                                                    ng-click=""openTransportContractWizardForRow(row, $event)"">
                                                                <i class=""far fa-fw fa-plug""></i> Create/Connect to Transport Contract
                                                            </button>
");
#nullable restore
#line 199 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                         }

#line default
#line hidden
#nullable disable
            // View details opens in a new tab and is offered only when row.Event.EventId is
            // truthy. The disabled entry after it uses the negated test, so each row shows exactly
            // one of the two.
            WriteLiteral("                                                        <a class=\"dropdown-item\" target=\"_blank\"\r\n                                                           ng-if=\"row.Event.EventId\"");
            // The href mixes server and browser parts. Url.Action resolves the path of ViewDetails
            // on Log, and LogViewId is stamped in on the server, while the event and database ids
            // stay as interpolations that Angular fills per row. With LogViewId 42, the query
            // reads
            // ?eventId={{row.Event.EventId}}&logViewId=42&logDatabaseId={{row.Event.LogDatabaseId}}
            // before Angular runs.
            BeginWriteAttribute("href", "\r\n                                                           href=\"", 16118, "\"", 16325, 4);
            WriteAttributeValue("", 16185, 
#nullable restore
#line 200 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                                                                       Url.Action("ViewDetails", "Log")

#line default
#line hidden
#nullable disable
            , 16185, 33, false);
            WriteAttributeValue("", 16218, "?eventId={{row.Event.EventId}}&logViewId=", 16218, 41, true);
            // The only model value in this URL, written HTML-encoded because it is not a literal.
            WriteAttributeValue("", 16259, 
#nullable restore
#line 200 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                                                                                                                                              Model.LogView.LogViewId

#line default
#line hidden
#nullable disable
            , 16259, 24, false);
            WriteAttributeValue("", 16283, "&logDatabaseId={{row.Event.LogDatabaseId}}", 16283, 42, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                            <i class=\"far fa-fw fa-envelope-open-text\"></i> View details <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                                        </a>\r\n                                                        <a class=\"dropdown-item disabled\" style=\"cursor:no-drop\"\r\n                                                           ng-if=\"!row.Event.EventId\">\r\n                                                            <i class=\"fas fa-fw fa-ban text-danger\"></i> View details\r\n                                                        </a>\r\n\r\n");
#nullable restore
#line 207 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                         // Message body entries exist only when the log view
                                                         // permits GetSearchResult. The Download entry
                                                         // further down is gated by the same permission, so
                                                         // the two appear and disappear together.
                                                         if(Model.LogView.IsPermitted(PermissionObjectTypes.GetSearchResult)){

#line default
#line hidden
#nullable disable
            // ng-repeat is applied before ng-if on the same element, so hasStoredBody is checked
            // for each repeated link. One link is created per value that
            // range(row.Event.NumberOfMessageBodies) yields, and bodyId holds that value inside
            // each link.
            WriteLiteral(@"                                                            <a class=""dropdown-item dropdown-item-link""
                                                               ng-if=""hasStoredBody(row.Event)""
                                                               ng-repeat=""bodyId in range(row.Event.NumberOfMessageBodies)""");
            // One click runs two statements in order: setEvent on eventToSearchFieldManager, then
            // openViewRawMessage. Both objects carry eventId, the message guid as messageId,
            // logViewId, logDatabaseId and bodyId. Only setEvent gets messageType, and only
            // openViewRawMessage gets size. Twenty-four values build this attribute, matching the
            // count passed here.
            BeginWriteAttribute("ng-click", "\r\n                                                               ng-click=\"", 17459, "\"", 19047, 24);
            WriteAttributeValue("\r\n                                                                ", 17534, "eventToSearchFieldManager.setEvent({", 17600, 102, true);
            WriteAttributeValue("\r\n                                                                    ", 17636, "eventId:row.Event.EventId,", 17706, 96, true);
            WriteAttributeValue("\r\n                                                                    ", 17732, "messageId:", 17802, 80, true);
            WriteAttributeValue(" ", 17812, "row.Event.MessageGuid,", 17813, 23, true);
            WriteAttributeValue("\r\n                                                                    ", 17835, "logViewId:", 17905, 80, true);
            // LogViewId lands unquoted inside the object literal, so Angular parses its rendered
            // text as a literal. A LogViewId rendered as 42 gives logViewId: 42.
            WriteAttributeValue(" ", 17915, 
#nullable restore
#line 211 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                                                                                                                Model.LogView.LogViewId

#line default
#line hidden
#nullable disable
            , 17916, 24, false);
            WriteAttributeValue("", 17940, ",", 17940, 1, true);
            WriteAttributeValue("\r\n                                                                    ", 17941, "logDatabaseId:", 18011, 84, true);
            WriteAttributeValue(" ", 18025, "row.Event.LogDatabaseId,", 18026, 25, true);
            WriteAttributeValue("\r\n                                                                    ", 18050, "messageType:", 18120, 82, true);
            WriteAttributeValue(" ", 18132, "row.Event.MessageType,", 18133, 23, true);
            WriteAttributeValue("\r\n                                                                    ", 18155, "bodyId:", 18225, 77, true);
            // bodyId is the ng-repeat variable of this link, so each repeated link passes its own
            // value to both calls.
            WriteAttributeValue(" ", 18232, "bodyId", 18233, 7, true);
            WriteAttributeValue("\r\n                                                                ", 18239, "});", 18305, 69, true);
            WriteAttributeValue("\r\n                                                                ", 18308, "openViewRawMessage({", 18374, 86, true);
            WriteAttributeValue("\r\n                                                                    ", 18394, "eventId:row.Event.EventId,", 18464, 96, true);
            WriteAttributeValue("\r\n                                                                    ", 18490, "messageId:row.Event.MessageGuid,", 18560, 102, true);
            WriteAttributeValue("\r\n                                                                    ", 18592, "logViewId:", 18662, 80, true);
            WriteAttributeValue("", 18672, 
#nullable restore
#line 226 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                                                                                                                                    Model.LogView.LogViewId

#line default
#line hidden
#nullable disable
            , 18672, 24, false);
            WriteAttributeValue("", 18696, ",", 18696, 1, true);
            WriteAttributeValue("\r\n                                                                    ", 18697, "logDatabaseId:row.Event.LogDatabaseId,", 18767, 108, true);
            WriteAttributeValue("\r\n                                                                    ", 18805, "size:row.Event.Size,", 18875, 90, true);
            WriteAttributeValue("\r\n                                                                    ", 18895, "bodyId:bodyId", 18965, 83, true);
            WriteAttributeValue("\r\n                                                                ", 18978, "});", 19044, 69, true);
            EndWriteAttribute();
            // The number suffix appears only when there is more than one body, and it shows bodyId
            // plus one: bodyId 0 is labelled #1 while the calls still receive 0. The disabled
            // placeholder after it is not repeated, so a row without a stored body shows it once.
            WriteLiteral(">\r\n                                                                <i class=\"far fa-fw fa-file-code\"></i> View message body <span ng-if=\"row.Event.NumberOfMessageBodies>1\">#{{bodyId+1}}</span>\r\n                                                            </a>\r\n                                                            <a class=\"dropdown-item disabled\" style=\"cursor:no-drop\"\r\n                                                               ng-if=\"!hasStoredBody(row.Event)\">\r\n                                                                <i class=\"fas fa-fw fa-ban text-danger\" title=\"No message body found\"></i> View message body\r\n                                                            </a>\r\n");
#nullable restore
#line 238 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 240 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                         // Formatted views are written only with GetMessage
                                                         // permission. One button is repeated for each
                                                         // stylesheet of the event's message type.
                                                         if(Model.LogView.IsPermitted(PermissionObjectTypes.GetMessage)){

#line default
#line hidden
#nullable disable
            // Because ng-if runs for every repeated stylesheet, deleted stylesheets are skipped
            // one by one. No button appears at all when the event has no stored body.
            WriteLiteral(@"                                                            <button class=""dropdown-item dropdown-item-link""
                                                                    type=""button""
                                                                    ng-repeat=""stylesheet in row.Event.MessageType.Stylesheets""
                                                                    ng-if=""row.Event.MessageType && row.Event.MessageType.Stylesheets && row.Event.MessageType.Stylesheets.length>0 && hasStoredBody(row.Event) && !stylesheet.IsDeleted""");
            // The click passes the stylesheet name and a URL built as a JavaScript string. The
            // server writes the quoted start, made of the View action path on Message and
            // LogViewId, and the browser appends the message guid, stylesheet id, database id and
            // event id. With LogViewId 42 it reads openViewMessageModal(stylesheet.Name,
            // '<path>?logViewId=42&messageId='+row.Event.MessageGuid+…+row.Event.EventId).
            BeginWriteAttribute("ng-click", "\r\n                                                                    ng-click=\"", 20551, "\"", 20882, 6);
            WriteAttributeValue("", 20631, "openViewMessageModal(stylesheet.Name,", 20631, 37, true);
            // Writes the apostrophe that opens the string literal; the literal written after
            // LogViewId closes it. The backslash exists only in the C# literal, so the output is a
            // plain apostrophe.
            WriteAttributeValue(" ", 20668, "\'", 20669, 2, true);
            WriteAttributeValue("", 20670, 
#nullable restore
#line 244 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                                                                                                     Url.Action("View", "Message")

#line default
#line hidden
#nullable disable
            , 20670, 29, false);
            WriteAttributeValue("", 20699, "?logViewId=", 20699, 11, true);
            WriteAttributeValue("", 20710, 
#nullable restore
#line 244 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                                                                                                                                                      Model.LogView.LogViewId

#line default
#line hidden
#nullable disable
            , 20710, 24, false);
            // Each apostrophe here ends or restarts the string, so the four row values are joined
            // by concatenation in the browser rather than by interpolation. The final parenthesis
            // closes the openViewMessageModal call.
            WriteAttributeValue("", 20734, "&messageId=\'+row.Event.MessageGuid+\'&stylesheetId=\'+stylesheet.StylesheetId+\'&logDatabaseId=\'+row.Event.LogDatabaseId+\'&eventId=\'+row.Event.EventId)", 20734, 148, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                                <i class=\"far fa-fw fa-file-lines\"></i> View message formatted as \'{{stylesheet.Name}}\' <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                                                            </button>\r\n");
#nullable restore
#line 246 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 248 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                         // Resend is written only with ResendMessage
                                                         // permission. In the browser, it is active only when
                                                         // the event has a stored body; otherwise the
                                                         // disabled entry stands in its place.
                                                         if(Model.LogView.IsPermitted(PermissionObjectTypes.ResendMessage)){

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                            <a class=\"dropdown-item dropdown-item-link\"\r\n                                                               ng-if=\"hasStoredBody(row.Event)\"");
            // openResendMessage receives an object with logViewId and a one-element events array,
            // plus true as a second argument. With LogViewId 42 this reads
            // openResendMessage({logViewId:42, events: [{EventId:row.Event.EventId,
            // LogDatabaseId:row.Event.LogDatabaseId}]}, true), so a single event still travels in
            // the array form.
            BeginWriteAttribute("ng-click", "\r\n                                                               ng-click=\"", 21605, "\"", 21819, 7);
            WriteAttributeValue("", 21680, "openResendMessage({logViewId:", 21680, 29, true);
            WriteAttributeValue("", 21709, 
#nullable restore
#line 250 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                                                                                                        Model.LogView.LogViewId

#line default
#line hidden
#nullable disable
            , 21709, 24, false);
            WriteAttributeValue("", 21733, ",", 21733, 1, true);
            WriteAttributeValue(" ", 21734, "events:", 21735, 8, true);
            // The array element uses capitalised EventId and LogDatabaseId, unlike the camel-case
            // keys in the body-viewer calls above.
            WriteAttributeValue(" ", 21742, "[{EventId:row.Event.EventId,", 21743, 29, true);
            WriteAttributeValue(" ", 21771, "LogDatabaseId:row.Event.LogDatabaseId}]},", 21772, 42, true);
            WriteAttributeValue(" ", 21813, "true)", 21814, 6, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                                <i class=\"far fa-fw fa-arrow-rotate-left\"></i> Resend\r\n                                                            </a>\r\n                                                            <a class=\"dropdown-item disabled\" style=\"cursor:no-drop\"\r\n                                                               ng-if=\"!hasStoredBody(row.Event)\">\r\n                                                                <i class=\"fas fa-fw fa-ban text-danger\" title=\"No message body found\"></i> Resend\r\n                                                            </a>\r\n");
#nullable restore
#line 256 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 258 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                         // Download shares the GetSearchResult gate with the
                                                         // body viewer and, in the browser, the same
                                                         // hasStoredBody test.
                                                         if(Model.LogView.IsPermitted(PermissionObjectTypes.GetSearchResult)){

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                            <a class=\"dropdown-item\"\r\n                                                               ng-if=\"hasStoredBody(row.Event)\"");
            // A plain href built from the Download action path on Message and the server's
            // LogViewId, with the event and database ids left for Angular. With LogViewId 42 the
            // query renders as
            // ?logViewId=42&eventId={{row.Event.EventId}}&logDatabaseId={{row.Event.LogDatabaseId}}.
            BeginWriteAttribute("href", "\r\n                                                               href=\"", 22855, "\"", 23067, 4);
            WriteAttributeValue("", 22926, 
#nullable restore
#line 260 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                                                                                Url.Action("Download", "Message")

#line default
#line hidden
#nullable disable
            , 22926, 34, false);
            WriteAttributeValue("", 22960, "?logViewId=", 22960, 11, true);
            WriteAttributeValue("", 22971, 
#nullable restore
#line 260 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                                                                                                                             Model.LogView.LogViewId

#line default
#line hidden
#nullable disable
            , 22971, 24, false);
            WriteAttributeValue("", 22995, "&eventId={{row.Event.EventId}}&logDatabaseId={{row.Event.LogDatabaseId}}", 22995, 72, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                                <i class=\"far fa-fw fa-download\"></i> Download\r\n                                                            </a>\r\n                                                            <a class=\"dropdown-item disabled\" style=\"cursor:no-drop\"\r\n                                                               ng-if=\"!hasStoredBody(row.Event)\">\r\n                                                                <i class=\"fas fa-fw fa-ban text-danger\" title=\"No message body found\"></i> Download\r\n                                                            </a>\r\n");
#nullable restore
#line 266 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                                        }

#line default
#line hidden
#nullable disable
            // The inspector row is always created and only shown or hidden. It shows when this row
            // is the highlighted one and at least one of five fields is truthy: transport contract
            // name, system names, issue reason, message type name or the missing-contract flag. A
            // highlighted row with none of them stays hidden.
            WriteLiteral(@"                                                    </div>
                                                </div>
                                            </div>
                                        </div>
                                    </td>
                                </tr>
                                <!-- Inspector metadata row: visible when this participant is highlighted -->
                                <tr ng-show=""_st.highlightedServiceId === row.RowKey && (row.TransportContractName || row.SystemNames || row.IssueReason || row.MessageTypeName || row.HasMissingTransportContract)""
                                    class=""c4-logview-inspector-row"" data-testid=""c4-logview-inspector"">
                                    <td colspan=""5"" class=""small px-3 py-1 bg-light border-top-0"">
                                        <div class=""d-flex flex-wrap align-items-start w-100"" style=""gap:8px;"">
                                            <div ng-if=""row.TransportContractName""");
            // Each detail line has its own ng-if, so only the fields that are present appear in
            // the shown row.
            WriteLiteral(@" data-testid=""c4-logview-inspector-tc"">
                                                <i class=""far fa-fw fa-handshake text-muted""></i>
                                                <span class=""text-muted"">TC:</span> {{row.TransportContractName}}
                                            </div>
                                            <div ng-if=""row.SystemNames"" data-testid=""c4-logview-inspector-systems"">
                                                <i class=""far fa-fw fa-layer-group text-muted""></i>
                                                <span class=""text-muted"">Systems:</span> {{row.SystemNames}}
                                            </div>
                                            <div ng-if=""row.MessageTypeName"" data-testid=""c4-logview-inspector-message-type"">
                                                <i class=""far fa-fw fa-envelope-open-text text-muted""></i>
                                                <span class=""text-muted"">Message type:</span> {{row.M");
            WriteLiteral("essageTypeName}}\r\n                                            </div>\r\n                                            <div ng-if=\"row.IssueReason\" class=\"text-danger\" data-testid=\"c4-logview-inspector-issue\">\r\n                                                <i class=\"far fa-fw fa-hexagon-exclamation\"></i>\r\n                                                {{row.IssueReason}}\r\n                                            </div>\r\n");
#nullable restore
#line 291 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                             // Administrators get a second entry to the same
                                             // wizard call here, with the same row and $event
                                             // arguments as the Action menu entry. This button
                                             // checks only HasMissingTransportContract and not
                                             // canOpenTransportContractWizardForRow.
                                             if(currentUserIsAdministrator){

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                                <button type=""button""
	                                                        class=""btn btn-primary btn-sm ml-auto""
	                                                        ng-if=""row.HasMissingTransportContract""
                                                        ng-click=""openTransportContractWizardForRow(row, $event)""
                                                        title=""Click to open the Transport Contract guide for this event."">
	                                                    <i class=""fa fa-fw fa-plug""></i> Create/Connect to Transport Contract
                                                </button>
");
#nullable restore
#line 298 "..\..\Views\Shared\Parts\C4LogView.cshtml"
                                             }

#line default
#line hidden
#nullable disable
            // The canvas surface div is written empty for the controller to fill. The steps
            // toolbox exists in the DOM only while stepsConnectors has entries; its docked,
            // detached and expanded classes come from _st.
            WriteLiteral(@"                                        </div>
                                    </td>
                                </tr>
                            </tbody>
                        </table>
                    </div>
                </div>

                <!-- Right pane: C4 interactive canvas -->
                <div class=""n-split-rest c4-logview-right-pane position-relative"">
                    <div id=""c4-logview-canvas"">
                        <div id=""c4-interactive-surface""></div>
                    </div>
                </div>

                <div class=""c4-logview-steps-toolbox""
                     ng-if=""stepsConnectors.length > 0""
                     ng-class=""{'is-docked': _st.docked, 'is-detached': !_st.docked, 'is-expanded': _st.expanded}""
                     data-testid=""c4-logview-steps-list"">
                    <button type=""button""
                            class=""c4-logview-steps-toolbox-tab""
                            ng-if=""_st.docked""
           ");
            // The tab exists only in docked mode, and stToggle receives the click event. The card
            // shows when detached or when docked and expanded. Docked and collapsed therefore
            // leaves just the tab, docked and expanded shows tab and card, and detached shows the
            // card alone.
            WriteLiteral(@"                 ng-click=""stToggle($event)""
                            aria-label=""Toggle steps toolbox""
                            title=""Steps ({{stepsConnectors.length}})"">
                        <span class=""c4-logview-steps-toolbox-tab-icon"">
                            <i class=""fa-regular fa-fw fa-list-ol""></i>
                        </span>
                        <span class=""badge badge-dark badge-pill"" title=""{{stepsConnectors.length}} numbered step(s)"">{{stepsConnectors.length}}</span>
                        <span class=""c4-logview-steps-toolbox-tab-label"">Steps</span>
                    </button>

                    <div class=""card"" ng-show=""!_st.docked || _st.expanded"">
                        <div class=""card-header py-1 px-2 c4-logview-steps-header""
                             ng-class=""{'is-draggable': !_st.docked}""
                             ng-mousedown=""startDragSteps($event)"">
                            <h6 class=""my-0 small d-flex align-items-center c4-logview-");
            // startDragSteps is bound on header mousedown in both modes, but the is-draggable
            // class and the grip indicator are added only when detached.
            WriteLiteral(@"steps-title"">
                                <i class=""far fa-fw fa-list-ol""></i> Steps
                                <span class=""badge badge-secondary ml-1"">{{stepsConnectors.length}}</span>
                            </h6>
                            <div class=""c4-logview-steps-header-actions"">
                                <span class=""text-muted c4-logview-steps-drag-indicator""
                                      ng-if=""!_st.docked""
                                      title=""Detached mode: drag to reposition"">
                                    <i class=""far fa-grip-dots-vertical""></i>
                                </span>
                                <button type=""button""
                                        class=""btn btn-sm btn-secondary c4-logview-steps-action""
                                        ng-if=""!_st.docked""
                                        ng-click=""stSetDocked(true, $event)""
                                        aria-label=""Dock steps toolbox""
");
            // The dock and detach buttons test _st.docked in opposite ways, so exactly one of them
            // is present. Each passes the event along with the target state.
            WriteLiteral(@"                                        title=""Dock as right toolbox"">
                                    <i class=""fa-regular fa-thumbtack""></i>
                                </button>
                                <button type=""button""
                                        class=""btn btn-sm btn-secondary c4-logview-steps-action""
                                        ng-if=""_st.docked""
                                        ng-click=""stSetDocked(false, $event)""
                                        aria-label=""Detach steps toolbox""
                                        title=""Detach and move freely"">
                                    <i class=""fa-regular fa-up-right-and-down-left-from-center""></i>
                                </button>
                                <button type=""button""
                                        class=""btn btn-sm btn-secondary c4-logview-steps-action""
                                        ng-if=""_st.docked""
                                 ");
            // The hide button exists only when docked and sets expanded to false, which leaves the
            // tab to bring the card back. Steps are tracked by ConnectorId, so connector ids must
            // be unique, and onStepRowKeydown receives the list position through $index.
            WriteLiteral(@"       ng-click=""stSetExpanded(false, $event)""
                                        aria-label=""Hide steps toolbox""
                                        title=""Hide toolbox"">
                                    <i class=""fa-regular fa-xmark""></i>
                                </button>
                            </div>
                        </div>
                        <div class=""c4-logview-steps-body"">
                            <div class=""list-group list-group-flush"">
                                <div class=""list-group-item py-2 px-3 small c4-logview-step-row""
                                     ng-repeat=""step in stepsConnectors track by step.ConnectorId""
                                     ng-click=""highlightStep(step.ConnectorId)""
                                     ng-keydown=""onStepRowKeydown($event, $index)""
                                     ng-class=""{'is-highlighted': _st.highlightedConnectorId === step.ConnectorId}""
                                     tabinde");
            // The label falls back from Label to Technology to "Step" plus RelOrder. With neither
            // field set and RelOrder 3, the row reads "Step 3", while the title falls back to an
            // empty string.
            WriteLiteral(@"x=""0""
                                     title=""Click to highlight connector on canvas""
                                     data-testid=""c4-logview-step-row-{{step.ConnectorId}}"">
                                    <div class=""d-flex align-items-center"">
                                        <span class=""badge badge-dark mr-2"" style=""min-width:24px;"">{{step.RelOrder}}</span>
                                        <div class=""flex-grow-1 min-width-0"">
                                            <span class=""text-truncate d-block""
                                                  title=""{{step.Label || step.Technology || ''}}"">
                                                <i class=""far fa-fw fa-tag"" style=""font-size:10px;""></i>
                                                {{step.Label || step.Technology || 'Step ' + step.RelOrder}}
                                            </span>
                                            <div class=""c4-steps-node-names text-truncate""
              ");
            // The protocol line appears only when _protocolIcon is set. It shows Protocol, or
            // Technology when Protocol is empty, and the icon class comes from _protocolIcon
            // through ng-class.
            WriteLiteral(@"                                   title=""{{step._sourceName}} → {{step._targetName}}"">
                                                {{step._sourceName}} <i class=""fa-regular fa-arrow-right"" style=""font-size:9px;""></i> {{step._targetName}}
                                            </div>
                                            <div ng-if=""step._protocolIcon"" class=""c4-steps-protocol"">
                                                <i class=""far fa-fw"" ng-class=""step._protocolIcon""></i>
                                                <span>{{step.Protocol || step.Technology}}</span>
                                            </div>
                                        </div>
                                    </div>
                                </div>
                            </div>
                        </div>
                    </div>
                </div>
            </div>
        </div>
    </div>

    ");
#nullable restore
#line 401 "..\..\Views\Shared\Parts\C4LogView.cshtml"
// Adds the resource status dialog inside the controller element, with its id, label id and the
// manager name c4LogViewResourceStatusModalManager. The title keeps {{name}} and {{what}} as
// literal text for Angular to fill in the browser.
Write(await Html.PartialAsync("Modals/Repository/LandscapeStatusModal",
               new StandardViewModal()
               {
                   ModalId = "C4LogViewResourceStatusModal",
                   AriaLabelledBy = "c4LogViewResourceStatusModal",
                   Title = "Resources for the '{{name}}' {{what}}",
                   JSManager = "c4LogViewResourceStatusModalManager"
               }));

#line default
#line hidden
#nullable disable
            // Closes the controller element opened at the start.
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected before ExecuteAsync runs. Its Settings feed the permission part computed at the
        /// start.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Builds the ViewDetails, View and Download paths that are stamped into the menu links and
        /// click handlers.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed helper passed to the permission and administrator extension calls and used to
        /// render the three partials.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.BPMLogViewPart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
