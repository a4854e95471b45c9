/*
 * Renders the markup of a multi-step generation dialog whose state and behaviour all live in an
 * AngularJS controller bound on the root element. Before any markup is written, the page works out
 * three values on the server: a base URL for System pages, the request's scoped settings, which
 * must exist or rendering stops, and whether the current user may change Systems. That permission
 * flag is the only server-side branch. It removes the Edit links and the quick-add blocks from the
 * output for users without the right. Every step is a panel the client shows with isStep(key), and
 * the footer buttons drive navigation through nextStep, previousStep and generate.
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
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;
    #line hidden

    /// <summary>
    /// Ties the page class to its view path. The page model is dynamic and never read, so the
    /// server passes no data into the dialog. Everything the dialog lists, such as environments,
    /// applications, plans and results, reaches it at run time through the client controller, while
    /// this class only emits markup and the few values computed at the top of ExecuteAsync.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_BizTalkC4WizardModal.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__BizTalkC4WizardModal : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden

        #pragma warning disable 169

        #pragma warning restore 169
        #pragma warning disable 1998

        /// <summary>
        /// Request-scoped settings holder. ExecuteAsync reads its Settings once and passes them to
        /// the permission check, so the permission result is fixed for the whole render.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }

        /// <summary>
        /// Used once, to build the base System route that every view and edit link in the grounding
        /// and external-party rows is prefixed with.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }

        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }

        /// <summary>
        /// Used to check the System permission and to render both partial views: the dialog header
        /// and the diagram set selector on the confirm step.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }

        /// <summary>
        /// Writes the whole dialog in document order, with only two awaits, one for the header
        /// partial and one for the set selector partial. The markup is static apart from the base
        /// System route written into four link attributes, the current year in one example hint,
        /// and four blocks that are left out entirely when the user may not change Systems. Because
        /// the output is fixed per request, all wizard behaviour depends on the client controller
        /// functions the markup names, and renaming any of them breaks the binding without a server
        /// error.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("\r\n");
  
    // Header model for the shared dialog header partial. ModalId and AriaLabelledBy must match the
    // id and aria-labelledby written on the root element below, and JSManager must match the
    // object the ng-init expression calls setModal on. If these names drift apart, the header's
    // close and maximize controls and the accessible label stop pointing at this dialog.
    var standardViewModel = new StandardViewModal
    {
        ModalId = "BizTalkC4WizardModal",
        AriaLabelledBy = "bizTalkC4WizardModalLabel",
        Title = "Generate from BizTalk",
        Icon = "<i class=\"far fa-fw fa-diagram-nested\"></i>",
        JSManager = "bizTalkWizardModal"
    };

    // Base path for System links, built by asking the URL helper for the Repository controller
    // with an empty action and appending "/System". The rows then add "/{id}" for the view link
    // and "/{id}/Edit" for the edit link. If the helper returns null, C# string concatenation
    // still yields "/System", so the links stay relative to the site root rather than throwing.
    var systemRoute = Url.Action("", "Repository") + "/System";
    // Fails the render with InvalidOperationException when the request has no settings. Only a
    // line break has been written at this point, so no partial dialog reaches the output. The
    // permission check below needs these settings, so this step must stay ahead of it.
    var scopedSettings = _scopedSettings.Settings ?? throw new InvalidOperationException("The current request has no Settings.");
    // Computed once and reused at every gated block: the two Edit links and the three quick-add
    // entries, in the application grounding rows, the external-party group picker and the
    // external-party rows. The check happens on the server, so users without the right never
    // receive that markup; it is not just hidden on the client.
    var canModifySystems = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositorySystem,
                                            scopedSettings);

// Root element of the dialog. ng-init registers the dialog with the manager object named in the
// header model, so both must use the same id string. ng-class toggles between the full-screen and
// normal classes from modal.isMaximized. The controller named here owns every expression used
// further down the page.
WriteLiteral(@"
<!-- BizTalk C4 Generation Wizard Modal -->
<div class=""modal"" id=""BizTalkC4WizardModal"" tabindex=""-1"" role=""dialog""
     ng-controller=""bizTalkC4WizardController""
     ng-init=""bizTalkWizardModal.setModal(init('BizTalkC4WizardModal', bizTalkWizardModal));""
     ng-class=""{ 'modal-fullscreen': modal.isMaximized, 'modal-no-fullscreen': !modal.isMaximized }""
     aria-labelledby=""bizTalkC4WizardModalLabel"" data-keyboard=""true"">
    <div class=""modal-dialog modal-xl"">
        <div class=""modal-content"">
            ");
            // Renders the shared header from the model built above. It is awaited in place so it
            // lands between the content wrapper and the body.
            Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", standardViewModel));

// Step header. The bubbles repeat over the controller's steps keyed by step.key, so keys must be
// unique or AngularJS rejects the repeat as duplicates. A step the user has reached shows green;
// one not yet reached gets the Bootstrap disabled look. Every step panel below is shown with
// ng-show, not ng-if, so hidden steps keep their DOM and their bound values when the user moves
// back and forth.
WriteLiteral(@"
            <div class=""modal-body"">
                <!-- Step Wizard Header -->
                <div class=""stepwizard mb-3"">
                    <div class=""nav stepwizard-row setup-panel"">
                        <div class=""stepwizard-step"" ng-repeat=""step in steps track by step.key"" data-testid=""{{'biztalk-wizard-step-' + step.key}}"">
                            <a class=""btn btn-circle"" ng-class=""isStepReached(step.key) ? 'btn-success' : 'btn-secondary disabled'"" ng-click=""goToStep(step.key)"">{{step.number}}</a>
                            <p>{{step.label}}</p>
                        </div>
                    </div>
                </div>

                <!-- Step: Select BizTalk Environment -->
                <div ng-show=""isStep('environment')"">
                    <h6>Select BizTalk Environment</h6>
                    <p class=""text-muted small"">Choose the active BizTalk environment to generate from.</p>

                    <div class=""alert alert-warning"" ng-show=""environment");
// This literal resumes the ng-show expression started in the previous write, so together they read
// environments.length === 0. The "no environments" warning needs all three conditions, so it does
// not flash while the list is loading and does not appear alongside a load error.
WriteLiteral(@"s.length === 0 && !loadingEnvironments && !environmentError"">
                        <i class=""far fa-fw fa-triangle-exclamation""></i> <strong>No active BizTalk environments found.</strong>
                        Configure BizTalk Log Agents with Management Database connection details to enable environment discovery.
                    </div>
                    <div class=""alert alert-danger"" ng-show=""environmentError"">
                        <i class=""far fa-fw fa-circle-exclamation""></i> {{environmentError}}
                    </div>
                    <div ng-show=""loadingEnvironments"">
                        <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading BizTalk environments...
                    </div>
                    <div class=""list-group"" ng-show=""environments.length > 0"">
                        <button type=""button"" class=""list-group-item list-group-item-action""
                           ng-repeat=""env in environments""
                           ng-class=""{'activ");
// The active highlight compares selectedEnvironment with each entry by reference (===). If the
// environment list is reloaded with new objects, the previous selection no longer matches any row
// and nothing shows as active. The description row drops its muted style only on the selected
// entry. The auto-selected badge appears only when the controller marked the environment step as
// skipped and an environment is set.
WriteLiteral(@"e': selectedEnvironment === env}""
                           ng-click=""selectEnvironment(env)"">
                            <div class=""d-flex w-100 justify-content-between"">
                                <h6 class=""mb-1""><i class=""far fa-fw fa-server""></i> {{env.Name}}</h6>
                                <small class=""text-nowrap"">Value ID: {{env.LogAgentValueId}}</small>
                            </div>
                            <p class=""mb-1 small"" ng-class=""{ 'text-muted': selectedEnvironment !== env }"" ng-show=""env.Description"" data-testid=""biztalk-wizard-environment-description"">{{env.Description}}</p>
                        </button>
                    </div>
                    <div class=""mt-2"" ng-show=""environmentSkipped && selectedEnvironment"">
                        <span class=""badge badge-info""><i class=""fa fa-forward""></i> Auto-selected: {{selectedEnvironment.Name}}</span>
                    </div>
                </div>

                <!-- Step: Generation Options -");
// Options step. Both generation-target checkboxes call the same change handler, and the warning
// shows whenever hasGenerationTarget() is false. For example, with both boxes cleared the warning
// appears, and the Next button depends on canAdvance(), which the controller evaluates.
WriteLiteral(@"->
                <div ng-show=""isStep('options')"">
                    <h6>Generation Options</h6>
                    <p class=""text-muted small"">Choose what this run produces and how much Gallerel repository and monitoring wiring it should create.</p>

                    <div class=""card mb-3"" data-testid=""biztalk-wizard-generation-targets"">
                        <div class=""card-body py-3"">
                            <div class=""custom-control custom-checkbox"">
                                <input type=""checkbox""
                                       class=""custom-control-input""
                                       id=""biztalkGenerateC4Diagrams""
                                       ng-model=""generateC4Diagrams""
                                       ng-change=""onGenerationTargetsChanged()""
                                       data-testid=""biztalk-wizard-generate-diagrams"" />
                                <label class=""custom-control-label"" for=""biztalkGenerateC4Diagrams"">
  ");
WriteLiteral(@"                                  Generate C4 diagrams
                                </label>
                            </div>
                            <div class=""small text-muted mt-1 mb-3"">
                                Build Context, Container, Component and optional Landscape and Dynamic diagrams for the BizTalk applications you pick on the Application step. Turn it off for an Articles-only run.
                            </div>

                            <div class=""custom-control custom-checkbox"">
                                <input type=""checkbox""
                                       class=""custom-control-input""
                                       id=""biztalkGenerateArticles""
                                       ng-model=""generateArticles""
                                       ng-change=""onGenerationTargetsChanged()""
                                       data-testid=""biztalk-wizard-generate-articles"" />
                                <label class=""custom-control-");
WriteLiteral(@"label"" for=""biztalkGenerateArticles"">
                                    Generate Articles (deterministic documentation)
                                </label>
                            </div>
                            <div class=""small text-muted mt-1"">
                                No AI is used. Facts are generated from the BizTalk management database. Your own sections are never overwritten. A re-run that finds no change writes nothing.
                            </div>

                            <div class=""alert alert-warning py-2 mt-3 mb-0"" ng-show=""!hasGenerationTarget()"" data-testid=""biztalk-wizard-generation-target-missing"">
                                <i class=""far fa-fw fa-triangle-exclamation""></i>
                                Choose at least one: C4 diagrams, Articles, or both.
                            </div>
                        </div>
                    </div>

                    <div class=""card mb-3"">
                        <div class=""card-body py");
// Repository artifacts switch. Later markup reads this flag in several places: the grounding plans
// appear only when it is on, the "Repository entities" binding checkbox is disabled when it is
// off, and the external systems section needs it together with C4 diagrams.
WriteLiteral(@"-3"">
                            <div class=""custom-control custom-checkbox"">
                                <input type=""checkbox""
                                       class=""custom-control-input""
                                       id=""biztalkGenerateRepositoryArtifacts""
                                        ng-model=""generateGallerelRepositoryArtifacts""
                                        ng-change=""onGenerateRepositoryArtifactsChanged()"" />
                                <label class=""custom-control-label"" for=""biztalkGenerateRepositoryArtifacts"">
                                    Generate Gallerel Repository artifacts
                                </label>
                            </div>
                            <div class=""small text-muted mt-1"">
                                Reuse existing Gallerel entities when they already exist; otherwise create the supported repository items for generated nodes.
                            </div>
                        </div>");
// Monitoring switch. It is disabled while agents are loading or when none were found, and a
// warning explains the empty case only after loading has finished. The "Monitoring Resources"
// binding on the Articles step is disabled whenever this switch is off.
WriteLiteral(@"
                    </div>

                    <div class=""card"">
                        <div class=""card-body py-3"">
                            <div class=""custom-control custom-checkbox"">
                                <input type=""checkbox""
                                       class=""custom-control-input""
                                       id=""biztalkAddMonitoring""
                                       ng-model=""addMonitoring""
                                       ng-change=""onAddMonitoringChanged()""
                                       ng-disabled=""loadingBizTalkMonitorAgents || bizTalkMonitorAgents.length === 0"" />
                                <label class=""custom-control-label"" for=""biztalkAddMonitoring"">
                                    Add monitoring
                                </label>
                            </div>
                            <div class=""small text-muted mt-1"">
                                Associate matching existing Monitoring Resour");
WriteLiteral(@"ces to generated services.
                            </div>

                            <div class=""alert alert-warning py-2 mt-3 mb-0"" ng-show=""!loadingBizTalkMonitorAgents && bizTalkMonitorAgents.length === 0"">
                                <i class=""far fa-fw fa-triangle-exclamation""></i>
                                Add monitoring is unavailable because no BizTalk Monitoring Agent could be found.
                            </div>

                            <div class=""alert alert-danger py-2 mt-3 mb-0"" ng-show=""bizTalkMonitorAgentError"">
                                <i class=""far fa-fw fa-circle-exclamation""></i> {{bizTalkMonitorAgentError}}
                            </div>

                            <div class=""mt-3"" ng-show=""loadingBizTalkMonitorAgents"">
                                <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading BizTalk monitoring agents...
                            </div>

                            <div class=""form-group mt-3"" ng-show=");
// The agent picker appears only when monitoring is on and more than one agent exists. Its model is
// a getter/setter function, and the repeat expression stores agent.MonitorAgentId rather than the
// agent object, so the value passed through is the id. With exactly one agent there is no picker:
// a badge names bizTalkMonitorAgents[0], and the confirm summary uses that same entry.
WriteLiteral(@"""addMonitoring && bizTalkMonitorAgents.length > 1"">
                                <label for=""biztalkMonitorAgent"">BizTalk Monitoring Agent</label>
                                <ui-select ng-model=""selectedBizTalkMonitorAgent"" ng-model-options=""{ getterSetter: true }"" theme=""bootstrap"" input-id=""biztalkMonitorAgent"" data-testid=""biztalk-wizard-monitor-agent"">
                                    <ui-select-match placeholder=""-- Select BizTalk Monitoring Agent --"">{{$select.selected.Name}}</ui-select-match>
                                    <ui-select-choices repeat=""agent.MonitorAgentId as agent in bizTalkMonitorAgents | filter: { Name: $select.search } track by agent.MonitorAgentId"">
                                        <span ng-bind-html=""agent.Name | highlightHtmlSafe: $select.search""></span>
                                    </ui-select-choices>
                                </ui-select>
                            </div>

                            <div class=""mt-3"" ng-show=""addMo");
WriteLiteral(@"nitoring && bizTalkMonitorAgents.length === 1 && bizTalkMonitorAgents[0]"">
                                <span class=""badge badge-info"" data-testid=""biztalk-wizard-monitor-agent-selected""><i class=""far fa-fw fa-robot""></i> BizTalk Monitoring Agent: {{bizTalkMonitorAgents[0].Name}}</span>
                            </div>
                        </div>
                    </div>

                    <div class=""card mt-3"">
                        <div class=""card-body py-3"">
                            <div class=""custom-control custom-checkbox"">
                                <input type=""checkbox""
                                       class=""custom-control-input""
                                       id=""biztalkGenerateSnapshotProvenance""
                                       ng-model=""generateSnapshotProvenanceCustomMetadata"" />
                                <label class=""custom-control-label"" for=""biztalkGenerateSnapshotProvenance"">
                                    Generate the Bi");
// Provenance metadata switch. It is a plain model with no change handler, and the confirm step
// reports it only when C4 diagrams are on.
WriteLiteral(@"zTalk Snapshot Provenance Custom Metadata
                                </label>
                            </div>
                            <div class=""small text-muted mt-1"">
                                Attach the machine-readable ""BizTalk Snapshot Provenance"" custom metadata payload on generated diagrams.
                            </div>
                        </div>
                    </div>
                </div>

                <!-- Step: Select BizTalk Applications (drives diagrams only, D29) -->
                <div ng-show=""isStep('application')"">
                    <h6>Select BizTalk Applications</h6>
                    <p class=""text-muted small"">Search and select one or many real BizTalk applications to define the generation scope.</p>

                    <div class=""form-group"">
                        <label for=""biztalkAppSearch"">Search Applications</label>
                        <input type=""text"" class=""form-control"" id=""biztalkAppSearch""
                  ");
// Application step. Each keystroke in the search box calls searchApplications(). The list repeats
// over filteredApplications keyed by app.Name, so two applications with the same name would make
// AngularJS reject the repeat. The "no applications" notice needs loading to be finished, an empty
// list and no error, so it stays separate from the loading and error states above it.
WriteLiteral(@"             placeholder=""Type to search BizTalk applications...""
                               ng-model=""applicationFilter""
                               ng-change=""searchApplications()"" />
                    </div>
                    <div ng-show=""loadingApplications"">
                        <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading applications...
                    </div>
                    <div class=""alert alert-danger"" ng-show=""applicationError"">
                        <i class=""far fa-fw fa-circle-exclamation""></i> {{applicationError}}
                    </div>
                    <div class=""alert alert-danger"" ng-show=""applicationValidationErrors.length > 0"" data-testid=""biztalk-wizard-application-validation"">
                        <i class=""far fa-fw fa-circle-exclamation""></i>
                        <strong>Review the selected BizTalk applications.</strong>
                        <ul class=""mb-0 mt-2 pl-3"">
                            <li ng-repeat=""messag");
// Validation messages are keyed by position, so identical messages can appear more than once
// without a duplicate-key error.
WriteLiteral(@"e in applicationValidationErrors track by $index"">{{message}}</li>
                        </ul>
                    </div>
                    <div class=""alert alert-info"" ng-show=""!loadingApplications && applications.length === 0 && !applicationError"">
                        <i class=""far fa-fw fa-circle-info""></i> <strong>No applications found</strong> in the selected BizTalk environment<span ng-show=""selectedEnvironment""> ({{selectedEnvironment.Name}})</span>.
                        Verify that the BizTalk Management Database contains deployed applications.
                    </div>
                    <p class=""small text-muted mb-1"" ng-show=""filteredApplications.length > 0"" data-testid=""biztalk-wizard-application-legend"">
                        <span class=""badge badge-light"">RP</span> receive ports · <span class=""badge badge-light"">RL</span> receive locations · <span class=""badge badge-light"">O</span> orchestrations · <span class=""badge badge-light"">SPG</span> send port groups · <span clas");
// Each row toggles its own selection, and the active style and the Selected badge both come from
// isApplicationSelected(app). The count badges fall back to 0 with || 0, so a missing count shows
// as "RP: 0" rather than an empty badge.
WriteLiteral(@"s=""badge badge-light"">SP</span> send ports
                    </p>
                    <div class=""list-group"" style=""max-height: 300px; overflow-y: auto;"" ng-show=""filteredApplications.length > 0"">
                        <button type=""button"" class=""list-group-item list-group-item-action""
                                ng-repeat=""app in filteredApplications track by app.Name""
                                ng-class=""{'active': isApplicationSelected(app)}""
                                ng-click=""toggleApplicationSelection(app)"">
                            <div class=""d-flex w-100 justify-content-between"">
                                <h6 class=""mb-1"">{{app.Name}}</h6>
                                <small class=""text-nowrap"">
                                    <span class=""badge badge-success mr-2"" ng-show=""isApplicationSelected(app)"">
                                        <i class=""fa fa-check""></i> Selected
                                    </span>
                              ");
WriteLiteral(@"      <span data-testid=""biztalk-wizard-application-counts"">
                                        <span class=""badge badge-light"" title=""Receive ports"">RP: {{app.ReceivePortCount || 0}}</span>
                                        <span class=""badge badge-light"" title=""Receive locations"">RL: {{app.ReceiveLocationCount || 0}}</span>
                                        <span class=""badge badge-light"" title=""Orchestrations"">O: {{app.OrchestrationCount || 0}}</span>
                                        <span class=""badge badge-light"" title=""Send port groups"">SPG: {{app.SendPortGroupCount || 0}}</span>
                                        <span class=""badge badge-light"" title=""Send ports"">SP: {{app.SendPortCount || 0}}</span>
                                    </span>
                                </small>
                            </div>
                            <p class=""mb-1 small"" ng-show=""app.Description"">{{app.Description}}</p>
                        </button>
             ");
// Selection preview. It appears only once at least one application is selected. Its label,
// summary, scope list and suggested set name all come from controller functions, so it shows what
// the controller will use rather than repeating the raw list. Clear selection empties the list,
// and the card then hides.
WriteLiteral(@"       </div>

                    <div class=""card mt-3"" ng-show=""selectedApplications.length > 0"" data-testid=""biztalk-wizard-selection-preview"">
                        <div class=""card-body py-3"">
                            <div class=""d-flex justify-content-between align-items-start"">
                                <div>
                                    <h6 class=""mb-1"">{{getSelectionModeLabel()}}</h6>
                                    <p class=""mb-2 small text-muted"">{{getSelectionSummaryText()}}</p>
                                </div>
                                <button type=""button"" class=""btn btn-link btn-sm p-0"" ng-click=""clearSelectedApplications()"">
                                    Clear selection
                                </button>
                            </div>
                            <dl class=""row mb-0"">
                                <dt class=""col-sm-4"">Selected scope</dt>
                                <dd class=""col-sm-8"" data-testid=""biztalk");
// The selected-name badges repeat keyed by app.Name, the same key as the list above, so the
// uniqueness rule applies here too.
WriteLiteral(@"-wizard-selection-scope"">{{getSelectionListText()}}</dd>
                                <dt class=""col-sm-4"">Target set preview</dt>
                                <dd class=""col-sm-8"" data-testid=""biztalk-wizard-selection-set-name"">{{getSuggestedSetName()}}</dd>
                            </dl>
                            <div class=""mt-2"">
                                <span class=""badge badge-success mr-2 mb-2""
                                      ng-repeat=""app in selectedApplications track by app.Name"">{{app.Name}}</span>
                            </div>
                        </div>
                    </div>
                </div>

                <!-- Step: Articles (plan section 13.2, #22769) -->
                <div ng-show=""isStep('articles')"" data-testid=""biztalk-wizard-articles-step"">
                    <div class=""d-flex justify-content-between align-items-start"">
                        <h6>Articles</h6>
                        <button type=""button"" class=""btn btn-link");
// Articles step header. The help toggle flips articlesHelp.open, and aria-expanded and the button
// text both read that same flag, so screen readers and the label stay in step with the panel.
WriteLiteral(@" btn-sm p-0"" ng-click=""toggleArticlesHelp()"" aria-expanded=""{{articlesHelp.open}}"" data-testid=""biztalk-wizard-articles-help-toggle"">
                            <i class=""far fa-fw fa-circle-question""></i> {{articlesHelp.open ? 'Hide help' : 'How Articles work'}}
                        </button>
                    </div>
                    <p class=""text-muted small"">Generate documentation from the BizTalk configuration. Nothing is written until you click Generate on the last step; the eye on an Integration Article row shows what the run would write for it.</p>

                    <!-- First-time help: what the Articles are and how this step fills them -->
                    <div class=""card border-info mb-3"" ng-show=""articlesHelp.open"" data-testid=""biztalk-wizard-articles-help"">
                        <div class=""card-body py-3 small"">
                            <p class=""mb-2""><strong>What you get.</strong> Gallerel writes Repository Articles that describe your BizTalk integrations, from fa");
WriteLiteral(@"cts in the BizTalk management database. No AI is involved.</p>
                            <ul class=""pl-3 mb-2"">
                                <li><strong>Integration Article</strong>: one document per business integration, for example <em>INT0042: Orders to ERP</em>. It tells the whole story: where messages enter, which subscription filters route them, which maps transform them, and where they leave.</li>
                                <li><strong>Route</strong>: one path a message can take through BizTalk, from a receive port through a subscription filter to a send port or orchestration. An Integration Article is the set of routes you say belong together.</li>
                                <li><strong>Building Block</strong>: one document per port, orchestration, pipeline or map the routes use. Integration Articles link to them, so a shared artifact is described once.</li>
                                <li><strong>Integration Key</strong>: the integration number many teams put in artifact names");
WriteLiteral(@", such as <code>INT0042</code>. The pattern below finds these numbers and suggests one Article per number.</li>
                            </ul>
                            <p class=""mb-2""><strong>How to fill this step.</strong> Click <em>Accept suggestions</em> to take one Article per Integration Key. Click <em>New Integration Article</em> to choose the routes of an Article yourself. Then click the eye on a row to read its Article and see what the run flags.</p>
                            <p class=""mb-0""><strong>Running again is safe.</strong> A re-run with no BizTalk change writes nothing. Generated sections are replaced; the sections you write yourself are never touched.</p>
                        </div>
                    </div>

                    <div ng-show=""loadingArticleSettings"">
                        <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading the Article generation settings...
                    </div>
                    <div class=""alert alert-danger"" ng-show=""art");
// A settings load error is shown apart from the body. Everything below appears only once
// articleSettings is truthy, so the counters, pattern and profile pickers never render against
// settings that are missing.
WriteLiteral(@"icleSettingsError"" data-testid=""biztalk-wizard-articles-settings-error"">
                        <i class=""far fa-fw fa-circle-exclamation""></i> {{articleSettingsError}}
                    </div>

                    <div ng-show=""articleSettings"">
                        <!-- Run size (D25) -->
                        <div class=""alert py-2"" ng-class=""isOverArticleCap() ? 'alert-danger' : 'alert-info'"" data-testid=""biztalk-wizard-articles-run-size"">
                            <span class=""ng-hide"" ng-show=""isOverArticleCap()""><i class=""far fa-fw fa-triangle-exclamation""></i></span><span class=""ng-hide"" ng-show=""!isOverArticleCap()""><i class=""far fa-fw fa-gauge-high""></i></span>
                            <span data-testid=""biztalk-wizard-articles-counter"">
                                <strong>{{articleCount()}}</strong> of {{maxArticles()}} Articles used
                                <span class=""text-muted"" ng-show=""entryPointArticleCount() > 0 || applicationOverviewCount() > 0"" data-testi");
// The alert turns red when isOverArticleCap() is true. Both icons carry ng-hide in their class, so
// neither shows before AngularJS evaluates ng-show. The breakdown appears only when Entry Point or
// Application Overview Articles are counted, and Building Blocks are shown as "at least" because
// the count is a lower bound the controller reports.
WriteLiteral(@"d=""biztalk-wizard-articles-counter-breakdown"">({{articles.definitions.length}} Integration · {{entryPointArticleCount()}} Entry Point · {{applicationOverviewCount()}} Application Overview)</span>
                                <span ng-show=""referencedArtifactCount() > 0""> · at least {{referencedArtifactCount()}} Building Blocks</span>
                            </span>
                            <span class=""small"" ng-class=""{ 'text-muted': !isOverArticleCap() }""> · limit set by the system parameter <code>BizTalkArticleGenerationMaxPerRun</code></span>
                        </div>

                        <!-- Integration Articles -->
                        <div class=""card mb-3"">
                            <div class=""card-body py-3"">
                                <h6 class=""mb-1"">Integration Articles</h6>
                                <p class=""small text-muted mb-3"">One Article per business integration. Each Article documents the BizTalk routes you put in it.</p>

                  ");
// Integration Key pattern. Each edit calls onIntegrationKeyPatternChanged(), and the placeholder
// shows the default pattern from the loaded settings. The reset button asks the controller to
// restore that default.
WriteLiteral(@"              <div class=""form-group"">
                                    <label for=""biztalkIntegrationKeyPattern"" class=""mb-0"">Integration Key pattern</label>
                                    <small class=""form-text text-muted mt-0 mb-1"">A regular expression that finds the integration number in port and orchestration names. Routes with the same number are suggested as one Article.</small>
                                    <div class=""input-group"">
                                        <input type=""text""
                                               class=""form-control""
                                               id=""biztalkIntegrationKeyPattern""
                                               ng-model=""articles.integrationKeyPattern""
                                               ng-change=""onIntegrationKeyPatternChanged()""
                                               placeholder=""{{articleSettings.DefaultIntegrationKeyPattern}}""
                                               autocomp");
WriteLiteral(@"lete=""off""
                                               data-testid=""biztalk-wizard-integration-key-pattern"" />
                                        <div class=""input-group-append"">
                                            <button type=""button"" class=""btn btn-outline-secondary"" ng-click=""resetIntegrationKeyPattern()"" title=""Use the default pattern"">
                                                <i class=""far fa-fw fa-arrow-rotate-left""></i>
                                            </button>
                                        </div>
                                    </div>
                                    <small class=""form-text"" ng-class=""articles.patternPreview.PatternInvalid ? 'text-danger' : 'text-muted'"" data-testid=""biztalk-wizard-integration-key-preview"">
                                        <span ng-show=""articles.loadingPatternPreview""><i class=""far fa-fw fa-spin fa-code-commit""></i> Matching routes...</span>
                                        <span ng-show=""!a");
// The preview line has three exclusive states: matching, a result, or an invalid pattern. The
// suggestion word is pluralized inline, so SuggestionCount 1 reads "1 suggestion" and 3 reads "3
// suggestions". When the pattern is invalid the text turns red through PatternInvalid. A preview
// request error is shown on its own line, separate from the invalid state.
WriteLiteral(@"rticles.loadingPatternPreview && articles.patternPreview && !articles.patternPreview.PatternInvalid"">
                                            {{articles.patternPreview.MatchedRouteCount}} of {{articles.patternPreview.RouteCount}} routes match &rarr; {{articles.patternPreview.SuggestionCount}} suggestion{{articles.patternPreview.SuggestionCount === 1 ? '' : 's'}}
                                        </span>
                                        <span ng-show=""!articles.loadingPatternPreview && articles.patternPreview.PatternInvalid"">The pattern does not compile; the previous value is kept for suggestions.</span>
                                        <span ng-show=""!articles.loadingPatternPreview && articles.patternPreviewError"" class=""text-danger"">{{articles.patternPreviewError}}</span>
                                    </small>
                                </div>

                                <div class=""d-flex flex-wrap align-items-center mb-2"">
                               ");
// Accept suggestions is enabled only when a preview has finished, exists, compiled and found at
// least one suggestion. For example, a preview with SuggestionCount 0 keeps the button disabled.
// The New Integration Article button needs only the settings to be loaded.
WriteLiteral(@"     <button type=""button"" class=""btn btn-success btn-sm mr-2 mb-2"" ng-click=""defineIntegrationArticle()"" ng-disabled=""!articleSettings"" title=""Open the route picker and choose the BizTalk routes one Article documents together"" data-testid=""biztalk-wizard-define-integration-article"">
                                        <i class=""far fa-fw fa-plus""></i> New Integration Article...
                                    </button>
                                    <button type=""button"" class=""btn btn-info btn-sm mr-2 mb-2"" ng-click=""acceptSuggestions()"" ng-disabled=""articles.loadingPatternPreview || !articles.patternPreview || articles.patternPreview.PatternInvalid || articles.patternPreview.SuggestionCount === 0"" title=""Create one Integration Article for each Integration Key the pattern found"" data-testid=""biztalk-wizard-accept-suggestions"">
                                        <i class=""far fa-fw fa-wand-magic-sparkles""></i> Accept suggestions
                                    </button>
              ");
// Remove all appears only when definitions exist. The accept message shows whatever text the
// controller last set after accepting suggestions.
WriteLiteral(@"                      <button type=""button"" class=""btn btn-link btn-sm mb-2"" ng-show=""articles.definitions.length > 0"" ng-click=""clearIntegrationArticles()"">Remove all</button>
                                </div>
                                <div class=""small text-muted mb-2"" ng-show=""articles.acceptMessage"" data-testid=""biztalk-wizard-accept-message"">{{articles.acceptMessage}}</div>

                                <div class=""alert alert-light py-2 mb-0"" ng-show=""articles.definitions.length === 0"" data-testid=""biztalk-wizard-articles-empty"">
                                    <i class=""far fa-fw fa-circle-info""></i> No Integration Articles defined yet. Accept the suggestions or define your own with New Integration Article.
                                </div>
                                <div class=""table-responsive"" ng-show=""articles.definitions.length > 0"">
                                    <table class=""table table-sm table-hover mb-0"" data-testid=""biztalk-wizard-articles-list"">
  ");
// Each definition produces two table rows through ng-repeat-start and ng-repeat-end. The rows are
// keyed by $index, so previewIndex is a position and refers to whichever definition currently sits
// at that position. The highlighted row is the one whose index equals previewIndex.
WriteLiteral(@"                                      <thead>
                                            <tr>
                                                <th>Title</th>
                                                <th>Integration Key</th>
                                                <th class=""text-right"">Routes</th>
                                                <th>Profile</th>
                                                <th></th>
                                            </tr>
                                        </thead>
                                        <tbody>
                                            <tr ng-repeat-start=""definition in articles.definitions track by $index"" data-testid=""biztalk-wizard-articles-row"" ng-class=""{ 'table-active': articles.previewIndex === $index }"">
                                                <td>
");
// The warning icon's tooltip joins the row's problems with ". ", so ["No routes", "Duplicate key"]
// reads "No routes. Duplicate key".
WriteLiteral(@"                                                    <span class=""text-warning"" ng-show=""definitionHasProblems($index)"" title=""{{definitionProblems($index).join('. ')}}"" data-testid=""biztalk-wizard-articles-row-warning""><i class=""far fa-fw fa-triangle-exclamation""></i></span>
                                                    {{definition.Title}}
");
// The "updates existing" badge and its detail line are both driven by
// definitionExistingText(definition, $index); an empty result hides both. Both start with ng-hide,
// so neither flashes before AngularJS evaluates them.
WriteLiteral(@"                                                    <span class=""badge badge-secondary ml-1 ng-hide"" ng-show=""definitionExistingText(definition, $index)"" title=""{{definitionExistingText(definition, $index)}}"" data-testid=""biztalk-wizard-articles-row-existing"">updates existing</span>
                                                    <div class=""small text-muted ng-hide"" ng-show=""definitionExistingText(definition, $index)"" data-testid=""biztalk-wizard-articles-row-existing-text"">{{definitionExistingText(definition, $index)}}</div>
                                                </td>
                                                <td><code ng-show=""definition.IntegrationKey"" title=""{{definition.IntegrationKeyPattern ? 'Found with the pattern ' + definition.IntegrationKeyPattern : ''}}"">{{definition.IntegrationKey}}</code></td>
                                                <td class=""text-right"">{{definitionRouteCount(definition)}}</td>
                                                <td class=""small te");
// The Profile cell comes from definitionProfileName(definition). Preview is disabled while any
// preview is loading or while canLeaveArticlesStep() is false, so only one preview request runs at
// a time. The spinner replaces the eye icon only on the row whose index is being previewed; other
// rows keep the eye.
WriteLiteral(@"xt-muted"">{{definitionProfileName(definition)}}</td>
                                                <td class=""text-right text-nowrap"">
                                                    <button type=""button"" class=""btn btn-secondary btn-sm"" ng-click=""previewArticle($index)"" ng-disabled=""!canLeaveArticlesStep() || articles.loadingPreview"" title=""Preview this Article: render it below the row without writing anything, and check every row for problems"" data-testid=""biztalk-wizard-articles-row-preview"">
                                                        <span ng-show=""articles.loadingPreview && articles.previewIndex === $index""><i class=""far fa-fw fa-spin fa-code-commit""></i></span>
                                                        <span ng-show=""!(articles.loadingPreview && articles.previewIndex === $index)""><i class=""far fa-fw fa-eye""></i></span>
                                                    </button>
                                                    <button type=""button"" class=""b");
// Edit and Remove pass the definition object, not its index, so they act on that object no matter
// how the rows are ordered or keyed.
WriteLiteral(@"tn btn-primary btn-sm"" ng-click=""editIntegrationArticle(definition)"" title=""Edit""><i class=""far fa-fw fa-pen""></i></button>
                                                    <button type=""button"" class=""btn btn-danger btn-sm"" ng-click=""removeIntegrationArticle(definition)"" title=""Remove""><i class=""far fa-fw fa-trash""></i></button>
                                                </td>
                                            </tr>
                                            <!-- The previewed row opens its problems and its rendered Article right under itself. -->
                                            <tr ng-repeat-end ng-if=""articles.previewIndex === $index && (articles.preview || articles.previewError)"" data-testid=""biztalk-wizard-articles-row-detail"">
                                                <td colspan=""5"" class=""bg-light"">
                                                  <div class=""n-row-detail"">
                                                    <div class=""alert alert-danger py-2");
// Detail row. It is rendered with ng-if only for the previewed position, and only when a preview
// or an error exists, so no empty detail rows sit in the table. colspan 5 matches the five header
// columns; adding a column means raising it. The request error, the row's problems and the finding
// lines are shown together above the sample.
WriteLiteral(@" mb-2"" ng-show=""articles.previewError"">
                                                        <i class=""far fa-fw fa-circle-exclamation""></i> {{articles.previewError}}
                                                    </div>
                                                    <div class=""alert alert-warning py-2 mb-2"" ng-show=""definitionHasProblems($index)"" data-testid=""biztalk-wizard-articles-row-problems"">
                                                        <strong><i class=""far fa-fw fa-triangle-exclamation""></i> This Article has problems</strong>
                                                        <ul class=""mb-0 pl-3 mt-1"">
                                                            <li ng-repeat=""problem in definitionProblems($index) track by $index"">{{problem}}</li>
                                                        </ul>
                                                        <ul class=""mb-0 pl-3 mt-1 small"" ng-show=""definitionFindingLines($index).length > 0"">
               ");
// The finding lines are a separate list from the problems and are shown only when
// definitionFindingLines($index) is not empty.
WriteLiteral(@"                                             <li ng-repeat=""line in definitionFindingLines($index) track by $index"">{{line}}</li>
                                                        </ul>
                                                    </div>
                                                    <div ng-show=""articles.preview.SampleMarkdown"">
                                                        <h6 class=""mb-2"">Sample: {{articles.preview.SampleTitle}}</h6>
                                                        <div class=""border rounded p-3 bg-white"" style=""max-height: 600px; overflow: auto;"" data-testid=""biztalk-wizard-articles-sample"">
                                                            <div ng-if=""articles.previewSampleHtml"" ng-bind-html=""articles.previewSampleHtml""></div>
                                                            <pre class=""mb-0 small"" ng-if=""!articles.previewSampleHtml"">{{articles.preview.SampleMarkdown}}</pre>
                                                 ");
// The sample shows previewSampleHtml through ng-bind-html when it is set, and otherwise the raw
// SampleMarkdown in a pre block. The two ng-if conditions are opposites, so exactly one of them
// renders.
WriteLiteral(@"       </div>
                                                    </div>
                                                  </div>
                                                </td>
                                            </tr>
                                        </tbody>
                                    </table>
                                </div>
                                <div class=""small text-muted mt-2"" ng-show=""articles.definitions.length > 0"">
                                    <i class=""far fa-fw fa-eye""></i> Preview a row to read its Article here. One preview runs everything except the writes and marks every row that has a problem.
                                </div>
                            </div>
                        </div>

                        <!-- Other Articles (G2e, #23016): Entry Point and Application Overview Articles, each with its own application selection (D29) -->
                        <div class=""card mb-3"" data-testid=""biztalk-wizard-");
// Other Articles card. Each kind has a checkbox and an application picker, and each picker is
// disabled while its checkbox is off. An empty picker selection means every application of this
// run, which the placeholder states.
WriteLiteral(@"other-articles"">
                            <div class=""card-body py-3"">
                                <h6 class=""mb-2"" title=""Articles that describe where messages enter BizTalk and what each application contains. They link to the Integration Articles that document each route."">Other Articles <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></h6>
                                <div class=""form-row"">
                                    <div class=""col-12 col-lg-6 form-group mb-lg-0"">
                                        <div class=""custom-control custom-checkbox"">
                                            <input type=""checkbox"" class=""custom-control-input"" id=""biztalkEntryPointArticles"" ng-model=""articles.entryPointArticles"" data-testid=""biztalk-wizard-entry-point-articles"" />
                                            <label class=""custom-control-label"" for=""biztalkEntryPointArticles"" title=""One Article per receive port of the chosen applications: its locations, ever");
// Entry Point picker. Choices come from articleApplications() keyed by app.Name, and
// ui-disable-choice greys out applications with no receive port count, because they would produce
// no Entry Point. The chosen items show their port count in brackets.
WriteLiteral(@"y route that subscribes to it, and the Integration Article that documents each route."">Entry Point Articles (one per receive port) <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                        </div>
                                        <ui-select multiple ng-model=""articles.entryPointApplications"" theme=""bootstrap"" ng-disabled=""!articles.entryPointArticles"" data-testid=""biztalk-wizard-entry-point-applications"">
                                            <ui-select-match placeholder=""All applications of this run"">{{$item.Name}} ({{$item.ReceivePortCount}})</ui-select-match>
                                            <ui-select-choices ui-disable-choice=""!app.ReceivePortCount"" repeat=""app in articleApplications() | filter: { Name: $select.search } track by app.Name"">
                                                <div><span ng-bind-html=""app.Name | highlightHtmlSafe: $select.search""></span> <span class=""text-muted"" ng-show=""app.ReceivePort");
// The receive port count is pluralized inline: a count of 1 reads "1 receive port", and 4 reads "4
// receive ports". When the count is missing or 0, the choice says there is nothing to write.
WriteLiteral(@"Count"">· {{app.ReceivePortCount}} receive port{{app.ReceivePortCount === 1 ? '' : 's'}}</span><span class=""text-muted"" ng-show=""!app.ReceivePortCount"">· no receive ports, no Entry Point to write</span></div>
                                            </ui-select-choices>
                                        </ui-select>
                                        <small class=""form-text text-muted"">Prefilled from the Application step. Empty means the applications of this run: the diagram selection plus the applications the Integration Articles touch. Applications without receive ports get no Entry Point Article.</small>
                                        <small class=""form-text text-warning"" ng-show=""articles.entryPointArticles && entryPointApplicationsWithoutPorts().length > 0"" data-testid=""biztalk-wizard-entry-point-empty-apps"">No receive ports, so no Entry Point Article: {{entryPointApplicationsWithoutPorts().join(', ')}}</small>
                                    </div>
                       ");
// The empty-apps warning appears only when Entry Point Articles are on and the chosen applications
// include some without receive ports. It lists their names joined with ", ".
WriteLiteral(@"             <div class=""col-12 col-lg-6 form-group mb-0"">
                                        <div class=""custom-control custom-checkbox"">
                                            <input type=""checkbox"" class=""custom-control-input"" id=""biztalkApplicationOverviewArticles"" ng-model=""articles.applicationOverviewArticles"" data-testid=""biztalk-wizard-application-overview-articles"" />
                                            <label class=""custom-control-label"" for=""biztalkApplicationOverviewArticles"" title=""One Article per chosen application: artifact counts, a dependency graph of the applications it exchanges messages with, its entry points, the Integration Articles that touch it, and findings such as unused pipelines and maps."">Application Overview Articles (one per application) <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                        </div>
                                        <ui-select multiple ng-model=""articles.applicationOv");
// Application Overview picker. It uses the same source list and key as the Entry Point picker but
// disables no choice, so an application without ports can still get an overview. System
// applications are only labelled, not excluded.
WriteLiteral(@"erviewApplications"" theme=""bootstrap"" ng-disabled=""!articles.applicationOverviewArticles"" data-testid=""biztalk-wizard-application-overview-applications"">
                                            <ui-select-match placeholder=""All applications of this run"">{{$item.Name}}</ui-select-match>
                                            <ui-select-choices repeat=""app in articleApplications() | filter: { Name: $select.search } track by app.Name"">
                                                <div><span ng-bind-html=""app.Name | highlightHtmlSafe: $select.search""></span> <span class=""text-muted"" ng-show=""app.IsSystem"">· system application</span></div>
                                            </ui-select-choices>
                                        </ui-select>
                                        <small class=""form-text text-muted"">Prefilled from the Application step. Empty means the applications of this run.</small>
                                    </div>
                                </div");
// Building Blocks scope switch. It is a plain model with no change handler, and only the later run
// counts show its effect.
WriteLiteral(@">
                            </div>
                        </div>

                        <!-- Building Blocks and Profiles -->
                        <div class=""card mb-3"">
                            <div class=""card-body py-3"">
                                <div class=""custom-control custom-checkbox"">
                                    <input type=""checkbox"" class=""custom-control-input"" id=""biztalkBuildingBlocksForAll"" ng-model=""articles.buildingBlocksForAll"" data-testid=""biztalk-wizard-building-blocks-all"" />
                                    <label class=""custom-control-label"" for=""biztalkBuildingBlocksForAll"" title=""On: a Building Block for every port, orchestration, pipeline and map in the applications of this run. Off: only for the artifacts some Integration Article uses."">Building Blocks for all artifacts in the run's applications <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                </div>
                             ");
// Four profile pickers follow, each fed by its own controller function and keyed by
// profile.ArticleId, so two profiles sharing an ArticleId would be rejected by the repeat. The
// Shipped badge marks profiles with IsShipped set.
WriteLiteral(@"   <div class=""small text-muted mt-1 mb-3"">Off: a Building Block is generated only for the ports, orchestrations, pipelines and maps some Article uses.</div>

                                <div class=""form-row"">
                                    <div class=""col-12 col-lg-6 form-group mb-lg-0"">
                                        <div class=""form-label"" title=""The Document Profile that decides the sections of each Integration Article."">Integration Article profile <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></div>
                                        <ui-select ng-model=""articles.integrationProfile"" theme=""bootstrap"" data-testid=""biztalk-wizard-integration-profile"">
                                            <ui-select-match placeholder=""-- Select Document Profile --"">{{$select.selected.Title}}</ui-select-match>
                                            <ui-select-choices repeat=""profile in integrationProfiles() | filter: { Title: $select.search } track by prof");
WriteLiteral(@"ile.ArticleId"">
                                                <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"" ng-show=""profile.IsShipped"">Shipped</sup></div>
                                                <div><span ng-bind-html=""profile.Title | highlightHtmlSafe: $select.search""></span></div>
                                            </ui-select-choices>
                                        </ui-select>
                                    </div>
                                    <div class=""col-12 col-lg-6 form-group mb-0"">
                                        <div class=""form-label"" title=""The Document Profile that decides the sections of each Building Block."">Building Block profile <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></div>
                                        <ui-select ng-model=""articles.buildingBlockProfile"" theme=""bootstrap"" data-testid=""biztalk-wizard-building-block-profile"">
             ");
WriteLiteral(@"                               <ui-select-match placeholder=""-- Select Document Profile --"">{{$select.selected.Title}}</ui-select-match>
                                            <ui-select-choices repeat=""profile in buildingBlockProfiles() | filter: { Title: $select.search } track by profile.ArticleId"">
                                                <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"" ng-show=""profile.IsShipped"">Shipped</sup></div>
                                                <div><span ng-bind-html=""profile.Title | highlightHtmlSafe: $select.search""></span></div>
                                            </ui-select-choices>
                                        </ui-select>
                                    </div>
                                </div>
                                <div class=""form-row mt-2"">
                                    <div class=""col-12 col-lg-6 form-group mb-lg-0"">
                            ");
// The Entry Point and Application Overview profile pickers are disabled while their Article kinds
// are off, matching the application pickers above.
WriteLiteral(@"            <div class=""form-label"" title=""The Document Profile that decides the sections of each Entry Point Article."">Entry Point Article profile <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></div>
                                        <ui-select ng-model=""articles.entryPointProfile"" theme=""bootstrap"" ng-disabled=""!articles.entryPointArticles"" data-testid=""biztalk-wizard-entry-point-profile"">
                                            <ui-select-match placeholder=""-- Select Document Profile --"">{{$select.selected.Title}}</ui-select-match>
                                            <ui-select-choices repeat=""profile in entryPointProfiles() | filter: { Title: $select.search } track by profile.ArticleId"">
                                                <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"" ng-show=""profile.IsShipped"">Shipped</sup></div>
                                                <div><span ng-bind-html=""prof");
WriteLiteral(@"ile.Title | highlightHtmlSafe: $select.search""></span></div>
                                            </ui-select-choices>
                                        </ui-select>
                                    </div>
                                    <div class=""col-12 col-lg-6 form-group mb-0"">
                                        <div class=""form-label"" title=""The Document Profile that decides the sections of each Application Overview."">Application Overview profile <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></div>
                                        <ui-select ng-model=""articles.applicationOverviewProfile"" theme=""bootstrap"" ng-disabled=""!articles.applicationOverviewArticles"" data-testid=""biztalk-wizard-application-overview-profile"">
                                            <ui-select-match placeholder=""-- Select Document Profile --"">{{$select.selected.Title}}</ui-select-match>
                                            <ui-select-choices repeat=""profi");
WriteLiteral(@"le in applicationOverviewProfiles() | filter: { Title: $select.search } track by profile.ArticleId"">
                                                <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"" ng-show=""profile.IsShipped"">Shipped</sup></div>
                                                <div><span ng-bind-html=""profile.Title | highlightHtmlSafe: $select.search""></span></div>
                                            </ui-select-choices>
                                        </ui-select>
                                    </div>
                                </div>
                                <small class=""form-text text-muted"">A Document Profile decides which sections an Article has. Only profiles that hold every section the generator writes are listed.</small>
                            </div>
                        </div>

                        <!-- Binding -->
                        <div class=""card mb-3"">
                ");
// Binding card. The three bindingSwitch models are getter/setter functions, so the controller
// decides the value each read returns. Each checkbox is disabled when its source feature is off:
// C4 nodes need diagrams, Monitoring Resources need monitoring, and Repository entities need the
// repository artifacts switch. The hint below each one comes from a function, and an empty result
// hides it.
WriteLiteral(@"            <div class=""card-body py-3"">
                                <h6 class=""mb-2"" title=""Where the generated Articles are linked, so readers reach them from the things they describe."">Binding <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></h6>
                                <div class=""custom-control custom-checkbox"">
                                    <input type=""checkbox"" class=""custom-control-input"" id=""biztalkBindC4Nodes"" ng-model=""bindingSwitch.c4Nodes"" ng-model-options=""{ getterSetter: true }"" ng-disabled=""!generateC4Diagrams"" data-testid=""biztalk-wizard-bind-c4-nodes"" />
                                    <label class=""custom-control-label"" for=""biztalkBindC4Nodes"" title=""Link each Article to the C4 diagram nodes it describes: the subscriber and receive port nodes in the diagram set this run creates. The Article then opens from those nodes."">C4 nodes (the subscriber and receive port nodes of this run's diagram set) <i class=""far fa-fw fa-circle-question text-");
WriteLiteral(@"muted"" aria-hidden=""true""></i></label>
                                </div>
                                <div class=""small text-muted mb-2"" ng-show=""bindC4NodesDisabledHint()"" data-testid=""biztalk-wizard-bind-c4-nodes-hint"">{{bindC4NodesDisabledHint()}}</div>

                                <div class=""custom-control custom-checkbox"">
                                    <input type=""checkbox"" class=""custom-control-input"" id=""biztalkBindMonitoring"" ng-model=""bindingSwitch.monitoringResources"" ng-model-options=""{ getterSetter: true }"" ng-disabled=""!addMonitoring"" data-testid=""biztalk-wizard-bind-monitoring"" />
                                    <label class=""custom-control-label"" for=""biztalkBindMonitoring"" title=""Link each Article to the Monitoring Resources of the ports it describes, so operators find the documentation from Monitor Views. Uses the Services that Add monitoring creates."">Monitoring Resources (via the Services the wizard binds) <i class=""far fa-fw fa-circle-question text-muted"" aria");
WriteLiteral(@"-hidden=""true""></i></label>
                                </div>
                                <div class=""small text-muted mb-2"" ng-show=""bindMonitoringDisabledHint()"" data-testid=""biztalk-wizard-bind-monitoring-hint"">{{bindMonitoringDisabledHint()}}</div>

                                <div class=""custom-control custom-checkbox"">
                                    <input type=""checkbox"" class=""custom-control-input"" id=""biztalkBindRepository"" ng-model=""bindingSwitch.repositoryEntities"" ng-model-options=""{ getterSetter: true }"" ng-disabled=""!generateGallerelRepositoryArtifacts"" data-testid=""biztalk-wizard-bind-repository"" />
                                    <label class=""custom-control-label"" for=""biztalkBindRepository"" title=""Link each Article to Repository entities: one Integration per Integration Article, plus the Services, Message Types and System the wizard creates. The Article then shows on their pages."">Repository entities: one Integration per Article, Services, Message Types, System <i");
// End Points binding is a plain boolean with no disabled condition, because it depends on none of
// the other switches.
WriteLiteral(@" class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                </div>
                                <div class=""small text-muted mb-2"" ng-show=""bindRepositoryDisabledHint()"" data-testid=""biztalk-wizard-bind-repository-hint"">{{bindRepositoryDisabledHint()}}</div>

                                <div class=""custom-control custom-checkbox"">
                                    <input type=""checkbox"" class=""custom-control-input"" id=""biztalkBindEndPoints"" ng-model=""articles.bindEndPoints"" data-testid=""biztalk-wizard-bind-end-points"" />
                                    <label class=""custom-control-label"" for=""biztalkBindEndPoints"" title=""Link each document to the Log Agent's End Points, the BizTalk ports the Logging Service keeps in sync: an Integration Article to the receive and send ports of its routes, an Entry Point to its receive port, a port or orchestration Building Block to its own. The documents then show on the End Point pages and in the End Poi");
WriteLiteral(@"nts list. Needs nothing else."">End Points (the Log Agent's receive and send ports, incl. the logical ports of orchestrations) <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                </div>
                            </div>
                        </div>

                        <!-- On existing Articles, Tags -->
                        <div class=""card mb-3"">
                            <div class=""card-body py-3"">
                                <div class=""form-row"">
                                    <div class=""col-12 col-lg-6"">
                                        <div class=""form-label"" title=""What a run does with Articles it generated before."">On existing Articles <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></div>
                                        <div class=""custom-control custom-radio"">
                                            <input type=""radio"" class=""custom-control-input"" id=""biztalk");
// Existing-mode radios. Both share the name biztalkExistingMode and write the string "Update" or
// "CreateMissing" to articles.existingMode, so the controller compares those exact strings.
WriteLiteral(@"ExistingUpdate"" name=""biztalkExistingMode"" value=""Update"" ng-model=""articles.existingMode"" data-testid=""biztalk-wizard-existing-update"" />
                                            <label class=""custom-control-label"" for=""biztalkExistingUpdate"" title=""A re-run refreshes the generated sections of Articles that already exist. When BizTalk has not changed, nothing is written."">Update generated parts <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                        </div>
                                        <div class=""custom-control custom-radio"">
                                            <input type=""radio"" class=""custom-control-input"" id=""biztalkExistingCreateMissing"" name=""biztalkExistingMode"" value=""CreateMissing"" ng-model=""articles.existingMode"" data-testid=""biztalk-wizard-existing-create-missing"" />
                                            <label class=""custom-control-label"" for=""biztalkExisting");
WriteLiteral(@"CreateMissing"" title=""Only Articles that do not exist yet are written. Existing Articles keep their generated sections as they are, even when BizTalk changed."">Create missing only <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                        </div>
                                        <small class=""form-text text-muted"">Your own sections are never overwritten in either mode.</small>
                                    </div>
                                    <div class=""col-12 col-lg-6 mt-3 mt-lg-0"">
                                        <div class=""form-label"" title=""Every generated Article gets these tags, so you can find and filter them in the Repository."">Tags <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></div>
                                        <ui-select multiple tagging=""selectDirectorArticleTags.tagTransform"" tagging-label=""(new)"" ng-model=""articles.tags"" theme=""bootstrap"" spinner-enabled=""true"" spinner-class=""far fa-spin fa-code-comm");
// Tag picker with tagging. New text is turned into a tag through
// selectDirectorArticleTags.tagTransform. Searches call load after a 200 ms delay, and scrolling
// to the end calls loadMore. Choices are keyed by $index, so tags with the same name do not break
// the repeat.
WriteLiteral(@"it ui-select-spin"" data-testid=""biztalk-wizard-article-tags"">
                                            <ui-select-match placeholder=""Add tags"">{{$item.Name}}</ui-select-match>
                                            <ui-select-choices repeat=""item in selectDirectorArticleTags.values track by $index"" refresh=""selectDirectorArticleTags.load($select)"" refresh-delay=""200"" data-when-scrolled=""selectDirectorArticleTags.loadMore()"">
                                                <div><span ng-bind-html=""item.Name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span></div>
                                            </ui-select-choices>
                                        </ui-select>
                                        <small class=""form-text text-muted"">Added to every generated document.</small>
                                    </div>
                                </div>
                            </div>
                        </div>

                        <!-");
// The Advanced header flips articles.showAdvanced inline, and both the chevron and the body read
// that flag. The section starts collapsed unless the controller sets the flag.
WriteLiteral(@"- Advanced (collapsed) -->
                        <div class=""card mb-3"">
                            <div class=""card-header clickable py-2"" ng-click=""articles.showAdvanced = !articles.showAdvanced"" style=""cursor: pointer;"" data-testid=""biztalk-wizard-articles-advanced-toggle"">
                                <div class=""d-flex justify-content-between align-items-center"">
                                    <h6 class=""mb-0"">Advanced</h6>
                                    <span ng-show=""articles.showAdvanced"" data-testid=""biztalk-wizard-articles-advanced-open""><i class=""fas fa-fw fa-chevron-down""></i></span>
                                    <span ng-show=""!articles.showAdvanced""><i class=""fas fa-fw fa-chevron-right""></i></span>
                                </div>
                            </div>
                            <div class=""card-body py-3"" ng-show=""articles.showAdvanced"" data-testid=""biztalk-wizard-articles-advanced"">
                                <p class=""small text-muted m");
WriteLiteral(@"b-2"" data-testid=""biztalk-wizard-runtime-state-note"">Articles document the design: every port, location and orchestration is included whether it is started, stopped, enabled or disabled, and its state is not written, so stopping a port never changes an Article. Monitoring shows the live state.</p>
                                <div class=""custom-control custom-checkbox"">
                                    <input type=""checkbox"" class=""custom-control-input"" id=""biztalkFollowLoopbacks"" ng-model=""articles.followTransportLoopbacks"" />
                                    <label class=""custom-control-label"" for=""biztalkFollowLoopbacks"" title=""When a send port writes to an address that a receive location of this group reads, such as the same folder or queue, treat both as one continuing route. Matching is by address, so it can guess wrong."">Follow transport loopbacks (heuristic) <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                </div>
         ");
// Pipeline stage listing and per-instance configuration are independent plain booleans. Neither is
// disabled by any other switch.
WriteLiteral(@"                       <div class=""custom-control custom-checkbox"">
                                    <input type=""checkbox"" class=""custom-control-input"" id=""biztalkPipelineStages"" ng-model=""articles.includePipelineStages"" />
                                    <label class=""custom-control-label"" for=""biztalkPipelineStages"" title=""List the stages of each pipeline and the components in them, in the pipeline&#x27;s Building Block."">Pipeline stages and components <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                </div>
                                <div class=""custom-control custom-checkbox"">
                                    <input type=""checkbox"" class=""custom-control-input"" id=""biztalkPipelineConfiguration"" ng-model=""articles.includePipelineConfiguration"" />
                                    <label class=""custom-control-label"" for=""biztalkPipelineConfiguration"" title=""Show the pipeline component settings each port overrides. Values");
WriteLiteral(@" that look like passwords, keys, tokens or connection strings show [REDACTED]; their names stay."">Per-instance pipeline configuration (redacted) <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                </div>
                                <small class=""form-text text-muted"" data-testid=""biztalk-wizard-redaction-note"">A value is masked when its setting name contains password, pwd, secret, key, token, sas, credential or connectionstring, or the word for password in Swedish, Norwegian, Danish, Finnish, Icelandic or German. Secrets inside connection strings, URLs (credentials, SAS signatures, keys in the query string), Authorization and key headers, and long key-like tokens, are masked too. The name stays visible; only the value shows [REDACTED].</small>
                            </div>
                        </div>

                        <!-- Orchestration design (D28, G6 #22773; #24979): drawn from the ODX the management database stores; onl");
WriteLiteral(@"y the designer image needs the BizTalk Monitoring Agent -->
                        <div class=""card mb-3"" data-testid=""biztalk-wizard-orchestration-design"">
                            <div class=""card-body py-3"">
                                <h6 class=""mb-2"" title=""The shapes inside each orchestration (receive, decide, loop, scope, send) come from its designer model (ODX), which the BizTalk management database stores with the assembly. They are drawn into the orchestration's Building Block."">Orchestration design <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></h6>
                                <div class=""custom-control custom-radio custom-control-inline"">
                                    <input type=""radio"" class=""custom-control-input"" id=""biztalkOrchestrationDesignNone"" name=""biztalkOrchestrationDesign"" value=""None"" ng-model=""articles.orchestrationDesign"" data-testid=""biztalk-wizard-orchestration-design-none"" />
                                    <label class=""cus");
// Orchestration design radios write "None", "Odx" or "OdxAndImage" to
// articles.orchestrationDesign. The controller has to compare against these exact strings.
WriteLiteral(@"tom-control-label"" for=""biztalkOrchestrationDesignNone"" title=""No design section is drawn. A design drawn earlier is left as it is."">None <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                </div>
                                <div class=""custom-control custom-radio custom-control-inline"">
                                    <input type=""radio"" class=""custom-control-input"" id=""biztalkOrchestrationDesignOdx"" name=""biztalkOrchestrationDesign"" value=""Odx"" ng-model=""articles.orchestrationDesign"" data-testid=""biztalk-wizard-orchestration-design-odx"" />
                                    <label class=""custom-control-label"" for=""biztalkOrchestrationDesignOdx"" title=""Draw the shapes of each orchestration as a Mermaid diagram from its ODX. No BizTalk Monitoring Agent is needed. Only a changed ODX is drawn again."">ODX as Mermaid <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                </div>");
// orchestrationDesignImageDisabledHint() does two jobs. A non-empty string both disables the image
// option and shows as the hint text below it, so one function keeps the reason and the disabled
// state in agreement.
WriteLiteral(@"
                                <div class=""custom-control custom-radio custom-control-inline"">
                                    <input type=""radio"" class=""custom-control-input"" id=""biztalkOrchestrationDesignOdxAndImage"" name=""biztalkOrchestrationDesign"" value=""OdxAndImage"" ng-model=""articles.orchestrationDesign"" ng-disabled=""orchestrationDesignImageDisabledHint()"" data-testid=""biztalk-wizard-orchestration-design-odx-image"" />
                                    <label class=""custom-control-label"" for=""biztalkOrchestrationDesignOdxAndImage"" title=""Also store the designer image of each orchestration as a Gallerel Image and link it from the Building Block. The BizTalk Monitoring Agent renders it on the BizTalk server."">ODX as Mermaid and designer image <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></label>
                                </div>
                                <small class=""form-text text-muted"">Images are rendered on the BizTalk server and take time; they are");
// Run preview card. It appears only after some row's preview has produced articles.preview. The
// breakdown derives the Integration count by subtraction: Articles 12, Entry Points 3 and
// Application Overviews 2 read "7 Integration". The maximum prefers the value returned with the
// preview and falls back to maxArticles() when that value is missing or 0.
WriteLiteral(@" fetched only for orchestrations whose design changed.</small>
                                <div class=""small text-muted mt-1"" ng-show=""orchestrationDesignImageDisabledHint()"" data-testid=""biztalk-wizard-orchestration-design-hint"">{{orchestrationDesignImageDisabledHint()}}</div>
                            </div>
                        </div>

                        <!-- Run preview: the counts and warnings of the whole run, filled by the Preview of any Integration Article row. -->
                        <div class=""card"" ng-show=""articles.preview"" data-testid=""biztalk-wizard-articles-preview"">
                            <div class=""card-body py-3"" data-testid=""biztalk-wizard-articles-preview-result"">
                                <h6 class=""mb-2"" title=""What the whole run would produce, counted when you previewed a row. Nothing has been written."">Run preview <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></h6>
                                <dl class=""row mb-0"">
                                    <dt class=""col-sm-4"" title=""Integration Articles this run would write, against the per-run cap."">Articles <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></dt>
                                    <dd class=""col-sm-8"">{{articles.preview.Counts.Articles}} of max {{articles.preview.MaxArticlesPerRun || maxArticles()}}<span class=""text-muted"" ng-show=""articles.preview.Counts.EntryPoints > 0 || articles.preview.Counts.ApplicationOverviews > 0""> ({{articles.preview.Counts.Articles - articles.preview.Counts.EntryPoints - articles.preview.Counts.ApplicationOverviews}} Integration · {{articles.preview.Counts.EntryPoints}} Entry Point · {{articles.preview.Counts.ApplicationOverviews}} Application Overview)</span></dd>
                                    <dt class=""col-sm-4"" title=""Port, orchestration, pipeline and map documents the Integration Articles link to."">Building Blocks <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></dt");
// An empty ApplicationsTouched list joins to an empty string, which is falsy, so the cell shows a
// dash.
WriteLiteral(@">
                                    <dd class=""col-sm-8"">{{articles.preview.Counts.BuildingBlocks}}</dd>
                                    <dt class=""col-sm-4"" title=""BizTalk applications the chosen routes pass through. They are listed on the Grounding step."">Applications touched <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></dt>
                                    <dd class=""col-sm-8"">{{articles.preview.ApplicationsTouched.join(', ') || '—'}}</dd>
                                    <dt class=""col-sm-4"" title=""Values hidden in the documents because they look like secrets, such as passwords or keys in adapter settings."">Masked values <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></dt>
                                    <dd class=""col-sm-8"">{{articles.preview.Counts.MaskedValues}} <span class=""text-muted"" ng-show=""articles.preview.SensitiveFindings.length > 0"">({{articles.preview.SensitiveFindings.length}} sensitive data findings)</span></dd>
");
// Masked values show their count, and the sensitive-findings count appears only when that list is
// not empty. Findings and warnings follow, and the warnings list is keyed by $index, so repeated
// warning text is allowed.
WriteLiteral(@"                                    <dt class=""col-sm-4"" title=""Configuration issues noticed while documenting, such as a filter that names a receive port that does not exist."">Findings <i class=""far fa-fw fa-circle-question text-muted"" aria-hidden=""true""></i></dt>
                                    <dd class=""col-sm-8"">{{articles.preview.Counts.Findings}}</dd>
                                </dl>
                                <div class=""alert alert-warning py-2 mt-2 mb-0"" ng-show=""articles.preview.Warnings.length > 0"">
                                    <ul class=""mb-0 pl-3""><li ng-repeat=""warning in articles.preview.Warnings track by $index"">{{warning}}</li></ul>
                                </div>
                            </div>
                        </div>

                        <div class=""alert alert-warning mt-3 mb-0"" ng-show=""articlesStepHint()"" data-testid=""biztalk-wizard-articles-hint"">
                            <i class=""far fa-fw fa-triangle-exclamation""></i> {{articles");
// articlesStepHint() is both the condition and the text, so an empty string hides the alert. Then
// the Grounding step begins: an info note replaces the whole grounding body while the repository
// artifacts switch is off, which is why the step can be passed without any choices.
WriteLiteral(@"StepHint()}}
                        </div>
                    </div>
                </div>

                <!-- Step: Entity Grounding (Application or System) -->
                <div ng-show=""isStep('grounding')"">
                    <h6>Grounding <span class=""badge badge-secondary"">Optional</span></h6>
                    <p class=""text-muted small"">One Gallerel System per BizTalk application: the applications picked for diagrams plus every application the defined Articles' routes touch. Each row shows what the run does with it; open a row only to choose another System or another name.</p>

                    <div class=""alert alert-info"" ng-show=""!generateGallerelRepositoryArtifacts"">
                        <i class=""far fa-fw fa-circle-info""></i>
                        Grounding is skipped because <strong>Generate Gallerel Repository artifacts</strong> is off.
                        You can continue without selecting scope targets.
                    </div>

                    <d");
// Grounding plans, one card per plan keyed by BizTalkApplicationName, so two plans for the same
// application would be rejected by the repeat. Each card is a Bootstrap collapse whose heading and
// body ids are built from $index. Because data-parent names the accordion, opening one card closes
// the others.
WriteLiteral(@"iv ng-show=""generateGallerelRepositoryArtifacts"">
                        <div class=""alert alert-info py-2"" ng-show=""loadingApplicationGrounding"">
                            <i class=""far fa-fw fa-spin fa-code-commit""></i> Resolving suggested Systems for selected BizTalk applications...
                        </div>

                        <div class=""accordion"" id=""biztalkGroundingAccordion"" data-testid=""biztalk-wizard-grounding-accordion"">
                            <div class=""card mb-3"" ng-repeat=""plan in applicationGroundingPlans track by plan.BizTalkApplicationName"" data-testid=""biztalk-wizard-grounding-plan"">
                                <div class=""card-header clickable py-2 collapsed""
                                     id=""biztalkGroundingHeading{{$index}}""
                                     data-toggle=""collapse""
                                     data-target=""#biztalkGroundingCollapse{{$index}}""
                                     aria-expanded=""false""
                   ");
WriteLiteral(@"                  aria-controls=""biztalkGroundingCollapse{{$index}}""
                                     style=""cursor: pointer;""
                                     data-testid=""biztalk-wizard-grounding-plan-header"">
                                    <div class=""d-flex justify-content-between align-items-start"">
                                        <div>
                                            <h6 class=""mb-1"">{{plan.BizTalkApplicationName}}</h6>
                                            <p class=""mb-0 small"" ng-class=""getGroundingPlanMode(plan) === 'Unresolved' ? 'text-danger' : 'text-muted'"" data-testid=""biztalk-wizard-grounding-plan-status"">{{getGroundingPlanStatus(plan)}}</p>
                                        </div>
                                        <div class=""ml-2 d-flex align-items-center"">
                                            <div class=""accordion-icon mr-2"" aria-hidden=""true"">
                                                <i class=""accordion-close fas fa-f");
// The status badge and the status text both come from getGroundingPlanMode(plan), which returns
// "Existing", "Create" or "Unresolved". Only "Unresolved" turns the status line red. A mode
// outside these three values shows no badge.
WriteLiteral(@"w fa-chevron-right""></i>
                                                <i class=""accordion-open fas fa-fw fa-chevron-down""></i>
                                            </div>
                                            <span class=""badge badge-success"" ng-show=""getGroundingPlanMode(plan) === 'Existing'"">Existing</span>
                                            <span class=""badge badge-warning"" ng-show=""getGroundingPlanMode(plan) === 'Create'"">New on generate</span>
                                            <span class=""badge badge-danger"" ng-show=""getGroundingPlanMode(plan) === 'Unresolved'"">Not resolved</span>
                                        </div>
                                    </div>
                                </div>

                                <div id=""biztalkGroundingCollapse{{$index}}""
                                     class=""collapse""
                                     aria-labelledby=""biztalkGroundingHeading{{$index}}""
                                ");
// The view link starts with ng-hide and appears only when the plan has a selected SystemId.
// ng-href keeps the browser from following a link that still holds an unresolved expression.
WriteLiteral(@"     data-parent=""#biztalkGroundingAccordion"">
                                    <div class=""card-body py-3"">
                                        <div class=""form-group mb-2"">
                                            <div class=""d-flex align-items-center"">
                                                <div class=""form-label flex-grow-1"">Existing Gallerel System</div>
                                                <a class=""item-link ml-1 ng-hide"" ng-show=""plan.SelectedSystem.SystemId"" ng-href=""");
            // Writes the base System route built at the top of ExecuteAsync. Razor's Write
            // HTML-encodes strings, so the value is safe inside the attribute quotes.
            Write(systemRoute);
WriteLiteral("/{{plan.SelectedSystem.SystemId}}\" target=\"_blank\" title=\"Open the System (new tab)\" aria-label=\"Open the System\" data-testid=\"biztalk-wizard-grounding-system-view\"><i class=\"far fa-fw fa-eye\"></i></a>\r\n");
            // Users without the System permission get no Edit link here; the view link above is
            // still written for them.
            if (canModifySystems)
            {
// The Edit link uses the same base route with "/Edit" after the id, for example base + "/42/Edit"
// for SystemId 42. It opens in a new tab, so the wizard state is kept.
WriteLiteral("                                                    <a class=\"item-link ml-1 ng-hide\" ng-show=\"plan.SelectedSystem.SystemId\" ng-href=\"");
            Write(systemRoute);
WriteLiteral("/{{plan.SelectedSystem.SystemId}}/Edit\" target=\"_blank\" title=\"Edit the System (new tab)\" aria-label=\"Edit the System\" data-testid=\"biztalk-wizard-grounding-system-edit\"><i class=\"far fa-fw fa-pen\"></i></a>\r\n");
            }
// System picker for the plan. Every grounding picker shares selectDirectorScopeSystems as its
// choice list, so a search in one reloads the list the others show. reloadSystemsOnOpen runs
// whenever a picker opens or closes, and on-select lets the controller react to the chosen System.
WriteLiteral(@"                                            </div>
                                            <ui-select ng-model=""plan.SelectedSystem""
                                                       on-select=""onGroundingSystemSelected(plan)""
                                                       uis-open-close=""reloadSystemsOnOpen(isOpen, $select)""
                                                       theme=""bootstrap""
                                                       spinner-enabled=""true""
                                                       spinner-class=""far fa-spin fa-code-commit ui-select-spin"">
                                                <ui-select-match placeholder=""-- Select existing system (optional) --"" allow-clear=""true"">{{$select.selected.Name}}</ui-select-match>
                                                <ui-select-choices repeat=""item in selectDirectorScopeSystems.values track by item.SystemId""
                                           ");
// Choices are keyed by SystemId and loaded in pages: a search calls load after 200 ms, and
// scrolling to the end calls loadMore.
WriteLiteral(@"                        refresh=""selectDirectorScopeSystems.load($select)""
                                                                   refresh-delay=""200""
                                                                   data-when-scrolled=""selectDirectorScopeSystems.loadMore()"">
                                                    <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.SystemId}}</sup></div>
                                                    <div>
                                                        <span ng-bind-html=""item.Name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                                                    </div>
                                                </ui-select-choices>
");
            // The quick-add block is emitted only for users who may change Systems. Others see no
            // way to create a System from an empty search.
            if (canModifySystems)
            {
// The quick-add entry passes $select, so the controller can read the typed search text, along with
// the target plan and the kind "application". The same handler is called with "group" and "party"
// further down, so the kind string tells it which target it got.
WriteLiteral(@"                                                    <ui-select-no-choice class=""d-none"" data-testid=""biztalk-wizard-grounding-system-quick-add"">
                                                        <span class=""description small quick-add"">System does not exist. Click quick add to add <strong>{{$select.search}}</strong> as a new System</span>
                                                        <button type=""button"" ng-click=""quickAddGroundingSystem($select, plan, 'application')"" class=""float-right btn btn-success""><i class=""fas fa-plus""></i> Quick Add System</button>
                                                    </ui-select-no-choice>
");
            }
// The create-if-missing checkbox and the name field appear only while no System with an id is
// selected. The name field is disabled until the checkbox is ticked. Each id carries $index, so a
// label only toggles the checkbox of its own plan.
WriteLiteral(@"                                            </ui-select>
                                        </div>

                                        <div class=""custom-control custom-checkbox mb-2"" ng-show=""!plan.SelectedSystem || !plan.SelectedSystem.SystemId"">
                                            <input class=""custom-control-input""
                                                   type=""checkbox""
                                                   id=""biztalkGroundingCreateMissing{{$index}}""
                                                   ng-model=""plan.CreateIfMissing"" />
                                            <label class=""custom-control-label"" for=""biztalkGroundingCreateMissing{{$index}}"">
                                                Create System on generate
                                            </label>
                                        </div>

                                        <div class=""form-group mb-0"" ng-show=""!plan.SelectedSystem || !plan.SelectedSyste");
// The "Suggested" hint compares the trimmed name with ProposedSystemName, and || '' turns a null
// name into an empty string. For example " Orders " trims to "Orders", which equals a proposal of
// "Orders", so the hint hides; "Orders2" shows it.
WriteLiteral(@"m.SystemId"">
                                            <label for=""biztalkGroundingCreateName{{$index}}"">System name</label>
                                            <input type=""text""
                                                   class=""form-control""
                                                   id=""biztalkGroundingCreateName{{$index}}""
                                                   ng-model=""plan.SystemNameForCreate""
                                                   ng-disabled=""!plan.CreateIfMissing""
                                                   placeholder=""Enter System name"" />
                                            <small class=""form-text text-muted"" ng-show=""(plan.SystemNameForCreate || '').trim() !== plan.ProposedSystemName"">Suggested: {{plan.ProposedSystemName}}</small>
                                        </div>
                                    </div>
                                </div>
                            </div>
                        </d");
// The incomplete-grounding warning reads isApplicationGroundingComplete(). It sits inside the
// block shown only when repository artifacts are on, so it never appears when grounding is
// skipped.
WriteLiteral(@"iv>

                        <div class=""alert alert-warning mt-2 mb-0"" ng-show=""!isApplicationGroundingComplete()"">
                            <i class=""far fa-fw fa-triangle-exclamation""></i>
                            Open the rows marked <strong>Not resolved</strong> and choose a System or create one, or turn off Generate Gallerel Repository artifacts on the Options step.
                        </div>
                    </div>

                    <!-- External parties (#23032): the systems on the other side of the receive locations and send ports -->
                    <div ng-show=""generateGallerelRepositoryArtifacts && generateC4Diagrams"" data-testid=""biztalk-wizard-external-parties"">
                        <hr class=""my-4"" />

                        <h6>External Systems <span class=""badge badge-secondary"">Optional</span></h6>
                        <p class=""text-muted small"">One row per folder, queue host, namespace or server the selected applications exchange messages with, deri");
// The external parties section needs both repository artifacts and C4 diagrams, because it binds
// parties that only the diagrams draw. Loading and error states come first.
WriteLiteral(@"ved from the port addresses. Bind a row to an existing System, create a System for it, or leave it unbound: an unbound party is drawn on the Context diagram only (the Container diagram shows grounded parties), and no System is created for it. Nothing is ever named after a port.</p>

                        <div class=""alert alert-info py-2"" ng-show=""loadingExternalParties"" data-testid=""biztalk-wizard-external-parties-loading"">
                            <i class=""far fa-fw fa-spin fa-code-commit""></i> Resolving the external parties of the selected BizTalk applications...
                        </div>

                        <div class=""alert alert-warning py-2"" ng-show=""externalPartyError"" data-testid=""biztalk-wizard-external-parties-error"">
                            <i class=""far fa-fw fa-triangle-exclamation""></i> {{externalPartyError}}
                        </div>

                        <div class=""text-muted small"" ng-show=""!loadingExternalParties && !externalPartyError && externalParty");
// The empty notice needs loading to be finished, no error and no plans, so a failed load never
// reads as "no parties".
WriteLiteral(@"Plans.length === 0"" data-testid=""biztalk-wizard-external-parties-empty"">
                            The selected applications have no external parties.
                        </div>

                        <div class=""small mb-2"" ng-show=""externalPartyPlans.length > 0"" data-testid=""biztalk-wizard-external-parties-summary"">
                            <span class=""badge badge-success mr-1"">{{countExternalPartiesByMode('Existing')}} bound</span>
                            <span class=""badge badge-warning mr-1"">{{countExternalPartiesByMode('Create')}} new</span>
                            <span class=""badge badge-secondary"">{{countExternalPartiesByMode('Unbound')}} unbound</span>
                        </div>

                        <div class=""form-row align-items-center mb-2"" ng-show=""externalPartyPlans.length > 0"" data-testid=""biztalk-wizard-external-parties-filter"">
                            <div class=""col-md-6 mb-1"">
                                <input type=""text"" class=""form-contro");
// The summary counts come from countExternalPartiesByMode with "Existing", "Create" and "Unbound".
// The filter fields below write to externalPartyFilter, which the externalPartyMatches predicate
// reads.
WriteLiteral(@"l form-control-sm"" ng-model=""externalPartyFilter.text"" placeholder=""Filter by party, port or application"" aria-label=""Filter the external parties"" data-testid=""biztalk-wizard-external-parties-filter-text"" />
                            </div>
                            <div class=""col-md-6 mb-1"">
                                <div class=""custom-control custom-checkbox"">
                                    <input type=""checkbox"" class=""custom-control-input"" id=""biztalkExternalPartiesUnboundOnly"" ng-model=""externalPartyFilter.unboundOnly"" data-testid=""biztalk-wizard-external-parties-filter-unbound"" />
                                    <label class=""custom-control-label"" for=""biztalkExternalPartiesUnboundOnly"">Unbound only</label>
                                </div>
                            </div>
                        </div>
                        <p class=""small text-muted"" ng-show=""externalPartyPlans.length > 0"">Groups start collapsed; open one to bind its rows. A group of local drive f");
// Groups are keyed by GroupKey. A group is hidden when none of its plans passes
// externalPartyMatches, so filtering by text or by "Unbound only" hides whole groups as well as
// rows.
WriteLiteral(@"olders (for example <em>Local file system (D:)</em>) is usually the BizTalk server's own disk, where other systems drop files; leave it unbound unless you want it drawn as a System.</p>

                        <div class=""card mb-3"" ng-repeat=""group in externalPartyGroups track by group.GroupKey"" ng-show=""(group.Plans | filter: externalPartyMatches).length > 0"" data-testid=""biztalk-wizard-external-party-group"">
                            <div class=""card-header py-2"">
                                <div class=""d-flex justify-content-between align-items-center flex-wrap"">
                                    <div class=""mr-3 clickable"" style=""cursor: pointer;"" ng-click=""group.Open = !group.Open"" role=""button"" aria-expanded=""{{isExternalPartyGroupOpen(group)}}"" data-testid=""biztalk-wizard-external-party-group-toggle"">
                                        <h6 class=""mb-0"">
                                            <span ng-show=""isExternalPartyGroupOpen(group)""><i class=""fas fa-fw fa-chevron-down"">");
// The header click flips group.Open, but the chevron and the body ask
// isExternalPartyGroupOpen(group), so the controller decides what counts as open. The count is
// pluralized inline: 1 reads "1 external party", and 3 reads "3 external parties".
WriteLiteral(@"</i></span><span ng-show=""!isExternalPartyGroupOpen(group)""><i class=""fas fa-fw fa-chevron-right""></i></span>
                                            <span class=""badge badge-light mr-1"">{{group.Transport}}</span>{{group.GroupLabel}}
                                        </h6>
                                        <small class=""text-muted"">{{group.Plans.length}} external part{{group.Plans.length === 1 ? 'y' : 'ies'}} · {{countGroupPartiesByMode(group, 'Unbound')}} unbound</small>
                                    </div>
                                    <div class=""form-inline"">
                                        <label class=""small text-muted mr-2 mb-0"" for=""biztalkExternalGroupSystem{{$index}}"">Bind all in this group to</label>
                                        <ui-select ng-model=""group.ApplySystem""
                                                   on-select=""applyExternalPartyGroupSystem(group)""
                                                   on-remove=""applyExternalPar");
// "Bind all in this group" calls applyExternalPartyGroupSystem on both select and remove, so
// clearing the group picker also passes through to the group's rows and not only choosing a
// System. It shares the System list and paging with every other picker.
WriteLiteral(@"tyGroupSystem(group)""
                                                   uis-open-close=""reloadSystemsOnOpen(isOpen, $select)""
                                                   theme=""bootstrap""
                                                   spinner-enabled=""true""
                                                   spinner-class=""far fa-spin fa-code-commit ui-select-spin""
                                                   data-testid=""biztalk-wizard-external-party-group-system"">
                                            <ui-select-match placeholder=""-- Select existing system --"" allow-clear=""true"">{{$select.selected.Name}}</ui-select-match>
                                            <ui-select-choices repeat=""item in selectDirectorScopeSystems.values track by item.SystemId""
                                                               refresh=""selectDirectorScopeSystems.load($select)""
                                                               refresh-delay=""200""
                         ");
WriteLiteral(@"                                      data-when-scrolled=""selectDirectorScopeSystems.loadMore()"">
                                                <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.SystemId}}</sup></div>
                                                <div>
                                                    <span ng-bind-html=""item.Name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                                                </div>
                                            </ui-select-choices>
");
            // Quick add for a whole group is emitted only for users who may change Systems.
            if (canModifySystems)
            {
// Calls the shared quick-add handler with the group and the kind "group", so a new System created
// here is aimed at the group rather than a single row.
WriteLiteral(@"                                                <ui-select-no-choice class=""d-none"" data-testid=""biztalk-wizard-external-party-group-quick-add"">
                                                    <span class=""description small quick-add"">System does not exist. Click quick add to add <strong>{{$select.search}}</strong> as a new System</span>
                                                    <button type=""button"" ng-click=""quickAddGroundingSystem($select, group, 'group')"" class=""float-right btn btn-success""><i class=""fas fa-plus""></i> Quick Add System</button>
                                                </ui-select-no-choice>
");
            }
// Row list of a group. It uses the same predicate as the group visibility check and is keyed by
// PartyKey, so PartyKey must be unique within a group.
WriteLiteral(@"                                        </ui-select>
                                    </div>
                                </div>
                            </div>
                            <div class=""card-body py-2"" ng-show=""isExternalPartyGroupOpen(group)"">
                                <div class=""border-bottom py-2"" ng-repeat=""plan in group.Plans | filter: externalPartyMatches track by plan.PartyKey"" data-testid=""biztalk-wizard-external-party"">
                                    <div class=""d-flex justify-content-between align-items-start flex-wrap"">
                                        <div class=""mr-3 mb-1"">
                                            <strong data-testid=""biztalk-wizard-external-party-label"">{{plan.Label}}</strong>
                                            <span class=""badge badge-light ml-1"">{{plan.Direction}}</span>
                                            <div class=""small text-muted"" title=""{{plan.MemberSummary}}"" data-testid=""biztalk-wizard-external-pa");
// Ports are listed as "application › port". The application part and the arrow are hidden when a
// member has no ApplicationName, and $last drops the trailing comma after the final member.
WriteLiteral(@"rty-ports"">Ports:
                                                <span ng-repeat=""member in plan.Members track by $index""><strong ng-show=""member.ApplicationName"">{{member.ApplicationName}}</strong><span ng-show=""member.ApplicationName""> › </span>{{member.Name}}<span ng-show=""!$last"">, </span></span>
                                            </div>
                                        </div>
                                        <div class=""small text-right"" data-testid=""biztalk-wizard-external-party-status"">
                                            <span ng-class=""getExternalPartyStatus(plan).indexOf('Unbound') === 0 ? 'text-muted' : 'text-success'"">{{getExternalPartyStatus(plan)}}</span>
                                            <div class=""text-muted"" ng-show=""plan.SuggestionReason"" title=""{{plan.SuggestionReason}}"" data-testid=""biztalk-wizard-external-party-reason"">Suggested: {{plan.SuggestionReason}}</div>
                                        </div>
                               ");
// The status is muted when the text starts with "Unbound" (indexOf is 0) and green otherwise. For
// example "Unbound: Context only" is muted, while "Bound to Orders" is green. The suggestion
// reason line shows only when the plan carries one.
WriteLiteral(@"     </div>
                                    <div class=""form-row align-items-end"">
                                        <div class=""form-group col-md-6 mb-1"">
                                            <div class=""d-flex align-items-center mb-1"">
                                                <span class=""small text-muted flex-grow-1"">Existing System</span>
                                                <a class=""item-link ml-1 ng-hide"" ng-show=""plan.SelectedSystem.SystemId"" ng-href=""");
            // Same encoded base route as in the grounding rows, used for the party's view link.
            Write(systemRoute);
WriteLiteral("/{{plan.SelectedSystem.SystemId}}\" target=\"_blank\" title=\"Open the System (new tab)\" aria-label=\"Open the System\" data-testid=\"biztalk-wizard-external-party-system-view\"><i class=\"far fa-fw fa-eye\"></i></a>\r\n");
            // Edit links for party rows follow the same permission rule as the grounding rows.
            if (canModifySystems)
            {
WriteLiteral("                                                    <a class=\"item-link ml-1 ng-hide\" ng-show=\"plan.SelectedSystem.SystemId\" ng-href=\"");
            Write(systemRoute);
WriteLiteral("/{{plan.SelectedSystem.SystemId}}/Edit\" target=\"_blank\" title=\"Edit the System (new tab)\" aria-label=\"Edit the System\" data-testid=\"biztalk-wizard-external-party-system-edit\"><i class=\"far fa-fw fa-pen\"></i></a>\r\n");
            }
// Row picker for a party. Its on-select calls a party-specific handler, and it shares the paged
// System list with the other pickers.
WriteLiteral(@"                                            </div>
                                            <ui-select ng-model=""plan.SelectedSystem""
                                                       on-select=""onExternalPartySystemSelected(plan)""
                                                       uis-open-close=""reloadSystemsOnOpen(isOpen, $select)""
                                                       theme=""bootstrap""
                                                       spinner-enabled=""true""
                                                       spinner-class=""far fa-spin fa-code-commit ui-select-spin""
                                                       data-testid=""biztalk-wizard-external-party-system"">
                                                <ui-select-match placeholder=""-- Existing System (optional) --"" allow-clear=""true"">{{$select.selected.Name}}</ui-select-match>
                                                <ui-select-choices repeat=""item in selectDirectorScopeSystems.values tra");
WriteLiteral(@"ck by item.SystemId""
                                                                   refresh=""selectDirectorScopeSystems.load($select)""
                                                                   refresh-delay=""200""
                                                                   data-when-scrolled=""selectDirectorScopeSystems.loadMore()"">
                                                    <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.SystemId}}</sup></div>
                                                    <div>
                                                        <span ng-bind-html=""item.Name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                                                    </div>
                                                </ui-select-choices>
");
            if (canModifySystems)
            {
// Quick add for one party passes the plan with the kind "party".
WriteLiteral(@"                                                    <ui-select-no-choice class=""d-none"" data-testid=""biztalk-wizard-external-party-system-quick-add"">
                                                        <span class=""description small quick-add"">System does not exist. Click quick add to add <strong>{{$select.search}}</strong> as a new System</span>
                                                        <button type=""button"" ng-click=""quickAddGroundingSystem($select, plan, 'party')"" class=""float-right btn btn-success""><i class=""fas fa-plus""></i> Quick Add System</button>
                                                    </ui-select-no-choice>
");
            }
// Create controls appear only while no System with an id is selected. The checkbox id combines the
// group index ($parent.$index) with the row index, for example biztalkExternalPartyCreate2_0 for
// the first row of the third group, so labels stay unique across groups.
WriteLiteral(@"                                            </ui-select>
                                        </div>
                                        <div class=""form-group col-md-6 mb-1"" ng-show=""!plan.SelectedSystem || !plan.SelectedSystem.SystemId"">
                                            <div class=""custom-control custom-checkbox"">
                                                <input class=""custom-control-input""
                                                       type=""checkbox""
                                                       id=""biztalkExternalPartyCreate{{$parent.$index}}_{{$index}}""
                                                       ng-model=""plan.CreateSystem""
                                                       data-testid=""biztalk-wizard-external-party-create"" />
                                                <label class=""custom-control-label"" for=""biztalkExternalPartyCreate{{$parent.$index}}_{{$index}}"">Create System on generate</label>
                                  ");
// The name field appears only after "Create System on generate" is ticked. Unlike the grounding
// rows, there is no suggested-name hint.
WriteLiteral(@"          </div>
                                            <input type=""text""
                                                   class=""form-control form-control-sm mt-1""
                                                   ng-show=""plan.CreateSystem""
                                                   ng-model=""plan.SystemNameForCreate""
                                                   placeholder=""System name""
                                                   aria-label=""System name to create""
                                                   data-testid=""biztalk-wizard-external-party-create-name"" />
                                        </div>
                                    </div>
                                </div>
                            </div>
                        </div>
                    </div>

                    <div ng-show=""generateC4Diagrams"" data-testid=""biztalk-wizard-integration-landscape"">
                    <hr class=""my-4"" />

                    <h6>");
// Integration Landscape section, shown only when C4 diagrams are on. The articles note shows only
// when Articles are also on, to keep this single run Integration apart from the per-Article
// Integrations chosen under Binding.
WriteLiteral(@"Integration Landscape</h6>
                    <p class=""text-muted small"">Select or create one Integration for this wizard run. Generated Services and relations can be added to its landscape.</p>
                    <p class=""text-muted small"" ng-show=""generateArticles"" data-testid=""biztalk-wizard-integration-landscape-articles-note"">This is one Integration for the whole diagram run. It is not the same as <em>one Integration per Article</em> under Binding on the Articles step, which each Integration Article gets on its own.</p>

                    <div class=""custom-control custom-checkbox mb-3"">
                        <input type=""checkbox""
                               class=""custom-control-input""
                               id=""biztalkIntegrationLandscapeEnabled""
                               ng-model=""updateIntegrationLandscape""
                               ng-change=""onUpdateIntegrationLandscapeChanged()""
                               data-testid=""biztalk-wizard-integration-enabled"" ");
// The enable checkbox calls onUpdateIntegrationLandscapeChanged(), and both pickers below sit
// inside a block shown only when it is on.
WriteLiteral(@"/>
                        <label class=""custom-control-label"" for=""biztalkIntegrationLandscapeEnabled"">
                            Update Integration Landscape
                        </label>
                        <small class=""form-text text-muted"">On by default, prefilled with the diagram set's name. Uncheck to skip Integration create/update.</small>
                    </div>

                    <div ng-show=""updateIntegrationLandscape"">
                        <div class=""form-group"">
                            <label for=""biztalkTargetIntegration"">Existing Integration</label>
                            <ui-select id=""biztalkTargetIntegration""
                                       ng-model=""$parent.selectedTargetIntegration""
                                       on-select=""onTargetIntegrationSelected()""
                                       theme=""bootstrap""
                                       spinner-enabled=""true""
                                       spinner-class=""far fa-");
// The Integration picker writes to $parent.selectedTargetIntegration, the scope one level above
// the one evaluating the expression, while the name field below binds newTargetIntegrationName
// directly. Choices are keyed by IntegrationId and paged like the System pickers.
WriteLiteral(@"spin fa-code-commit ui-select-spin"">
                                <ui-select-match placeholder=""-- Select integration --"" allow-clear=""true"">{{$select.selected.Name}}</ui-select-match>
                                <ui-select-choices repeat=""item in selectDirectorIntegrations.values track by item.IntegrationId""
                                                   refresh=""selectDirectorIntegrations.load($select)""
                                                   refresh-delay=""200""
                                                   data-when-scrolled=""selectDirectorIntegrations.loadMore()"">
                                    <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.IntegrationId}}</sup></div>
                                    <div>
                                        <span ng-bind-html=""item.Name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                                    </div>
          ");
WriteLiteral(@"                      </ui-select-choices>
                            </ui-select>
                            <small class=""form-text text-muted"">Select an existing Integration, or leave empty and provide a new name below.</small>
                        </div>

                        <div class=""form-group mb-0"">
                            <label for=""biztalkNewIntegrationName"">Quick add Integration</label>
                            <input type=""text""
                                   class=""form-control""
                                   id=""biztalkNewIntegrationName""
                                   ng-model=""newTargetIntegrationName""
                                   placeholder=""Enter integration name to create or reuse by name""
                                   data-testid=""biztalk-wizard-new-integration-name"" />
                            <small class=""form-text text-muted"">If no existing Integration is selected, this name is used to create or reuse an Integration.</small>
  ");
// The warning reads isIntegrationSelectionComplete(). It sits inside the enabled block, so turning
// the update off hides it and no Integration is then needed.
WriteLiteral(@"                      </div>

                        <div class=""alert alert-warning mt-3 mb-0"" ng-show=""!isIntegrationSelectionComplete()"">
                            <i class=""far fa-fw fa-triangle-exclamation""></i>
                            Integration update is enabled, but no Integration is selected or named.
                        </div>
                    </div>
                    </div>
                </div>

                <!-- Step: Select Diagram Types (loaded from recommendations API) -->
                <div ng-show=""isStep('diagrams')"">
                    <h6>Select Diagram Types</h6>
                    <p class=""text-muted small"">Choose which C4 diagram types to generate.</p>

                    <div class=""alert alert-info py-2"" data-testid=""biztalk-wizard-diagram-guidance"">
                        <i class=""far fa-fw fa-circle-info""></i>
                        <strong>Context</strong>, <strong>Container</strong>, and <strong>Component</strong> are always part of ");
// Diagram types step. The option list comes from the controller, and each option's checkbox binds
// straight to dt.selected on the option object, then calls onDiagramTypeSelectionChanged(dt) so
// the controller can react, for example to selecting Dynamic.
WriteLiteral(@"the BizTalk snapshot defaults.
                        <strong>Landscape</strong> is included by default for multi-application runs, and <strong>Dynamic</strong> is off unless you select it; selecting it checks the DTA for runtime activity.
                    </div>

                    <div ng-show=""loadingRecommendations"">
                        <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading diagram recommendations...
                    </div>
                    <div class=""alert alert-danger"" ng-show=""recommendationError"">
                        <i class=""far fa-fw fa-circle-exclamation""></i> {{recommendationError}}
                    </div>
                          <div class=""list-group"" ng-show=""diagramTypeOptions.length > 0"" data-testid=""biztalk-wizard-diagram-types"">
                           <div class=""list-group-item list-group-item-action d-flex align-items-start""
                             ng-repeat=""dt in diagramTypeOptions""
                             data-test");
// Options are repeated without track by, so AngularJS tracks them by object identity. Disabled
// options get muted styling and a non-clickable checkbox. Checkbox ids use $index, so each label
// toggles only its own box.
WriteLiteral(@"id=""{{'biztalk-wizard-diagram-type-' + dt.key}}""
                             ng-class=""{'text-muted list-group-item-light': dt.disabled}""
                             style=""cursor: default;"">
                            <div class=""custom-control custom-checkbox mr-2 mt-1"">
                                <input type=""checkbox""
                                    class=""custom-control-input""
                                    style=""left:0;""
                                    id=""biztalkWizardDiagramTypeCheckbox{{$index}}""
                                    ng-model=""dt.selected""
                                    ng-change=""onDiagramTypeSelectionChanged(dt)""
                                    ng-disabled=""dt.disabled""
                                    data-testid=""{{'biztalk-wizard-diagram-type-checkbox-' + dt.key}}"" />
                                <label class=""custom-control-label"" for=""biztalkWizardDiagramTypeCheckbox{{$index}}"">
                                    <span class=""sr");
WriteLiteral(@"-only"">Select {{dt.label}}</span>
                                </label>
                            </div>
                            <div class=""flex-grow-1"">
                                <div class=""d-flex justify-content-between align-items-center"">
                                    <strong>{{dt.label}}</strong>
                                    <span>
                                        <span class=""badge badge-info mr-1"" ng-show=""dt.isAutoSelectedByRecommendation"">Runtime-backed</span>
                                    </span>
                                </div>
                                <p class=""mb-0 small text-muted"">{{dt.description}}</p>
                                <p class=""mb-0 small"" ng-show=""dt.reason""
                                   data-testid=""{{'biztalk-wizard-diagram-type-reason-' + dt.key}}""
                                   ng-class=""dt.isRecommended ? 'text-success' : 'text-warning'"">
                                    <i class=""fas fa-fw ");
// The reason turns green with a check icon when dt.isRecommended and amber otherwise. The ng-if
// pair keeps exactly one icon. A disabled option also states that runtime evidence is required.
WriteLiteral(@"fa-circle-check"" ng-if=""dt.isRecommended""></i>
                                    <i class=""fas fa-fw fa-circle-info"" ng-if=""!dt.isRecommended""></i>
                                    {{dt.reason}}
                                </p>
                                <p class=""mb-0 small text-danger"" ng-show=""dt.disabled"">
                                    <i class=""far fa-fw fa-ban""></i> Runtime evidence is required before this diagram type can be generated.
                                </p>

                                <div class=""card border-light mt-3""
                                     data-testid=""biztalk-wizard-runtime-evidence-filters""
                                     ng-if=""dt.key === 'dynamic' && (dt.selected || runtimeEvidenceChecked)"">
                                    <div class=""card-body py-3"">
                                        <div class=""d-flex flex-column flex-lg-row justify-content-between align-items-lg-start"">
                                          ");
// The runtime evidence card is rendered with ng-if only for the option keyed "dynamic", and only
// while it is selected or after evidence was checked once. Because ng-if rebuilds its child scope
// each time it returns, values in that scope are lost when it goes away.
WriteLiteral(@"  <div class=""pr-lg-3"">
                                                <h6 class=""mb-1"">Dynamic runtime evidence</h6>
                                                <p class=""text-muted small mb-0"">
                                                    Adjust the DTA search window and refresh Dynamic eligibility without restarting the wizard.
                                                </p>
                                            </div>
                                            <button type=""button""
                                                    class=""btn btn-success btn-sm mt-3 mt-lg-0""
                                                    ng-click=""refreshRecommendations()""
                                                    ng-disabled=""loadingRecommendations""
                                                    data-testid=""biztalk-wizard-refresh-recommendations"">
                                                <span ng-class=""{ 'fa-spin': loadingRecommendations }"" aria-hidden=""tru");
// The refresh button is disabled while recommendations load, and its icon spins then. It calls
// refreshRecommendations() to evaluate Dynamic again under the current window.
WriteLiteral(@"e"">
                                                    <i class=""far fa-fw fa-arrow-rotate-left""></i>
                                                </span>
                                                Refresh Dynamic eligibility
                                            </button>
                                        </div>

                                        <div class=""form-row mt-3"">
                                            <div class=""col-12 col-lg-8"">
                                                <label for=""biztalkWizardRuntimeEvidenceDateRange"">DTA evidence window</label>
                                                <div class=""flowSearchDateTimeContainer"">
                                                    <div class=""input-group"">
                                                        <div class=""input-group-prepend"">
                                                            <button type=""button"" class=""btn btn-outline-primary"" ng-click=""showRuntimeEvidenceDate");
// The window can be typed or chosen with a picker. Typing calls
// onRuntimeEvidenceRangeInputChanged(), and the From and To lines show how the controller read the
// text.
WriteLiteral(@"RangePicker()"">
                                                                <i class=""far fa-calendar-days""></i>
                                                            </button>
                                                        </div>
                                                        <input type=""text""
                                                               id=""biztalkWizardRuntimeEvidenceDateRange""
                                                               class=""form-control""
                                                               name=""biztalkWizardRuntimeEvidenceDateRange""
                                                               ng-model=""runtimeEvidenceFilters.rangeText""
                                                               ng-change=""onRuntimeEvidenceRangeInputChanged()""
                                                               autocomplete=""off""
                                                               data-testid=""biztalk-wizar");
WriteLiteral(@"d-runtime-evidence-range"" />
                                                    </div>
                                                </div>
                                                <div class=""small text-black-50 mt-1"">
                                                    Example: ");
            // Example hint. Only the year comes from the server clock, through DateTime.Now;
            // month, day and times are fixed literals. The example therefore always shows the
            // server's current year.
            Write(DateTime.Now.Year);
WriteLiteral("-05-17 10:10:00 - ");
            Write(DateTime.Now.Year);
WriteLiteral(@"-05-17 13:37:00
                                                </div>
                                                <div class=""small text-muted mt-2"">
                                                    <span class=""mr-3"" data-testid=""biztalk-wizard-runtime-evidence-from"">From: {{getRuntimeEvidenceFromText()}}</span>
                                                    <span data-testid=""biztalk-wizard-runtime-evidence-to"">To: {{getRuntimeEvidenceToText()}}</span>
                                                </div>
                                            </div>
                                            <div class=""col-12 col-lg-4 mt-3 mt-lg-0"">
                                                <label for=""biztalkWizardRuntimeEvidenceMaxEntries"">Max entries</label>
                                                <input type=""number""
                                                       id=""biztalkWizardRuntimeEvidenceMaxEntries""
                                                       class");
// Max entries is a number input with min 1 and a max read from runtimeEvidenceMaxEntriesLimit.
// AngularJS leaves the model undefined while the typed value breaks either bound, so the change
// handler has to cope with an undefined value.
WriteLiteral(@"=""form-control""
                                                       ng-model=""runtimeEvidenceFilters.maxEntries""
                                                       ng-change=""onRuntimeEvidenceMaxEntriesChanged()""
                                                       min=""1""
                                                       max=""{{runtimeEvidenceMaxEntriesLimit}}""
                                                       step=""1""
                                                       data-testid=""biztalk-wizard-runtime-evidence-max-entries"" />
                                                <small class=""form-text text-muted"">
                                                    Sample between 1 and {{runtimeEvidenceMaxEntriesLimit}} DTA rows when evaluating Dynamic eligibility.
                                                </small>
                                            </div>
                                        </div>

                                        <div class=""alert");
// Three exclusive notices. The pending warning shows while the window changed but was not
// refreshed, the validation error shows its own text, and the applied-window summary shows only
// when neither of them applies.
WriteLiteral(@" alert-warning py-2 mt-3 mb-0""
                                             ng-show=""hasPendingRecommendationRefresh""
                                             data-testid=""biztalk-wizard-runtime-evidence-pending"">
                                            <i class=""far fa-fw fa-triangle-exclamation""></i>
                                            Refresh Dynamic eligibility to apply the updated DTA window before continuing.
                                        </div>
                                        <div class=""alert alert-danger py-2 mt-3 mb-0""
                                             ng-show=""runtimeEvidenceFilters.validationError""
                                             data-testid=""biztalk-wizard-runtime-evidence-validation"">
                                            <i class=""far fa-fw fa-circle-exclamation""></i> {{runtimeEvidenceFilters.validationError}}
                                        </div>
                                        <div class=""alert alert-i");
WriteLiteral(@"nfo py-2 mt-3 mb-0""
                                             ng-show=""!hasPendingRecommendationRefresh && !runtimeEvidenceFilters.validationError""
                                             data-testid=""biztalk-wizard-runtime-evidence-summary"">
                                            <i class=""far fa-fw fa-clock""></i>
                                            Active Dynamic evidence window: <strong>{{getAppliedRuntimeEvidenceWindowSummary()}}</strong>
                                            <br ng-show=""recommendationRefreshMessage"" />
                                            <span ng-show=""recommendationRefreshMessage"">{{recommendationRefreshMessage}}</span>
                                        </div>
                                    </div>
                                </div>
                            </div>
                        </div>
                    </div>
                </div>

                <!-- Step: Confirm & Generate -->
                <div ng-s");
// Confirm step. The set selector sits inside a block shown only when C4 diagrams are on, so an
// Articles-only run never asks for a Diagram Set.
WriteLiteral(@"how=""isStep('confirm')"">
                    <h6>Confirm Generation</h6>
                    <p class=""text-muted small"">Review and confirm the generation settings.</p>

                    <div class=""form-group"" ng-show=""generateC4Diagrams"" data-testid=""biztalk-wizard-confirm-set-selector"">
                        ");
            // Renders the shared set selector with input ids of its own, which must stay unique on
            // the page, and with help text stating that new sets are created in Free Draw mode.
            Write(await Html.PartialAsync("Admin/Repository/Parts/_C4DiagramSetSelectorPanel", new C4DiagramSetSelectorPart()
                   {
                       SelectorHelpText = "Reuse an existing set or create a new one for this BizTalk snapshot. BizTalk generation defaults to Free Draw mode.",
                       NameInputId = "bizTalkCreateNewSetNameInput",
                       DescriptionInputId = "bizTalkCreateNewSetDescInput",
                       ShowNewSetModeHint = true,
                       NewSetModeHintText = "If you create a new set in this wizard, it will be created in Free Draw mode."
                   }));

// The missing-set alert uses ng-if on hasDiagramSetSelection(). The existing-set note appears when
// createSelectedSet is set, and adds the Layered sentence only when its DiagramMode equals 1.
WriteLiteral(@"
                        <div class=""alert alert-warning mt-2 mb-0"" ng-if=""!hasDiagramSetSelection()"" data-testid=""biztalk-wizard-set-missing-alert"">
                            <i class=""far fa-fw fa-triangle-exclamation text-warning""></i>
                            <strong>No target Diagram Set selected.</strong> Select an existing set or create a new one before generating.
                        </div>
                        <div class=""alert alert-info mt-2 mb-0"" ng-if=""createSelectedSet"" data-testid=""biztalk-wizard-existing-set-info"">
                            <i class=""far fa-fw fa-circle-info""></i>
                            Existing diagrams in this set are left untouched; the BizTalk diagrams are added alongside them.
                            <span ng-if=""createSelectedSet.DiagramMode === 1"">The set stays <strong>Layered</strong>; the imported diagrams are created in <strong>Free Draw</strong> mode.</span>
                        </div>
                    </div>

               ");
// Settings summary. The environment row is always shown, while the scope, set and model rows need
// C4 diagrams, matching the steps where those choices are made.
WriteLiteral(@"     <div class=""card"">
                        <div class=""card-body"">
                            <dl class=""row mb-0"">
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-leaf text-black-50""></i> Environment</dt>
                                <dd class=""col-sm-8"">{{selectedEnvironment.Name}}</dd>
                                <dt class=""col-sm-4"" ng-show=""generateC4Diagrams""><i class=""far fa-fw fa-sitemap text-black-50""></i> Application Scope</dt>
                                <dd class=""col-sm-8"" ng-show=""generateC4Diagrams"" data-testid=""biztalk-wizard-confirm-scope"">
                                    <strong>{{getConfirmScopeSummary()}}</strong>
                                    <br />
                                    <span>{{getSelectionListText()}}</span>
                                </dd>
                                <dt class=""col-sm-4"" ng-show=""generateC4Diagrams""><i class=""far fa-fw fa-diagram-nested text-black-50""></i> Target Set</dt>
        ");
// The set name comes from getResolvedDiagramSetName() when a set is chosen; otherwise an amber
// warning stands in its place.
WriteLiteral(@"                        <dd class=""col-sm-8"" ng-show=""generateC4Diagrams"" data-testid=""biztalk-wizard-confirm-set-name"">
                                    <span ng-if=""hasDiagramSetSelection()"">{{getResolvedDiagramSetName()}}</span>
                                    <span ng-if=""!hasDiagramSetSelection()"" class=""text-warning"">
                                        <i class=""far fa-fw fa-triangle-exclamation""></i> No diagram set selected
                                    </span>
                                </dd>
                                <dt class=""col-sm-4"" ng-show=""generateC4Diagrams""><i class=""far fa-fw fa-layer-group text-black-50""></i> Generation Model</dt>
                                <dd class=""col-sm-8"" ng-show=""generateC4Diagrams"" data-testid=""biztalk-wizard-confirm-output-model"">{{getSelectionSummaryText()}}</dd>
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-file-lines text-black-50""></i> Articles</dt>
                                <dd cla");
// The Articles row always shows its summary text. The touched-applications line needs Articles on
// and a non-empty list, and the line break above it follows the same condition.
WriteLiteral(@"ss=""col-sm-8"" data-testid=""biztalk-wizard-confirm-articles"">
                                    <span>{{getArticlesSummaryText()}}</span>
                                    <br ng-show=""generateArticles && articles.touchedApplications.length > 0"" />
                                    <span class=""small text-muted"" ng-show=""generateArticles && articles.touchedApplications.length > 0"">Applications touched: {{articles.touchedApplications.join(', ')}}</span>
                                </dd>
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-cube text-black-50""></i> Repository artifacts</dt>
                                <dd class=""col-sm-8"">
                                    {{generateGallerelRepositoryArtifacts ? 'Generate / reuse supported Gallerel repository items' : 'Do not generate Gallerel repository items'}}
                                </dd>
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-monitor-waveform text-black-50""></i> Moni");
// The monitoring row names an agent in two ways. With exactly one agent it uses
// bizTalkMonitorAgents[0]. With several it uses getSelectedBizTalkMonitorAgentName(), and only
// once an agent id is selected.
WriteLiteral(@"toring</dt>
                                <dd class=""col-sm-8"">
                                    <span ng-show=""addMonitoring"">Add monitoring</span>
                                    <span ng-show=""!addMonitoring"">Monitoring not enabled</span>
                                    <span ng-show=""addMonitoring && bizTalkMonitorAgents.length === 1""> - {{bizTalkMonitorAgents[0].Name}}</span>
                                    <span ng-show=""addMonitoring && bizTalkMonitorAgents.length > 1 && selectedBizTalkMonitorAgentId""> - {{getSelectedBizTalkMonitorAgentName()}}</span>
                                </dd>
                                <dt class=""col-sm-4"" ng-show=""generateC4Diagrams""><i class=""far fa-fw fa-fingerprint text-black-50""></i> Provenance</dt>
                                <dd class=""col-sm-8"" ng-show=""generateC4Diagrams"" data-testid=""biztalk-wizard-confirm-provenance"">{{generateSnapshotProvenanceCustomMetadata ? 'BizTalk Snapshot Provenance Custom Metadata on the generated diagra");
// Grounding is summarised for every run. The external systems row needs both C4 diagrams and
// repository artifacts, the same condition that shows the external parties section.
WriteLiteral(@"ms' : 'No provenance Custom Metadata'}}</dd>
                                 <dt class=""col-sm-4""><i class=""far fa-fw fa-link text-black-50""></i> Grounding</dt>
                                 <dd class=""col-sm-8"">
                                     <span>{{getGroundingSummaryText()}}</span>
                                 </dd>
                                 <dt class=""col-sm-4"" ng-show=""generateC4Diagrams && generateGallerelRepositoryArtifacts""><i class=""far fa-fw fa-diagram-project text-black-50""></i> External systems</dt>
                                 <dd class=""col-sm-8"" ng-show=""generateC4Diagrams && generateGallerelRepositoryArtifacts"" data-testid=""biztalk-wizard-confirm-external-parties"">
                                     <span>{{getExternalPartySummaryText()}}</span>
                                 </dd>
                                 <dt class=""col-sm-4"" ng-show=""generateC4Diagrams""><i class=""far fa-fw fa-clock text-black-50""></i> Dynamic evidence window</dt>
              ");
// The Dynamic window row shows the applied window only when isDynamicDiagramSelected() is true,
// and otherwise says the window does not apply.
WriteLiteral(@"                   <dd class=""col-sm-8"" ng-show=""generateC4Diagrams"" data-testid=""biztalk-wizard-confirm-runtime-window"">
                                     <span ng-show=""isDynamicDiagramSelected()"">{{getAppliedRuntimeEvidenceWindowSummary()}}</span>
                                     <span ng-show=""!isDynamicDiagramSelected()"">Not applicable (Dynamic not selected)</span>
                                 </dd>
                                <dt class=""col-sm-4"" ng-show=""generateC4Diagrams""><i class=""far fa-fw fa-puzzle-piece text-black-50""></i> Integration Landscape</dt>
                                <dd class=""col-sm-8"" ng-show=""generateC4Diagrams"" data-testid=""biztalk-wizard-confirm-integration"">{{getIntegrationSummaryText()}}</dd>
                                 <dt class=""col-sm-4"" ng-show=""generateC4Diagrams""><i class=""far fa-fw fa-diagram-project text-black-50""></i> Diagram Types</dt>
                                 <dd class=""col-sm-8"" ng-show=""generateC4Diagrams"">
                   ");
// Chosen diagram types come from getSelectedDiagramTypes() and show the same badge, description
// and reason styling as on the diagram types step.
WriteLiteral(@"                  <div class=""list-group list-group-flush"" data-testid=""biztalk-wizard-confirm-diagram-summary"">
                                        <div class=""list-group-item px-0 py-2"" ng-repeat=""dt in getSelectedDiagramTypes()""
                                             data-testid=""{{'biztalk-wizard-confirm-diagram-' + dt.key}}"">
                                            <div class=""d-flex justify-content-between align-items-center"">
                                                <strong>{{dt.label}}</strong>
                                                <span>
                                                    <span class=""badge badge-info"" ng-show=""dt.isAutoSelectedByRecommendation"">Runtime-backed</span>
                                                </span>
                                            </div>
                                                          <p class=""mb-0 small text-muted"">{{dt.description}}</p>
                                            <p class=""mb-0 s");
WriteLiteral(@"mall"" ng-show=""dt.reason""
                                               ng-class=""dt.isRecommended ? 'text-success' : 'text-warning'"">
                                                <i class=""fas fa-fw fa-circle-check"" ng-if=""dt.isRecommended""></i>
                                                <i class=""fas fa-fw fa-circle-info"" ng-if=""!dt.isRecommended""></i>
                                                {{dt.reason}}
                                            </p>
                                        </div>
                                    </div>
                                </dd>
                            </dl>
                        </div>
                    </div>

                    <div class=""alert alert-info mt-3"" ng-show=""generating"" data-testid=""biztalk-wizard-generating"">
                        <i class=""far fa-fw fa-spin fa-spinner""></i> <strong>{{generatingText()}}</strong> {{generatingElapsedText()}}
                        <div class=""small mt-1"">{{generatin");
// Progress and result. The progress text, elapsed time and expectation come from controller
// functions. The result reports diagrams with a link to RedirectUrl only when DiagramsGenerated is
// set, and otherwise just states that the run finished.
WriteLiteral(@"gExpectationText()}} Closing this dialog does not stop the run on the server, but its result is then not shown here.</div>
                    </div>
                    <div class=""alert alert-success mt-3"" ng-show=""generationResult"" data-testid=""biztalk-wizard-generation-result"">
                        <i class=""fas fa-circle-check""></i>
                        <span ng-show=""generationResult.DiagramsGenerated"">
                            Successfully created <strong>{{generationResult.DiagramsCreated}}</strong> diagram(s) in Diagram Set <strong>#{{generationResult.DiagramSetId}}</strong>.
                            <br />
                            <a ng-href=""{{generationResult.RedirectUrl}}"" class=""alert-link"">
                                <i class=""far fa-fw fa-arrow-right""></i> View Diagram Set
                            </a>
                        </span>
                        <span ng-show=""!generationResult.DiagramsGenerated"">The run finished.</span>
                        <u");
// Diagram warnings are keyed by $index. The Articles block needs a result that carries an Articles
// part. The optional counts use ng-show on the number itself, so 0 hides them; for example
// ArticlesSkipped 0 drops the "left alone" part, while 2 shows "left alone 2".
WriteLiteral(@"l class=""mb-0 mt-2 pl-3 text-warning"" ng-show=""generationResult.Warnings.length > 0"" data-testid=""biztalk-wizard-diagram-warnings"">
                            <li ng-repeat=""warning in generationResult.Warnings track by $index""><i class=""far fa-fw fa-triangle-exclamation""></i> {{warning}}</li>
                        </ul>
                        <div class=""mt-2"" ng-show=""generationResult.Articles"" data-testid=""biztalk-wizard-articles-result"">
                            <strong>Articles:</strong>
                            created {{generationResult.Articles.Counts.ArticlesCreated}}, updated {{generationResult.Articles.Counts.ArticlesUpdated}}, unchanged {{generationResult.Articles.Counts.ArticlesUnchanged}}, removed from BizTalk {{generationResult.Articles.Counts.ArticlesRemovedFromBizTalk}}<span ng-show=""generationResult.Articles.Counts.ArticlesSkipped"">, left alone {{generationResult.Articles.Counts.ArticlesSkipped}}</span><span ng-show=""generationResult.Articles.Counts.ArticlesDeletedByUser"">, de");
// Building Block counts follow the same pattern: zero counts for skipped, user-deleted and failed
// entries are hidden, and failures are shown in red.
WriteLiteral(@"leted by a user {{generationResult.Articles.Counts.ArticlesDeletedByUser}}</span><span class=""text-danger"" ng-show=""generationResult.Articles.Counts.ArticlesFailed"">, failed {{generationResult.Articles.Counts.ArticlesFailed}}</span>.
                            <strong>Building Blocks:</strong>
                            created {{generationResult.Articles.Counts.BuildingBlocksCreated}}, updated {{generationResult.Articles.Counts.BuildingBlocksUpdated}}, unchanged {{generationResult.Articles.Counts.BuildingBlocksUnchanged}}<span ng-show=""generationResult.Articles.Counts.BuildingBlocksSkipped"">, left alone {{generationResult.Articles.Counts.BuildingBlocksSkipped}}</span><span ng-show=""generationResult.Articles.Counts.BuildingBlocksDeletedByUser"">, deleted by a user {{generationResult.Articles.Counts.BuildingBlocksDeletedByUser}}</span><span class=""text-danger"" ng-show=""generationResult.Articles.Counts.BuildingBlocksFailed"">, failed {{generationResult.Articles.Counts.BuildingBlocksFailed}}</span>.
         ");
// The correlation id is shown and then reused as the generationRun query value in the two links
// below.
WriteLiteral(@"                   <strong>Masked values:</strong> {{generationResult.Articles.Counts.MaskedValues}}.
                            <br />
                            <small class=""text-muted"">Correlation id {{generationResult.Articles.CorrelationId}}</small>
");
// These two run links start with "/", as the per-document links below do, so they resolve from the
// site root.
WriteLiteral(@"                            <div class=""mt-1"" data-testid=""biztalk-wizard-articles-run-links"">
                                <a class=""alert-link"" ng-href=""/Repository/Articles?generationRun={{generationResult.Articles.CorrelationId}}"" target=""_blank"" rel=""noopener"" data-testid=""biztalk-wizard-articles-run-link"">
                                    <i class=""far fa-fw fa-arrow-up-right-from-square""></i> Show the Articles of this run
                                </a>
                                <a class=""alert-link ml-3"" ng-href=""/Repository/Snippets?generationRun={{generationResult.Articles.CorrelationId}}"" target=""_blank"" rel=""noopener"" data-testid=""biztalk-wizard-building-blocks-run-link"">
                                    <i class=""far fa-fw fa-arrow-up-right-from-square""></i> Show the Building Blocks of this run
                                </a>
                            </div>
                            <ul class=""mb-0 mt-2 pl-3"" ng-show=""generationResult.Articles.Documents.length ");
// At most 25 documents are listed, keyed by GenerationKey, which must be unique. A title becomes a
// link only when the document has an ArticleId. Changed section keys are joined with ", " and
// hidden when there are none.
WriteLiteral(@"> 0"">
                                <li ng-repeat=""document in generationResult.Articles.Documents | limitTo: 25 track by document.GenerationKey"">
                                    <a ng-if=""document.ArticleId"" ng-href=""/Repository/Article/{{document.ArticleId}}"" target=""_blank"" rel=""noopener"">{{document.Title}}</a>
                                    <span ng-if=""!document.ArticleId"">{{document.Title}}</span>
                                    <span class=""badge badge-light ml-1"">{{document.Outcome}}</span>
                                    <span class=""text-muted small"" ng-show=""document.ChangedSectionKeys.length > 0"">({{document.ChangedSectionKeys.join(', ')}})</span>
                                </li>
                            </ul>
                            <ul class=""mb-0 mt-2 pl-3 text-warning"" ng-show=""generationResult.Articles.Warnings.length > 0"" data-testid=""biztalk-wizard-articles-warnings"">
                                <li ng-repeat=""warning in generationResult.Articles.");
// Article warnings are also capped at 25. The conflict block shows the message and existing set id
// from conflictInfo. Its two buttons call resolveConflict with "update" or "new-version" and are
// disabled while a generation runs.
WriteLiteral(@"Warnings | limitTo: 25 track by $index""><i class=""far fa-fw fa-triangle-exclamation""></i> {{warning}}</li>
                            </ul>
                        </div>
                    </div>

                    <!-- Conflict resolution UI (HTTP 409) -->
                    <div class=""alert alert-warning mt-3"" ng-show=""conflictInfo"" data-testid=""biztalk-wizard-conflict-alert"">
                        <i class=""far fa-fw fa-triangle-exclamation""></i>
                        <strong>Name conflict:</strong> {{conflictInfo.Message}}
                        <br /><small>Existing Diagram Set ID: {{conflictInfo.ExistingDiagramSetId}}</small>
                        <hr class=""my-2"" />
                        <p class=""mb-2"">How would you like to proceed?</p>
                        <button type=""button"" class=""btn btn-sm btn-success mr-2"" ng-click=""resolveConflict('update')""
                                ng-disabled=""generating"">
                            <i class=""far fa-fw fa-plus""></i> ");
// The generation error shows the controller's message text as given.
WriteLiteral(@"Add to Existing Set
                        </button>
                        <button type=""button"" class=""btn btn-sm btn-info"" ng-click=""resolveConflict('new-version')""
                                ng-disabled=""generating"">
                            <i class=""far fa-fw fa-plus""></i> Create New Version
                        </button>
                    </div>

                    <div class=""alert alert-danger mt-3"" ng-show=""generationError"">
                        <i class=""far fa-triangle-exclamation""></i> {{generationError}}
                    </div>
                </div>
            </div>
            <div class=""modal-footer"">
                <div class=""mr-auto d-flex align-items-center text-muted small"" ng-show=""generating && !confirmingDiscard"" data-testid=""biztalk-wizard-footer-progress"">
                    <i class=""far fa-fw fa-spin fa-spinner mr-1""></i> {{generatingText()}} {{generatingElapsedText()}}
                </div>
                <div class=""mr-auto d-flex al");
// Footer. The progress text shows during generation unless the discard confirmation is open, which
// takes its place. Discard and Keep editing call discardRun() and keepEditing(). The main button
// hides during that confirmation, calls requestCancel(), and reads "Close" once a result exists.
WriteLiteral(@"ign-items-center"" ng-show=""confirmingDiscard"" data-testid=""biztalk-wizard-discard-confirm"">
                    <span class=""text-danger mr-2""><i class=""far fa-fw fa-triangle-exclamation""></i> Discard this run? Your choices in the wizard are lost.</span>
                    <button type=""button"" class=""btn btn-danger mr-1"" ng-click=""discardRun()"" data-testid=""biztalk-wizard-discard-yes""><i class=""fas fa-fw fa-trash-can""></i> Discard</button>
                    <button type=""button"" class=""btn btn-secondary"" ng-click=""keepEditing()"" data-testid=""biztalk-wizard-discard-no""><i class=""far fa-fw fa-arrow-left""></i> Keep editing</button>
                </div>
                <button type=""button"" class=""btn btn-primary"" ng-hide=""confirmingDiscard"" ng-click=""requestCancel()"" data-testid=""biztalk-wizard-cancel""><i class=""fas fa-fw fa-xmark""></i> {{generationResult ? 'Close' : 'Cancel'}}</button>
                <button type=""button"" class=""btn btn-primary"" ng-show=""!isFirstStep() && !generating && !generation");
// Back is hidden on the first step, during generation and after a result. Next shows on every step
// except the last and is disabled unless canAdvance(). Generate shows only on the last step with
// nothing running, no result and no conflict, so once a conflict appears the conflict buttons are
// the only way on. The Diagram Set link needs a result with diagrams.
WriteLiteral(@"Result""
                        ng-click=""previousStep()"">
                    <i class=""fa fa-arrow-left""></i> Back
                </button>
                <button type=""button"" class=""btn btn-success"" ng-show=""!isLastStep()""
                        ng-disabled=""!canAdvance()""
                        ng-click=""nextStep()"">
                    Next <i class=""fa fa-arrow-right""></i>
                </button>
                <button type=""button"" class=""btn btn-success"" ng-show=""isLastStep() && !generating && !generationResult && !conflictInfo""
                        ng-disabled=""!canGenerateBizTalk()""
                        ng-click=""generate()"">
                    <i class=""far fa-fw fa-diagram-nested""></i> Generate
                </button>
                <a ng-show=""generationResult && generationResult.DiagramsGenerated"" ng-href=""{{generationResult.RedirectUrl}}"" class=""btn btn-primary"">
                    <i class=""far fa-fw fa-arrow-right""></i> Go to Diagram Set
                </a>");
// Closes the footer, content, dialog and root elements opened at the start of the markup.
WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
    }
}
#pragma warning restore 1591
