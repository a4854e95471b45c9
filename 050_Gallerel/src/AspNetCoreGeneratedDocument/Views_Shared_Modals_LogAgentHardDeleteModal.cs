/*
 * Renders the confirmation dialog for permanently deleting a log agent as a static HTML shell. The
 * server fills in only the modal id, the scope expression in Model.JSManager, two links built with
 * Url.Action, and four partial views. Every count, list, tab and button state is an AngularJS
 * binding that the logAgentHardDeleteModalController scope resolves in the browser. That scope
 * shares three objects: state (the agent, its impact counts, the step and the acknowledgement),
 * contracts (filters, the table and the selection) and modal. The value of state.step, 'review' or
 * 'result', decides which body block and which footer controls are visible.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    /// <summary>
    /// Registers this page under its view path, so that rendering
    /// "/Views/Shared/Modals/LogAgentHardDeleteModal.cshtml", or the shorter "Modals/..." name from
    /// a shared view, resolves to this class.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/Shared/Modals/LogAgentHardDeleteModal.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Shared_Modals_LogAgentHardDeleteModal : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardViewModal>
    {
        /// <summary>
        /// Writes the whole dialog from top to bottom in one pass. Each partial is awaited where it
        /// appears, so its markup lands at that exact point in the output. Every
        /// BeginWriteAttribute must be followed by exactly as many WriteAttributeValue calls as its
        /// last argument states, then by EndWriteAttribute, or the attribute is left open.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div class=\"modal\"");
            // Only one value follows. If Model.ModalId is null, Razor leaves out the id attribute
            // entirely instead of writing id="".
            BeginWriteAttribute("id", " id=\"", 750, "\"", 769, 1);
            // With false as the literal flag, the value is HTML-encoded, so a quote or ampersand
            // in the modal id can't break out of the attribute.
            WriteAttributeValue("", 755, Model.ModalId, 755, 14, false);
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"logAgentHardDeleteModalController\"");
            // Builds ng-init from four pieces. For example, JSManager "vm" and ModalId "delModal"
            // give ng-init="vm.setModal(init('delModal'))". AngularJS evaluates this inside the
            // scope that ng-controller creates on the same element, because ngController runs at a
            // higher priority than ngInit.
            BeginWriteAttribute("ng-init", "\r\n     ng-init=\"", 820, "\"", 887, 4);
            // The JSManager expression is encoded like any other dynamic value. The browser
            // decodes the entities before AngularJS reads the attribute, so the expression still
            // evaluates.
            WriteAttributeValue("", 836, Model.JSManager, 836, 18, false);
            // These literal fragments are written as they are, without encoding. That keeps the
            // quote around the modal id, and the closing "'))" in the later value, as real
            // characters in the expression.
            WriteAttributeValue("", 854, ".setModal(init('", 854, 16, true);
            WriteAttributeValue("", 870, Model.ModalId, 870, 14, false);
            WriteAttributeValue("", 884, "'))", 884, 3, true);
            EndWriteAttribute();
            // The ng-class toggles between exactly two classes on modal.isMaximized, so exactly
            // one of them is always applied. tabindex -1 lets script focus the dialog without
            // putting it in the tab order.
            WriteLiteral("\r\n     ng-class=\"{ 'modal-fullscreen': modal.isMaximized, 'modal-no-fullscreen': !modal.isMaximized }\"\r\n     tabindex=\"-1\" role=\"dialog\"");
            // Appends "Label" to the modal id, so "delModal" gives
            // aria-labelledby="delModalLabel". No element in this page's own markup has that id;
            // the DefaultHeader partial is rendered with the same Model.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 1024, "\"", 1063, 2);
            WriteAttributeValue("", 1042, Model.ModalId, 1042, 16, false);
            WriteAttributeValue("", 1058, "Label", 1058, 5, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"logagent-harddelete-modal\">\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
            // Writing an IHtmlContent does not encode it again. The header's markup is inserted as
            // rendered, and it receives the whole modal model.
            Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

            // The name and value id are AngularJS interpolations. They show as empty until the
            // controller puts state.logAgent on the scope.
            WriteLiteral("\r\n            <div class=\"modal-body\">\r\n                <p class=\"mb-3\">\r\n                    Permanently delete Log Agent <strong data-testid=\"logagent-harddelete-name\">{{state.logAgent.Name}}</strong>\r\n                    (Log Agent Value <code>{{state.logAgent.LogAgentValueId}}</code>) and every End Point it created.\r\n                </p>\r\n\r\n                ");
            // Passes a scope expression, not data. The panel is told to read its message and
            // loading state from state.loading on the controller's scope.
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "state.loading" }));

            // The review block lists what is lost, with the agent's value id interpolated in. The
            // refusal alert appears only when state.impact.Reason is set and shows one text per
            // known reason; any other reason shows the alert with no text. In the impact table,
            // live End Points are computed in the browser as EndPoints minus DeletedEndPoints: 12
            // and 5 give "(5 deleted, 7 live)". The "|| 0" on the surviving count shows 0 in the
            // tab title before the impact has loaded, instead of leaving it blank.
            WriteLiteral("\r\n\r\n                <div ng-show=\"state.step === 'review'\">\r\n                    <div class=\"alert alert-danger\" data-testid=\"logagent-harddelete-warning\">\r\n                        <h6 class=\"alert-heading\"><i class=\"far fa-fw fa-triangle-exclamation\"></i> This cannot be undone</h6>\r\n                        <ul class=\"mb-0 pl-4\">\r\n                            <li>Every End Point of this Log Agent is removed, live ones included, with their Log Points, Metrics and statistics, Log View membership, Custom Metadata and Article links.</li>\r\n                            <li>A Transport Contract left without an End Point is removed together with its Contract. The Transport Contracts tab lists the ones that would survive; you decide about those.</li>\r\n                            <li>Message Types are kept. Log Events are kept and follow their Message Type's retention.</li>\r\n                            <li>A Log View that filtered only on this Log Agent or on its End Points is no longer restricted in that dimens" +
                "ion afterwards and shows more events. See the Log Views tab.</li>\r\n                            <li>A Log Agent that still sends events is created again as \"Not Set (Value Id {{state.logAgent.LogAgentValueId}})\", together with its End Points. Stop the agent first if it must stay gone.</li>\r\n                        </ul>\r\n                    </div>\r\n\r\n                    <div class=\"alert alert-warning\" ng-show=\"state.impact.Reason\" data-testid=\"logagent-harddelete-refusal\">\r\n                        <i class=\"far fa-fw fa-circle-info\"></i>\r\n                        <span ng-show=\"state.impact.Reason === 'NotDeleted'\">This Log Agent is not deleted. Delete it first; only a deleted Log Agent can be permanently deleted.</span>\r\n                        <span ng-show=\"state.impact.Reason === 'NotFound'\">This Log Agent no longer exists.</span>\r\n                    </div>\r\n\r\n                    <div class=\"card\">\r\n                        <div class=\"card-header\">\r\n                            <nav>\r\n                               " +
                " <div class=\"nav nav-tabs card-header-tabs\" role=\"tablist\">\r\n                                    <a class=\"nav-item nav-link active bg-dark-active\" data-toggle=\"tab\" href=\"#logAgentHardDelete-impact-tab\" role=\"tab\" data-testid=\"logagent-harddelete-tab-impact\"><i class=\"far fa-fw fa-scale-unbalanced\"></i> Impact</a>\r\n                                    <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\" href=\"#logAgentHardDelete-logviews-tab\" role=\"tab\" data-testid=\"logagent-harddelete-tab-logviews\"><i class=\"far fa-fw fa-rectangle-list\"></i> Log Views ({{state.logViews.length}})</a>\r\n                                    <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\" href=\"#logAgentHardDelete-contracts-tab\" role=\"tab\" data-testid=\"logagent-harddelete-tab-contracts\"><i class=\"far fa-fw fa-file-contract\"></i> Transport Contracts ({{state.impact.TransportContractsSurviving || 0}})</a>\r\n                  " +
                "              </div>\r\n                            </nav>\r\n                        </div>\r\n                        <div class=\"card-body p-0\">\r\n                            <div class=\"tab-content\">\r\n                                <div id=\"logAgentHardDelete-impact-tab\" class=\"tab-pane active p-3\" role=\"tabpanel\">\r\n                                    <p class=\"text-black-50 small mb-2\" ng-show=\"state.impact\">\r\n                                        Counted on the live data just now.\r\n                                        <span ng-show=\"state.impact.LastEvent\">The last event from this Log Agent was counted {{formatDateTime(state.impact.LastEvent)}}.</span>\r\n                                        <span ng-show=\"!state.impact.LastEvent\">No event from this Log Agent has been counted.</span>\r\n                                    </p>\r\n                                    <table class=\"table table-sm table-striped mb-0\" ng-show=\"state.impact\" data-testid=\"logagent-harddelete-impact\">\r\n     " +
                "                                   <thead>\r\n                                            <tr><th>Removed</th><th class=\"text-right\" style=\"width: 8rem\">Count</th></tr>\r\n                                        </thead>\r\n                                        <tbody>\r\n                                            <tr><td><i class=\"far fa-fw fa-arrow-right-to-bracket\"></i> End Points <span class=\"text-black-50\">({{state.impact.DeletedEndPoints}} deleted, {{state.impact.EndPoints - state.impact.DeletedEndPoints}} live)</span></td><td class=\"text-right\" data-testid=\"impact-endpoints\">{{state.impact.EndPoints}}</td></tr>\r\n                                            <tr><td><i class=\"far fa-fw fa-chart-line\"></i> Log Points with their Metrics and Metric Values <span class=\"text-black-50\">({{state.impact.Metrics}} Metrics, {{state.impact.MetricValues}} values)</span></td><td class=\"text-right\" data-testid=\"impact-logpoints\">{{state.impact.LogPoints}}</td></tr>\r\n                                            <tr><td>" +
                "<i class=\"far fa-fw fa-file-contract\"></i> Transport Contracts left without an End Point, with their Contracts <span class=\"text-black-50\">({{state.impact.ContractsRemoved}} Contracts)</span></td><td class=\"text-right\" data-testid=\"impact-transportcontracts\">{{state.impact.TransportContractsRemoved}}</td></tr>\r\n                                            <tr><td><i class=\"far fa-fw fa-rectangle-list\"></i> Log View filters on the Log Agent</td><td class=\"text-right\">{{state.impact.LogViewsByLogAgent}}</td></tr>\r\n                                            <tr><td><i class=\"far fa-fw fa-rectangle-list\"></i> Log Views that lose End Points from their filter</td><td class=\"text-right\">{{state.impact.LogViewsByEndPoint}}</td></tr>\r\n                                            <tr><td><i class=\"far fa-fw fa-tags\"></i> Custom Metadata on the End Points</td><td class=\"text-right\">{{state.im" +
                "pact.CustomMetaData}}</td></tr>\r\n                                            <tr><td><i class=\"far fa-fw fa-book\"></i> Article links on the End Points</td><td class=\"text-right\">{{state.impact.ArticleLinks}}</td></tr>\r\n                                            <tr><td><i class=\"far fa-fw fa-list-ol\"></i> Log Status Codes of the Log Agent</td><td class=\"text-right\">{{state.impact.LogStatusCodes}}</td></tr>\r\n                                            <tr><td><i class=\"far fa-fw fa-folder-tree\"></i> Categories of the Log Agent</td><td class=\"text-right\">{{state.impact.Categories}}</td></tr>\r\n                                            <tr><td><i class=\"far fa-fw fa-gears\"></i> BizTalk configuration</td><td class=\"text-right\">{{state.impact.BizTalkConfigurations}}</td></tr>\r\n                                        </tbody>\r\n                                        <tfoot>\r\n          ");
            // The footer repeats the surviving Transport Contract count as a kept item. In the Log
            // Views tab, the empty text and the table are switched by state.logViews.length, so
            // exactly one of them shows once the list exists. "track by logView.LogViewId" makes
            // AngularJS reuse rows by id, and two views with the same id would make ngRepeat throw
            // a duplicates error.
            WriteLiteral("                                  <tr class=\"text-black-50\"><td><i class=\"far fa-fw fa-shield-check\"></i> Kept: Message Types, Log Events, and {{state.impact.TransportContractsSurviving}} Transport Contracts that keep an End Point of another Log Agent (unless opted in on the Transport Contracts tab)</td><td></td></tr>\r\n                                        </tfoot>\r\n                                    </table>\r\n                                </div>\r\n\r\n                                <div id=\"logAgentHardDelete-logviews-tab\" class=\"tab-pane p-3\" role=\"tabpanel\">\r\n                                    <p class=\"text-black-50 small\" ng-show=\"state.logViews.length === 0\">No Log View filters on this Log Agent or on its End Points.</p>\r\n                                    <p class=\"small mb-2\" ng-show=\"state.logViews.length > 0\">\r\n                                        These Log Views lose the Log Agent or the End Points from their filter. A view with nothing left in a filter is no longer restricted in that dimension and <strong>shows m" +
                "ore events than before</strong>; adjust its scope before or after the purge.\r\n                                    </p>\r\n                                    <table class=\"table table-sm table-striped mb-0\" ng-show=\"state.logViews.length > 0\" data-testid=\"logagent-harddelete-logviews\">\r\n                                        <thead>\r\n                                            <tr><th>Log View</th><th>Loses</th><th>Keeps</th><th></th></tr>\r\n                                        </thead>\r\n                                        <tbody>\r\n                                            <tr ng-repeat=\"logView in state.logViews track by logView.LogViewId\">\r\n                                                <td>\r\n                                                    <a");
            // Two values follow, so the attribute is written even if one part is empty.
            BeginWriteAttribute("href", " href=\"", 10370, "\"", 10430, 2);
            // Url.Action gives the route-based path of the admin Log View action. If it resolves
            // to "/Admin/LogView", the row for view 42 links to "/Admin/LogView/42".
            WriteAttributeValue("", 10377, Url.Action("LogView", "Admin"), 10377, 31, false);
            // This is written as a literal, so the braces reach the browser untouched and
            // AngularJS fills in each row's id.
            WriteAttributeValue("", 10408, "/{{logView.LogViewId}}", 10408, 22, true);
            EndWriteAttribute();
            // The ", " separator shows only when a view loses both the agent and End Points. With
            // FiltersByLogAgent true and EndPointsLost 3, the Loses cell reads "this Log Agent, 3
            // End Point(s)". The Keeps cell follows the same rule with LogAgentsKept and
            // EndPointsKept. The Shows-more badge depends only on logView.Widens.
            WriteLiteral(" target=\"_blank\">{{logView.Name}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                                                    <span class=\"badge badge-danger ml-1\" ng-show=\"logView.IsDeleted\">Deleted</span>\r\n                                                </td>\r\n                                                <td>\r\n                                                    <span ng-show=\"logView.FiltersByLogAgent\">this Log Agent</span><span ng-show=\"logView.FiltersByLogAgent && logView.EndPointsLost > 0\">, </span>\r\n                                                    <span ng-show=\"logView.EndPointsLost > 0\">{{logView.EndPointsLost}} End Point(s)</span>\r\n                                                </td>\r\n                                                <td>\r\n                                                    <span ng-show=\"logView.FiltersByLogAgent\">{{logView.LogAgentsKept}} other Log Agent(s)</span><span ng-show=\"logView.FiltersByLogAgent && logView.EndPointsLost > 0\">, </span>\r\n            " +
                "                                        <span ng-show=\"logView.EndPointsLost > 0\">{{logView.EndPointsKept}} other End Point(s)</span>\r\n                                                </td>\r\n                                                <td class=\"text-right\"><span class=\"badge badge-warning\" ng-show=\"logView.Widens\" title=\"A filter dimension is left empty: the Log View is no longer restricted by it\"><i class=\"far fa-fw fa-up-right-and-down-left-from-center\"></i> Shows more events</span></td>\r\n                                            </tr>\r\n                                        </tbody>\r\n                                    </table>\r\n                                </div>\r\n\r\n                                <div id=\"logAgentHardDelete-contracts-tab\" class=\"tab-pane\" role=\"tabpanel\">\r\n                                    <div class=\"p-3\">\r\n                                        <p class=\"small mb-2\">\r\n                                            These Transport Contracts keep an End" +
                " Point of another Log Agent and <strong>survive</strong> the purge unless you select them here. A selected contract loses all its End Points and is removed together with its Contract.\r\n                                        </p>\r\n                                        <div class=\"row align-items-end\">\r\n                                            <div class=\"col-12 col-md-6\">\r\n                                                ");
            // The filter partial is bound to contracts.filters. The empty-state message further
            // down reads contracts.filters.filter from it.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "contracts.filters" }));

            // While the "remove all" switch is on, the selected count shows the total number of
            // surviving contracts, not the ticked boxes. With 9 surviving and 2 ticked, it reads 9
            // when the switch is on and 2 when it is off. "Unselect all" appears only with the
            // switch off and at least one box ticked, because clearing ticks has no effect while
            // everything is selected.
            WriteLiteral("\r\n                                            </div>\r\n                                            <div class=\"col-12 col-md-6 mt-2 mt-md-0\">\r\n                                                <div class=\"custom-control custom-switch\">\r\n                                                    <input type=\"checkbox\" class=\"custom-control-input\" id=\"logAgentHardDeleteAllSurvivors\" ng-model=\"contracts.all\" ng-change=\"allSurvivorsChanged()\" data-testid=\"logagent-harddelete-all-survivors\" />\r\n                                                    <label class=\"custom-control-label\" for=\"logAgentHardDeleteAllSurvivors\">Remove all {{state.impact.TransportContractsSurviving || 0}} surviving Transport Contracts</label>\r\n                                                </div>\r\n                                                <div class=\"small text-black-50\">Selected: <span data-testid=\"logagent-harddelete-selected-count\">{{contracts.all ? (state.impact.TransportContractsSurviving || 0) : contracts.check.numChecked}}</span>\r\n       " +
                "                                             <button type=\"button\" class=\"btn btn-link btn-xs p-0 ml-1\" ng-click=\"contracts.check.clear()\" ng-show=\"!contracts.all && contracts.check.numChecked > 0\">Unselect all</button>\r\n                                                </div>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n                                    ");
            // Gives the table panel two scope expression names: where the table's load state
            // lives, and which variable holds the number of items that were loaded.
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "contracts.tableData", ShowLoadingNumberOfItemsVariable = "contracts.numberOfItems" }));

            // The table starts with class ng-hide, so it stays hidden before AngularJS compiles
            // and until contracts.numberOfItems is above zero. Selection is kept in
            // contracts.check.checked, keyed by TransportContractId, so a ticked contract stays
            // ticked when it is paged out and back in. All checkboxes are disabled while
            // contracts.all is on, and every row is marked red then, because the switch overrides
            // single ticks.
            WriteLiteral("\r\n                                    <div class=\"ng-hide\" ng-show=\"contracts.numberOfItems > 0\">\r\n                                        <div class=\"table-responsive\">\r\n                                            <table ng-table=\"contracts.tableParams\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\" data-testid=\"logagent-harddelete-contracts\">\r\n                                                <thead>\r\n                                                    <tr>\r\n                                                        <th class=\"table-col-checkbox\">\r\n                                                            <div class=\"custom-control custom-checkbox\">\r\n                                                                <input class=\"custom-control-input\" id=\"logAgentHardDeleteTcAll\" type=\"checkbox\" aria-label=\"Select all on this page\" ng-m" +
                "odel=\"contracts.check.all\" ng-change=\"contracts.check.toggleAll()\" ng-disabled=\"contracts.all\" />\r\n                                                                <label class=\"custom-control-label\" for=\"logAgentHardDeleteTcAll\" title=\"Select all on this page\"></label>\r\n                                                            </div>\r\n                                                        </th>\r\n                                                        <th>Transport Contract</th>\r\n                                                        <th>Contract</th>\r\n                                                        <th class=\"text-right\">Loses</th>\r\n                                                        <th class=\"text-right\">Keeps</th>\r\n                                                        <th class=\"text-right\">Message Types</th>\r\n                                                    </tr>\r\n                                                </thead>\r\n                                                <tbody>\r\n                                                    <tr ng-repeat=\"contract in $data track by contract.TransportContractId\" ng-class=\"{'table-danger': contracts.all || c" +
                "ontracts.check.checked[contract.TransportContractId]}\">\r\n                                                        <td class=\"table-col-checkbox\">\r\n                                                            <div class=\"custom-control custom-checkbox\">\r\n                                                                <input class=\"custom-control-input\" id=\"logAgentHardDeleteTc_{{contract.TransportContractId}}\" type=\"checkbox\" aria-label=\"Select\"\r\n                                                                       ng-model=\"contracts.check.checked[contract.TransportContractId]\" ng-change=\"contracts.check.toggle(contract)\" ng-disabled=\"contracts.all\" />\r\n                                                                <label class=\"custom-control-label\" for=\"logAgentHardDeleteTc_{{contract.TransportContractId}}\" title=\"Select\"></label>\r\n                                                            </div>\r\n                     " +
                "                                   </td>\r\n                                                        <td>{{contract.Name}}</td>\r\n                                                        <td>\r\n                                                            <a ng-show=\"contract.ContractId\"");
            // The link appears only when the contract has a ContractId. The text "none" covers a
            // Transport Contract without one.
            BeginWriteAttribute("href", " href=\"", 18029, "\"", 18097, 2);
            // Built the same way as the Log View link: the action path from the route, with
            // "/{{contract.ContractId}}" appended as a literal for AngularJS to fill in.
            WriteAttributeValue("", 18036, Url.Action("Contract", "Repository"), 18036, 37, false);
            WriteAttributeValue("", 18073, "/{{contract.ContractId}}", 18073, 24, true);
            EndWriteAttribute();
            // The "No Transport Contract survives" text requires three things: the list has
            // loaded, the total is 0, and no filter text is entered. A filter that matches nothing
            // therefore doesn't claim that nothing survives. The result block replaces the review
            // block once state.step becomes 'result'.
            WriteLiteral(" target=\"_blank\">{{contract.ContractName}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                                                            <span ng-show=\"!contract.ContractId\" class=\"text-black-50\">none</span>\r\n                                                        </td>\r\n                                                        <td class=\"text-right\">{{contract.EndPointsLost}} End Point(s)</td>\r\n                                                        <td class=\"text-right\">{{contract.EndPointsKept}} End Point(s)</td>\r\n                                                        <td class=\"text-right\">{{contract.MessageTypes}}</td>\r\n                                                    </tr>\r\n                                                </tbody>\r\n                                            </table>\r\n                                        </div>\r\n                                    </div>\r\n                                    <p class=\"p-3 mb-0 text-black-50 small\" ng-show=\"contracts.loaded && contracts.tableParams.to" +
                "tal() === 0 && !contracts.filters.filter\">No Transport Contract survives this purge.</p>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n\r\n                <div ng-show=\"state.step === 'result'\" data-testid=\"logagent-harddelete-result\">\r\n                    ");
            // The outcome of the purge is shown by reading state.result, through the same panel
            // used for loading messages.
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "state.result" }));

            // The acknowledgement box is shown only during review and is disabled while canPurge()
            // is false. The button checks canPurge() again, so an earlier tick can't enable it.
            // The button also needs state.acknowledged and is disabled while state.running is set,
            // so purge() can't be started twice while one run is in flight. The close button says
            // Cancel during review and Close afterwards.
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n            <div class=\"modal-footer justify-content-between\">\r\n                <div class=\"custom-control custom-checkbox\" ng-show=\"state.step === 'review'\">\r\n                    <input type=\"checkbox\" class=\"custom-control-input\" id=\"logAgentHardDeleteAcknowledge\" ng-model=\"state.acknowledged\" ng-disabled=\"!canPurge()\" data-testid=\"logagent-harddelete-acknowledge\" />\r\n                    <label class=\"custom-control-label\" for=\"logAgentHardDeleteAcknowledge\">I understand that this cannot be undone</label>\r\n                </div>\r\n                <div class=\"btn-group\">\r\n                    <button type=\"button\" class=\"btn btn-danger\" ng-show=\"state.step === 'review'\" ng-disabled=\"!canPurge() || !state.acknowledged || state.running\" ng-click=\"purge()\" data-testid=\"logagent-harddelete-confirm\">\r\n                        <i class=\"far fa-fw fa-trash-xmark\"></i> Permanently Delete\r\n                    </button>\r\n                  " +
                "  <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"modal.close()\" data-testid=\"logagent-harddelete-close\">\r\n                        <i class=\"fa fa-xmark\"></i> {{state.step === 'review' ? 'Cancel' : 'Close'}}\r\n                    </button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }

        /// <summary>
        /// Injected properties are set by the Razor page activator after the page is constructed
        /// and before ExecuteAsync runs. The private setters mean only that activator assigns them.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }

        /// <summary>
        /// Used twice in ExecuteAsync to resolve the Log View and Contract paths against the app's
        /// routes, so the links follow any change to those routes.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }

        /// <summary>
        /// Typed to the page's model, StandardViewModal. ExecuteAsync uses it for all four
        /// PartialAsync calls, and the header partial receives that same model.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardViewModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
