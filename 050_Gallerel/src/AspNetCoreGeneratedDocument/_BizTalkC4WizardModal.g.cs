#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;
    #nullable restore
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_BizTalkC4WizardModal.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__BizTalkC4WizardModal : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-repeat", new global::Microsoft.AspNetCore.Html.HtmlString("agent in bizTalkMonitorAgents track by agent.MonitorAgentId"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-value", new global::Microsoft.AspNetCore.Html.HtmlString("agent.MonitorAgentId"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = default!;
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer = default!;
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (1,2)-(139,3) 179 "C:/Source/Gallerel.AspNetCoreClient.231/Gallerel.WebClientCore/Views/Shared/Admin/Repository/_BizTalkC4WizardModal.cshtml"

    StandardViewModal modal = new StandardViewModal
    {
        ModalId = "BizTalkC4WizardModal",
        AriaLabelledBy = "bizTalkC4WizardModalLabel",
        Title = "Generate C4 Diagrams from BizTalk",
        Icon = "<i class=\"far fa-fw fa-diagram-nested\"></i>",
        JSManager = "bizTalkWizardModal"
    };

#line default
#line hidden
#nullable disable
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
#nullable restore
#line (1,2)-(1,69) 10 "C:/Source/Gallerel.AspNetCoreClient.231/Gallerel.WebClientCore/Views/Shared/Admin/Repository/_BizTalkC4WizardModal.cshtml"
Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", modal));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            <div class=""modal-body"">
                <!-- Step Wizard Header -->
                <div class=""stepwizard mb-3"">
                    <div class=""nav stepwizard-row setup-panel"">
                        <div class=""stepwizard-step"">
                            <a class=""btn btn-circle"" ng-class=""wizardStep >= 1 ? 'btn-success' : 'btn-secondary disabled'"" ng-click=""goToStep(1)"">1</a>
                            <p>Environment</p>
                        </div>
                        <div class=""stepwizard-step"">
                            <a class=""btn btn-circle"" ng-class=""wizardStep >= 2 ? 'btn-success' : 'btn-secondary disabled'"" ng-click=""goToStep(2)"">2</a>
                            <p>Options</p>
                        </div>
                        <div class=""stepwizard-step"">
                            <a class=""btn btn-circle"" ng-class=""wizardStep >= 3 ? 'btn-success' : 'btn-secondary disabled'"" ng-click=""goToStep(3)"">3</a>
                            <p>Application</p>
                        </div>
              ");
            WriteLiteral(@"          <div class=""stepwizard-step"">
                            <a class=""btn btn-circle"" ng-class=""wizardStep >= 4 ? 'btn-success' : 'btn-secondary disabled'"" ng-click=""goToStep(4)"">4</a>
                            <p>Grounding</p>
                        </div>
                        <div class=""stepwizard-step"">
                            <a class=""btn btn-circle"" ng-class=""wizardStep >= 5 ? 'btn-success' : 'btn-secondary disabled'"" ng-click=""goToStep(5)"">5</a>
                            <p>Diagrams</p>
                        </div>
                        <div class=""stepwizard-step"">
                            <a class=""btn btn-circle"" ng-class=""wizardStep >= 6 ? 'btn-success' : 'btn-secondary disabled'"" ng-click=""goToStep(6)"">6</a>
                            <p>Confirm</p>
                        </div>
                    </div>
                </div>

                <!-- Step 1: Select BizTalk Environment -->
                <div ng-show=""wizardStep === 1"">
                    <h6>Select BizTalk Environment</h6>
                    <");
            WriteLiteral(@"p class=""text-muted small"">Choose the active BizTalk environment to generate diagrams from.</p>

                    <div class=""alert alert-warning"" ng-show=""environments.length === 0 && !loadingEnvironments && !environmentError"">
                        <i class=""far fa-fw fa-exclamation-triangle""></i> <strong>No active BizTalk environments found.</strong>
                        Configure BizTalk Log Agents with Management Database connection details to enable environment discovery.
                    </div>
                    <div class=""alert alert-danger"" ng-show=""environmentError"">
                        <i class=""far fa-fw fa-exclamation-circle""></i> {{environmentError}}
                    </div>
                    <div ng-show=""loadingEnvironments"">
                        <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading BizTalk environments...
                    </div>
                    <div class=""list-group"" ng-show=""environments.length > 0"">
                        <button typ");
            WriteLiteral(@"e=""button"" class=""list-group-item list-group-item-action""
                           ng-repeat=""env in environments""
                           ng-class=""{'active': selectedEnvironment === env}""
                           ng-click=""selectEnvironment(env)"">
                            <div class=""d-flex w-100 justify-content-between"">
                                <h6 class=""mb-1""><i class=""far fa-fw fa-server""></i> {{env.Name}}</h6>
                                <small class=""text-nowrap"">Value ID: {{env.LogAgentValueId}}</small>
                            </div>
                            <p class=""mb-1 small text-muted"" ng-show=""env.Description"">{{env.Description}}</p>
                        </button>
                    </div>
                    <div class=""mt-2"" ng-show=""environmentSkipped && selectedEnvironment"">
                        <span class=""badge badge-info""><i class=""fa fa-forward""></i> Auto-selected: {{selectedEnvironment.Name}}</span>
               ");
            WriteLiteral(@"     </div>
                </div>

                <!-- Step 2: Generation Options -->
                <div ng-show=""wizardStep === 2"">
                    <h6>Generation Options</h6>
                    <p class=""text-muted small"">Choose how much Gallerel repository and monitoring wiring the generated diagrams should create.</p>

                    <div class=""card mb-3"">
                        <div class=""card-body py-3"">
                            <div class=""custom-control custom-checkbox"">
                                <input type=""checkbox""
                                       class=""custom-control-input""
                                       id=""biztalkGenerateRepositoryArtifacts""
                                        ng-model=""generateGallerelRepositoryArtifacts""
                                        ng-change=""onGenerateRepositoryArtifactsChanged()"" />
            ");
            WriteLiteral(@"                    <label class=""custom-control-label"" for=""biztalkGenerateRepositoryArtifacts"">
                                    Generate Gallerel Repository Artifacts
                                </label>
                            </div>
                            <div class=""small text-muted mt-1"">
                                Reuse existing Gallerel entities when they already exist; otherwise create the supported repository items for generated nodes.
                            </div>
                        </div>
                    </div>

                    <div class=""card"">
                        <div class=""card-body py-3"">
                            <div class=""custom-control custom-checkbox"">
                                <input type=""checkbox""
                                       class=""custom-control-input""
                                   ");
            WriteLiteral(@"    id=""biztalkAddMonitoring""
                                       ng-model=""addMonitoring""
                                       ng-change=""onAddMonitoringChanged()""
                                       ng-disabled=""loadingBizTalkMonitorAgents || bizTalkMonitorAgents.length === 0"" />
                                <label class=""custom-control-label"" for=""biztalkAddMonitoring"">
                                    Add Monitoring
                                </label>
                            </div>
                            <div class=""small text-muted mt-1"">
                                Associate matching existing Monitoring Resources to generated services.
                            </div>

                            <div class=""alert alert-warning py-2 mt-3 mb-0"" ng-show=""!loadingBizTalkMonitorAgents && bizTalkMonitorAgents.length === 0"">
                                <i class=""far fa-fw fa-exclamation-triangle""></i>
            ");
            WriteLiteral(@"                    Add Monitoring is unavailable because no BizTalk Monitoring Agent could be found.
                            </div>

                            <div class=""alert alert-danger py-2 mt-3 mb-0"" ng-show=""bizTalkMonitorAgentError"">
                                <i class=""far fa-fw fa-exclamation-circle""></i> {{bizTalkMonitorAgentError}}
                            </div>

                            <div class=""mt-3"" ng-show=""loadingBizTalkMonitorAgents"">
                                <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading BizTalk monitoring agents...
                            </div>

                            <div class=""form-group mt-3"" ng-show=""addMonitoring && bizTalkMonitorAgents.length > 1"">
                                <label for=""biztalkMonitorAgent"">BizTalk Monitoring Agent</label>
                                <select class=""custom-selec");
            WriteLiteral(@"t"" id=""biztalkMonitorAgent"" ng-model=""selectedBizTalkMonitorAgentId"">
                                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "94c07a2bca7b4a9a1bd63c52bb35a08df5c0511290cf1bff10489ac31781c3a114612", async() => {
                WriteLiteral("-- Select BizTalk Monitoring Agent --");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "94c07a2bca7b4a9a1bd63c52bb35a08df5c0511290cf1bff10489ac31781c3a115863", async() => {
                WriteLiteral("\r\n                                        {{agent.Name}}\r\n                                    ");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                                </select>
                            </div>

                            <div class=""mt-3"" ng-show=""addMonitoring && bizTalkMonitorAgents.length === 1 && bizTalkMonitorAgents[0]"">
                                <span class=""badge badge-info"">Selected: {{bizTalkMonitorAgents[0].Name}}</span>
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
           ");
            WriteLiteral(@"                         Generate BizTalk Snapshot Provenance Custom Metadata
                                </label>
                            </div>
                            <div class=""small text-muted mt-1"">
                                Attach the machine-readable ""BizTalk Snapshot Provenance"" custom metadata payload on generated diagrams.
                            </div>
                        </div>
                    </div>
                </div>

                <!-- Step 3: Select BizTalk Applications -->
                <div ng-show=""wizardStep === 3"">
                    <h6>Select BizTalk Applications</h6>
                    <p class=""text-muted small"">Search and select one or many real BizTalk applications to define the generation scope.</p>

                    <div class=""form-group"">
                        <label for=""biztalkAppSearch"">Search Applications</label>
                        <input type=""text"" class=""form-control"" id=""biztalkAppSearch""
             ");
            WriteLiteral(@"                  placeholder=""Type to search BizTalk applications...""
                               ng-model=""applicationFilter""
                               ng-change=""searchApplications()"" />
                    </div>
                    <div ng-show=""loadingApplications"">
                        <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading applications...
                    </div>
                    <div class=""alert alert-danger"" ng-show=""applicationError"">
                        <i class=""far fa-fw fa-exclamation-circle""></i> {{applicationError}}
                    </div>
                    <div class=""alert alert-danger"" ng-show=""applicationValidationErrors.length > 0"" data-testid=""biztalk-wizard-application-validation"">
                        <i class=""far fa-fw fa-exclamation-circle""></i>
                        <strong>Review the selected BizTalk applications.</strong>
                        <ul class=""mb-0 mt-2 pl-");
            WriteLiteral(@"3"">
                            <li ng-repeat=""message in applicationValidationErrors track by $index"">{{message}}</li>
                        </ul>
                    </div>
                    <div class=""alert alert-info"" ng-show=""!loadingApplications && applications.length === 0 && !applicationError"">
                        <i class=""far fa-fw fa-info-circle""></i> <strong>No applications found</strong> in the selected BizTalk environment<span ng-show=""selectedEnvironment""> ({{selectedEnvironment.Name}})</span>.
                        Verify that the BizTalk Management Database contains deployed applications.
                    </div>
                    <div class=""list-group"" style=""max-height: 300px; overflow-y: auto;"" ng-show=""filteredApplications.length > 0"">
                        <button type=""button"" class=""list-group-item list-group-item-acti");
            WriteLiteral(@"on""
                                ng-repeat=""app in filteredApplications track by app.Name""
                                ng-class=""{'active': isApplicationSelected(app)}""
                                ng-click=""toggleApplicationSelection(app)"">
                            <div class=""d-flex w-100 justify-content-between"">
                                <h6 class=""mb-1"">{{app.Name}}</h6>
                                <small class=""text-nowrap"">
                                    <span class=""badge badge-success mr-2"" ng-show=""isApplicationSelected(app)"">
                                        <i class=""fa fa-check""></i> Selected
                                    </span>
                                    <span ng-show=""app.ReceivePortCount > 0 || app.ReceiveLocationCount > 0 || app.OrchestrationCount > 0 || app.SendPortGroupCount > 0 || app.SendPortCount > 0"">
                                        <span class=""badge badge-light"" title=""Receive Ports"">RP" +
                    ": {{app.ReceivePortCount}}</span>\r\n       " +
                    @"                                 <span class=""badge badge-light"" title=""Receive Locations"">RL: {{app.ReceiveLocationCount}}</span>
                                        <span class=""badge badge-light"" title=""Orchestrations"">O: {{app.OrchestrationCount}}</span>
                                        <span class=""badge badge-light"" title=""Send Port Groups"">SPG: {{app.SendPortGroupCount}}</span>
                                        <span class=""badge badge-light"" title=""Send Ports"">SP: {{app.SendPortCount}}</span>
                                    </span>
                                </small>
                            </div>
                            <p class=""mb-1 small"" ng-show=""app.Description"">{{app.Description}}</p>
                        </button>
                    </div>

                    <div class=""card mt-3"" ng-show=""selectedApplications.length > 0"" data-testid=""biztalk-wizard-sele" +
                    @"ction-preview"">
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
                                <dd class=""col-sm-8"" data-testid=""biztalk-wizard-selection-scope""" +
                    ">{{getSelectionListText()}}</dd>\r\n                                <dt class=\"col-sm-4\">Target set preview</dt>\r\n                                <dd class=\"col-sm" +
                    "-8\" data-testid=\"biztalk-wizard-selection-set-name\">{{getSuggestedSetName()}}</dd>\r\n                            </dl>\r\n                            <div class=\"mt-2\">\r\n                                " +
                    "<span class=\"badge badge-success mr-2 mb-2\"\r\n                                      " +
                    "ng-repeat=\"app in selectedApplications track by app.Name\">{{app.Name}}</span>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                " +
                    @"</div>

                <!-- Step 4: Entity Grounding (Application or System) -->
                <div ng-show=""wizardStep === 4"">
                    <h6>Entity Grounding <span class=""badge badge-secondary"">Optional</span></h6>
                    <p class=""text-muted small"">Container/Component diagrams are generated per selected BizTalk application path. For each path, choose an existing Gallerel System or keep the suggested new one (override supported).</p>

                    <div class=""alert alert-info"" ng-show=""!generateGallerelRepositoryArtifacts"">
                        <i class=""far fa-fw fa-info-circle""></i>
                        Grounding is skipped because <strong>Generate Gallerel Repository Artifacts</strong> is disabled.
                        You can continue without selecting scope targets.
                    </div>

                    <div ng-show=""generateGallerelRepositoryA" +
                    @"rtifacts"">
                        <div class=""alert alert-info py-2"" ng-show=""loadingApplicationGrounding"">
                            <i class=""far fa-fw fa-spin fa-code-commit""></i> Resolving suggested Systems for selected BizTalk applications...
                        </div>

                        <div class=""accordion"" id=""biztalkGroundingAccordion"" data-testid=""biztalk-wizard-grounding-accordion"">
                            <div class=""card mb-3"" ng-repeat=""plan in applicationGroundingPlans track by plan.BizTalkApplicationName"" data-testid=""biztalk-wizard-grounding-plan"">
                                <div class=""card-header clickable py-2""
                                     id=""biztalkGroundingHeading{{$index}}""
                                     data-toggle=""collapse""
                                     data-target=""#biztalkGroundingCollapse{{$index}}""
                                     aria-expanded=""true""
                                     aria-controls=""biztalkGroundingCollapse{{$index}}""
                                     style=""cursor: pointer;"">
                                    <div class=""d-flex justify-content-between align-items-start"">
                                        <div>
                                            <h6 class=""mb-1"">{{plan.BizTalkApplicationName}}</h6>
                       " +
                    "                     <p class=\"mb-0 small text-muted\">Container/Component path scope target (System)</p>" +
                    @"
                                        </div>
                                        <div class=""ml-2 d-flex align-items-center"">
                                            <div class=""accordion-icon mr-2"" aria-hidden=""true"">
                                                <i class=""accordion-close fas fa-fw fa-chevron-right""></i>
                                                <i class=""accordion-open fas fa-fw fa-chevron-down""></i>
                                            </div>
                                            <span class=""badge badge-success"" ng-show=""plan.SelectedSystem && plan.SelectedSystem.SystemId"">Existing</span>
                                            <span class=""badge badge-warning"" ng-show=""!plan.SelectedSystem || !plan.SelectedSystem.SystemId"">New on generate</span>
                                        </div>
                                    </div>
                                </div>

                                <div id=""biztalkGroundingCollapse{{$index}}""
                                     class=""collap" +
                    @"se show""
                                     aria-labelledby=""biztalkGroundingHeading{{$index}}""
                                     data-parent=""#biztalkGroundingAccordion"">
                                    <div class=""card-body py-3"">
                                        <div class=""form-group mb-2"">
                                            <div class=""form-label"">Gallerel System (override)</div>
                                            <ui-select ng-model=""plan.SelectedSystem""
                                                       on-select=""onGroundingSystemSelected(plan)""
                                                       theme=""bootstrap""
                                                       spinner-enabled=""true""
                                                       spinner-class=""far fa-spin fa-code-commit ui-select-spin"">
                                                <ui-select-match placeholder=""-- Select existing system (optional) --"" allow-clear=""true"">{{$select.selected.Name}}</ui-select-match>
                                                <ui-select-choices repeat=""item in sele" +
                    @"ctDirectorScopeSystems.values track by item.SystemId""
                                                                   refresh=""selectDirectorScopeSystems.load($select)""
                                                                   refresh-delay=""200""
                                                                   data-when-scrolled=""selectDirectorScopeSystems.loadMore()"">
                                                    <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.SystemId}}</sup></div>
                                                    <div>
                                                        <span ng-bind-html=""item.Name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                                                    </div>
                                                </ui-select-choices>
                                            </ui-select>
                                        </div>

                                        <div class=""custom-control custom-checkbox mb-2"" ng-show=""!plan.SelectedSystem || !plan.SelectedSystem.SystemId"">
                                            <input class=""custom-control-input""
               " +
                    @"                                    type=""checkbox""
                                                   id=""biztalkGroundingCreateMissing{{$index}}""
                                                   ng-model=""plan.CreateIfMissing"" />
                                            <label class=""custom-control-label"" for=""biztalkGroundingCreateMissing{{$index}}"">
                                                Create System if missing
                                            </label>
                                        </div>

                                        <div class=""form-group mb-0"" ng-show=""!plan.SelectedSystem || !plan.SelectedSystem.SystemId"">
                                            <label for=""biztalkGroundingCreateName{{$index}}"">System name for create/reuse</label>
                                            <input type=""text""
                                                   class=""form-control""
                                                   id=""biztalkGroundingCreateName{{$index}}""
                                                 " +
                    "  ng-model=\"plan.SystemNameForCreate\"\r\n                                             " +
                    "      placeholder=\"Enter System name\" />\r\n                                           " +
                    " <small class=\"form-text text-muted\">Suggested: {{plan.ProposedSystemName}}</small>\r\n       " +
                    @"                                 </div>

                                        <div class=""small mt-2"" ng-class=""(plan.SelectedSystem && plan.SelectedSystem.SystemId) || (plan.CreateIfMissing && plan.SystemNameForCreate) ? 'text-success' : 'text-warning'"">
                                            <i class=""far fa-fw fa-check-circle"" ng-if=""(plan.SelectedSystem && plan.SelectedSystem.SystemId) || (plan.CreateIfMissing && plan.SystemNameForCreate)""></i>
                                            <i class=""far fa-fw fa-exclamation-triangle"" ng-if=""!((plan.SelectedSystem && plan.SelectedSystem.SystemId) || (plan.CreateIfMissing && plan.SystemNameForCreate))""></i>
                                            {{getGroundingPlanStatus(plan)}}
                                        </div>
      " +
                    "                              </div>\r\n                                </div>\r\n         " +
                    @"                   </div>
                        </div>

                        <div class=""alert alert-warning mt-2 mb-0"" ng-show=""!isApplicationGroundingComplete()"">
                            <i class=""far fa-fw fa-exclamation-triangle""></i>
                            Resolve grounding for each selected BizTalk application path, or disable repository artifact generation.
                        </div>
                    </div>

                    <hr class=""my-4"" />

                    <h6>Integration Landscape</h6>
                    <p class=""text-muted small"">Select or create one Integration for this wizard run. Generated Services and relations can be added to its landscape.</p>

                    <div class=""custom-control custom-checkbox mb-3"">
                        <input type=""checkbox""
                               class=""custom-control-input""
                               id=""biztalkIntegrationLandscapeEnabled""" +
                    "\r\n                               ng-model=\"updateIntegrationLandscape\"\r\n          " +
                    "                     ng-change=\"onUpdateIntegrationLandscapeChanged()\"\r\n                   " +
                    "            data-testid=\"biztalk-wizard-integration-enabled\" />\r\n                        <" +
                    "label class=\"custom-control-label\" for=\"biztalkIntegrationLandscapeEnabled\">\r\n          " +
                    "                  Update Integration Landscape\r\n                        </label>\r\n      " +
                    "                  <small class=\"form-text text-muted\">Enabled by default. Uncheck to skip" +
                    " Integration create/update.</small>\r\n                    </div>\r\n\r\n                 " +
                    "   <div ng-show=\"updateIntegrationLandscape\">\r\n                        <div class=\"form-" +
                    "group\">\r\n                            <label for=\"biztalkTargetIntegration\">Existing Integ" +
                    @"ration</label>
                            <ui-select id=""biztalkTargetIntegration""
                                       ng-model=""$parent.selectedTargetIntegration""
                                       on-select=""onTargetIntegrationSelected()""
                                       theme=""bootstrap""
                                       spinner-enabled=""true""
                                       spinner-class=""far fa-spin fa-code-commit ui-select-spin"">
                                <ui-select-match placeholder=""-- Select integration --"" allow-clear=""true"">{{$select.selected.Name}}</ui-select-match>
                                <ui-select-choices repeat=""item in selectDirectorIntegrations.values track by item.IntegrationId""
                                                   refresh=""selectDirectorIntegrations.load($select)""
                                                   refresh-delay=""200""
                                                   data-when-scrolled=""selectDirectorIntegrations.loadMore()"">
                                    <div class=""float-right align-top""><sup class=""badge badge-ligh" +
                    "t badge-50 badge-sm align-top mt-1\">Id: {{item.IntegrationId}}</sup></div>\r\n            " +
                    "                        <div>\r\n                                        <span ng-bind" +
                    "-html=\"item.Name | highlightHtmlSafe: $select.search\" class=\"ui-select-longwords\"></span" +
                    ">\r\n                                    </div>\r\n                                </ui-select-ch" +
                    @"oices>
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
                        </div>

                        <div class=""alert alert-warning mt-3 mb-0"" ng-show=""!isIntegrationSelectionComplete()"">
                            <i class=""far fa-fw fa-exclamation-triangle""></i>
                            Integration update is enabled, but no Integration is select" +
                    "ed or named.\r\n                        </div>\r\n                    </div>\r\n             " +
                    @"   </div>

                <!-- Step 5: Select Diagram Types (loaded from recommendations API) -->
                <div ng-show=""wizardStep === 5"">
                    <h6>Select Diagram Types</h6>
                    <p class=""text-muted small"">Choose which C4 diagram types to generate. Defaults include Context, Container, and Component. Landscape is default for multi-application snapshots and optional for single-application snapshots. Dynamic is selected only when runtime evidence exists.</p>

                    <div class=""alert alert-info py-2"" data-testid=""biztalk-wizard-diagram-guidance"">
                        <i class=""far fa-fw fa-info-circle""></i>
                        <strong>Context</strong>, <strong>Container</strong>, and <strong>Component</strong> are always part of the BizTalk snapshot defaults.
                        <strong>Landscape</strong> is included by default for multi-application runs, and <strong>Dynamic</strong> is added only when runtime activity is available.
                    </div>

                    <div ng-show=""loadingRecommendations"">");
            WriteLiteral(@"
                        <i class=""far fa-fw fa-spin fa-code-commit""></i> Loading diagram recommendations...
                    </div>
                    <div class=""alert alert-danger"" ng-show=""recommendationError"">
                        <i class=""far fa-fw fa-exclamation-circle""></i> {{recommendationError}}
                    </div>
                          <div class=""list-group"" ng-show=""diagramTypeOptions.length > 0"" data-testid=""biztalk-wizard-diagram-types"">
                           <div class=""list-group-item list-group-item-action d-flex align-items-start""
                             ng-repeat=""dt in diagramTypeOptions""
                             data-testid=""{{'biztalk-wizard-diagram-type-' + dt.key}}""
                             ng-class=""{'disabled text-muted': dt.disabled, 'list-group-item-light': dt.disabled}""
                             style=""cursor: default;"">
                            <div class=""custom-control custom-checkbox mr-2 mt-1"">
   ");
            WriteLiteral(@"                             <input type=""checkbox""
                                    class=""custom-control-input""
                                    style=""left:0;""
                                    id=""biztalkWizardDiagramTypeCheckbox{{$index}}""
                                    ng-model=""dt.selected""
                                    ng-disabled=""dt.disabled""
                                    data-testid=""{{'biztalk-wizard-diagram-type-checkbox-' + dt.key}}"" />
                                <label class=""custom-control-label"" for=""biztalkWizardDiagramTypeCheckbox{{$index}}"">
                                    <span class=""sr-only"">Select {{dt.label}}</span>
                                </label>
                            </div>
                            <div class=""flex-grow-1"">
                                <div class=""d-flex justify-content-between align-items-center"">
                                    <strong>{{dt.label}}</strong>
                                    <span>
    ");
            WriteLiteral(@"                                    <span class=""badge badge-info mr-1"" ng-show=""dt.isAutoSelectedByRecommendation"">Runtime-backed</span>
                                    </span>
                                </div>
                                <p class=""mb-0 small text-muted"">{{dt.description}}</p>
                                <p class=""mb-0 small"" ng-show=""dt.reason""
                                   data-testid=""{{'biztalk-wizard-diagram-type-reason-' + dt.key}}""
                                   ng-class=""dt.isRecommended ? 'text-success' : 'text-warning'"">
  " +
                    "                                  <i class=\"fas fa-fw fa-check-circle\" ng-if=\"dt.isRecomme" +
                    "nded\"></i>\r\n                                    <i class=\"fas fa-fw fa-info-circle\" ng-if" +
                    "=\"!dt.isRecommended\"></i>\r\n                                    {{dt.reason}}\r\n           " +
                    "                     </p>\r\n                                <p class=\"mb-0 small text-danger" +
                    "\" ng-show=\"dt.disabled\">\r\n                                    <i class=\"far fa-fw fa-ban\"></i" +
                    "> Runtime evidence is required before this diagram type can be generated.\r\n               " +
                    "                 </p>\r\n\r\n                                <div class=\"card border-light mt-3" +
                    @"""" +
                    @"
                                     data-testid=""biztalk-wizard-runtime-evidence-filters""
                                     ng-if=""dt.key === 'dynamic' && dt.selected"">
                                    <div class=""card-body py-3"">
                                        <div class=""d-flex flex-column flex-lg-row justify-content-between align-items-lg-start"">
                                            <div class=""pr-lg-3"">
                                                <h6 class=""mb-1"">Dynamic runtime evidence</h6>
                                                <p class=""text-muted small mb-0"">
                                                    Adjust the DTA search window and refresh Dynamic eligibility without restarting the wizard.
                                                </p>
                                            </div>
                                            <button type=""button""
                                                    class=""btn btn-success btn-sm mt-3 mt-lg-0""
                                ");
            WriteLiteral(@"                    ng-click=""refreshRecommendations()""
                                                    ng-disabled=""loadingRecommendations""
                                                    data-testid=""biztalk-wizard-refresh-recommendations"">
                                                <span ng-class=""{ 'fa-spin': loadingRecommendations }"" aria-hidden=""true"">
                                                    <i class=""far fa-fw fa-arrow-rotate-left""></i>
                                                </span>
                                                Refresh Dynamic eligibility
                                            </button>
                                        </div>

                                        <div class=""form-row mt-3"">
                                            <div class=""col-12 col-lg-8"">
                                                <label for=""biztalkWizardRuntimeEvidenceDateRange");
            WriteLiteral("\">DTA evidence window</label>\r\n                                                <d" +
                    @"iv class=""flowSearchDateTimeContainer"">
                                                    <div class=""input-group"">
                                                        <div class=""input-group-prepend"">
                                                            <button type=""button"" class=""btn btn-outline-primary"" ng-click=""showRuntimeEvidenceDateRangePicker()"">
                                                                <i class=""far fa-calendar-alt""></i>
                                                            </button>
                                                        </div>
                                                        <input type=""text""
                                                               id=""biztalkWizardRuntimeEvidenceDateRange""
                                                          ");
            WriteLiteral("     class=\"form-control\"\r\n                                                         " +
                    "      name=\"biztalkWizardRuntimeEvidenceDateRange\"\r\n                                    " +
                    "                           ng-model=\"runtimeEvidenceFilters.rangeText\"\r\n                " +
                    "                               ng-change=\"onRuntimeEvidenceRangeInputChanged()\"\r\n       " +
                    "                                        autocomplete=\"off\"\r\n                         " +
                    "                      data-testid=\"biztalk-wizard-runtime-evidence-range\" />\r\n           " +
                    "                         </div>\r\n                                                </div>\r" +
                    "\n                                                <div class=\"small text-black-50 mt-1\">\r\n " +
                    @"                                                   Example: ");
#nullable restore
#line (482,73)-(482,96) 5 "C:/Source/Gallerel.AspNetCoreClient.231/Gallerel.WebClientCore/Views/Shared/Admin/Repository/_BizTalkC4WizardModal.cshtml"
Write(System.DateTime.Now.Year);

#line default
#line hidden
#nullable disable
            WriteLiteral("-05-17 10:10:00 - ");
#nullable restore
#line (482,114)-(482,137) 5 "C:/Source/Gallerel.AspNetCoreClient.231/Gallerel.WebClientCore/Views/Shared/Admin/Repository/_BizTalkC4WizardModal.cshtml"
Write(System.DateTime.Now.Year);

#line default
#line hidden
#nullable disable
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
                                                       class=""form-control");
            WriteLiteral(@"""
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

                                        <div class=""alert alert-warning py-2 mt-3 mb-0""
               ");
            WriteLiteral(@"                              ng-show=""hasPendingRecommendationRefresh""
                                             data-testid=""biztalk-wizard-runtime-evidence-pending"">
                                            <i class=""far fa-fw fa-exclamation-triangle""></i>
                                            Refresh Dynamic eligibility to apply the updated DTA window before continuing.
                                        </div>
                                        <div class=""alert alert-danger py-2 mt-3 mb-0""
                                             ng-show=""runtimeEvidenceFilters.validationError""
                                             data-testid=""biztalk-wizard-runtime-evidence-validation"">
                                            <i class=""far fa-fw fa-exclamation-circle""></i> {{runtimeEvidenceFilters.validationError}}
                                        </div>
                            ");
            WriteLiteral(@"            <div class=""alert alert-info py-2 mt-3 mb-0""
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

                <!-- Step 6: Confirm & Generate" +
                    " -->\r\n                <div ng-show=\"wizardStep === 6\">\r\n                    <h6>Confirm " +
                    "Generation</h6>\r\n                    <p class=\"text-muted small\">Review and confirm the" +
                    " C4 diagram generation settings.</p>\r\n\r\n                    <div class=\"form-group\">\r\n      " +
                    "                  ");
#nullable restore
#line (624,25)-(624,288) 5 "C:/Source/Gallerel.AspNetCoreClient.231/Gallerel.WebClientCore/Views/Shared/Admin/Repository/_BizTalkC4WizardModal.cshtml"
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4DiagramSetSelectorPanel", new C4DiagramSetSelectorPart
                                {
                                    SelectorHelpText = "Reuse an existing set or create a new one for this BizTalk snapshot. BizTalk generation defaults to Free Draw mode.",
                                    NameInputId = "bizTalkCreateNewSetNameInput",
                                    DescriptionInputId = "bizTalkCreateNewSetDescInput",
                                    ShowNewSetModeHint = true,
                                    NewSetModeHintText = "If you create a new set in this wizard, it will be created in Free Draw mode."
                                }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                        <div class=""alert alert-warning mt-2 mb-0"" ng-if=""!hasDiagramSetSelection()"" data-testid=""biztalk-wizard-set-missing-alert"">
                            <i class=""far fa-fw fa-exclamation-triangle text-warning""></i>
                            <strong>No target Diagram Set selected.</strong> Select an existing set or create a new one before generating.
                        </div>
                        <div class=""alert alert-info mt-2 mb-0"" ng-if=""createSelectedSet"" data-testid=""biztalk-wizard-existing-set-info"">
                            <i class=""far fa-fw fa-circle-info""></i>
                            Existing diagrams in this set are left untouched; the BizTalk diagrams are added alongside them.
                            <span ng-if=""createSelectedSet.DiagramMode === 1"">The set stays <strong>Layered</strong>; the imported diagrams are created in <strong>Free Draw</strong> mode.</span>
                        </div>
                    </div>

                    <div class=""card"">
               ");
            WriteLiteral(@"         <div class=""card-body"">
                            <dl class=""row mb-0"">
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-leaf text-black-50""></i> Environment</dt>
                                <dd class=""col-sm-8"">{{selectedEnvironment.Name}}</dd>
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-sitemap text-black-50""></i> Application Scope</dt>
                                <dd class=""col-sm-8"" data-testid=""biztalk-wizard-confirm-scope"">
                                    <strong>{{getConfirmScopeSummary()}}</strong>
                                    <br />
                                    <span>{{getSelectionListText()}}</span>
                                </dd>
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-diagram-nested text-black-50""></i> Target Set</dt>
                                <dd class=""col-sm-8"" data-testid=""biztalk-wizard-confirm-set-name"">
  " +
                    @"                                  <span ng-if=""hasDiagramSetSelection()"">{{getResolvedDiagramSetName()}}</span>
                                    <span ng-if=""!hasDiagramSetSelection()"" class=""text-warning"">
                                        <i class=""far fa-fw fa-exclamation-triangle""></i> No diagram set selected
                                    </span>
                                </dd>
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-layer-group text-black-50""></i> Generation Model</dt>
                                <dd class=""col-sm-8"" data-testid=""biztalk-wizard-confirm-output-model"">{{getSelectionSummaryText()}}</dd>
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-cube text-black-50""></i> Repository Artifacts</dt>
                                <dd class=""col-sm-8"">
                                    {{generateGallerelRepositoryArtifacts ? 'Generate / reuse supported Gallerel repository items' : 'Do" +
                    " not generate Gallerel repository items'}}\r\n                                </dd>\r\n  " +
                    "                              <dt class=\"col-sm-4\"><i class=\"far fa-fw fa-monitor-heart-" +
                    @"rate text-black-50""></i> Monitoring</dt>
                                <dd class=""col-sm-8"">
                                    <span ng-show=""addMonitoring"">Add Monitoring</span>
                                    <span ng-show=""!addMonitoring"">Monitoring not enabled</span>
                                    <span ng-show=""addMonitoring && bizTalkMonitorAgents.length === 1""> - {{bizTalkMonitorAgents[0].Name}}</span>
                                    <span ng-show=""addMonitoring && bizTalkMonitorAgents.length > 1 && selectedBizTalkMonitorAgentId""> - {{getSelectedBizTalkMonitorAgentName()}}</span>
                                </dd>
                                 <dt class=""col-sm-4""><i class=""far fa-fw fa-link text-black-50""></i> Grounding</dt>
                                 <dd class=""col-sm-8"">
                                     <span>{{" +
                    @"getGroundingSummaryText()}}</span>
                                 </dd>
                                 <dt class=""col-sm-4""><i class=""far fa-fw fa-clock text-black-50""></i> Dynamic evidence window</dt>
                                 <dd class=""col-sm-8"" data-testid=""biztalk-wizard-confirm-runtime-window"">
                                     <span ng-show=""isDynamicDiagramSelected()"">{{getAppliedRuntimeEvidenceWindowSummary()}}</span>
                                     <span ng-show=""!isDynamicDiagramSelected()"">Not applicable (Dynamic not selected)</span>
                                 </dd>
                                <dt class=""col-sm-4""><i class=""far fa-fw fa-puzzle-piece text-black-50""></i> Integration</dt>
                                <dd class=""col-sm-8"" data-testid=""biztalk-wizard-confirm-integration"">{{getIntegrationSummaryText()}}</dd>
                                 <dt class=""col-sm-4""><i class=""far fa-fw fa-diagram-project text-black-50""></i> Diagram Types</dt>
                " +
                    @"                 <dd class=""col-sm-8"">
                                     <div class=""list-group list-group-flush"" data-testid=""biztalk-wizard-confirm-diagram-summary"">
                                        <div class=""list-group-item px-0 py-2"" ng-repeat=""dt in getSelectedDiagramTypes()""
                                             data-testid=""{{'biztalk-wizard-confirm-diagram-' + dt.key}}"">
                                            <div class=""d-flex justify-content-between align-items-center"">
                                                <strong>{{dt.label}}</strong>
                                                <span>
                                                    <span class=""badge badge-info"" ng-show=""dt.isAutoSelectedByRecommendation"">Runtime-backed</span>
                                                </span>
                                            </div>
                                            " +
                    @"    <p class=""mb-0 small text-muted"">{{dt.description}}</p>
                                            <p class=""mb-0 small"" ng-show=""dt.reason""
                                               ng-class=""dt.isRecommended ? 'text-success' : 'text-warning'"">
                                                <i class=""fas fa-fw fa-check-circle"" ng-if=""dt.isRecommended""></i>
                                                <i class=""fas fa-fw fa-info-circle"" ng-if=""!dt.isRecommended""></i>
                                                {{dt.reason}}
                                            </p>
                                        </div>
                                    </div>
                                </dd>
                            </dl>
                        </div>
                    </div>

                    <div class=""alert alert-info mt-3"" ng-show=""generating"">
                        <i class=""far fa-fw fa-spin fa-code-commit""></i> Generating C4 diagrams...
                    </div>
                    <div class=""alert alert-succ" +
                    "ess mt-3\" ng-show=\"generationResult\">\r\n                        <i class=\"fas fa-check-cir" +
                    "cle\"></i>\r\n                        Successfully created <strong>{{generationResult.Dia" +
                    "gramsCreated}}</strong> diagram(s) in Diagram Set <strong>#{{generationResult.DiagramSetId}}" +
                    @"</strong>.
                        <br />
                        <a ng-href=""{{generationResult.RedirectUrl}}"" class=""alert-link"">
                            <i class=""far fa-fw fa-arrow-right""></i> View Diagram Set
                        </a>
                    </div>

                    <!-- Conflict resolution UI (HTTP 409) -->
                    <div class=""alert alert-warning mt-3"" ng-show=""conflictInfo"" data-testid=""biztalk-wizard-conflict-alert"">
                        <i class=""far fa-fw fa-exclamation-triangle""></i>
                        <strong>Name conflict:</strong> {{conflictInfo.Message}}
                        <br /><small>Existing Diagram Set ID: {{conflictInfo.ExistingDiagramSetId}}</small>
                        <hr class=""my-2"" />
                        <p class=""mb-2"">How would you like to proceed?</p>
                        <button type=""button"" class=""btn btn-sm btn-success mr-2"" ng-click=""resolveConflict('update')""
                                ng-disabled=""generating"">
                            <i class=""far fa-fw fa-plus""></i> Add to Existing Set
                        </button>
                        <bu" +
                    @"tton type=""button"" class=""btn btn-sm btn-info"" ng-click=""resolveConflict('new-version')""
                                ng-disabled=""generating"">
                            <i class=""far fa-fw fa-plus""></i> Create New Version
                        </button>
                    </div>

                    <div class=""alert alert-danger mt-3"" ng-show=""generationError"">
                        <i class=""far fa-exclamation-triangle""></i> {{generationError}}
                    </div>
                </div>
            </div>
            <div class=""modal-footer"">
                <button type=""button"" class=""btn btn-primary"" ng-click=""modal.close(true)""><i class=""fas fa-fw fa-times""></i> {{generationResult ? 'Close' : 'Cancel'}}</button>
                <button type=""button"" class=""btn btn-primary"" ng-show=""wizardStep > 1 && !generating && !generationResult""
                        ng-click=""previousStep()"">
                    <i class=""fa fa-arrow-left""></i> Back
                </button>
                <button type=""button"" class=""btn btn-success"" ng-");
            WriteLiteral(@"show=""wizardStep < 6""
                        ng-disabled=""!canAdvance()""
                        ng-click=""nextStep()"">
                    Next <i class=""fa fa-arrow-right""></i>
                </button>
                <button type=""button"" class=""btn btn-success"" ng-show=""wizardStep === 6 && !generating && !generationResult && !conflictInfo""
                        ng-disabled=""!canGenerateBizTalk()""
                        ng-click=""generate()"">
                    <i class=""far fa-fw fa-diagram-nested""></i> Generate
                </button>
                <a ng-show=""generationResult"" ng-href=""{{generationResult.RedirectUrl}}"" class=""btn btn-primary"">
                    <i class=""far fa-fw fa-arrow-right""></i> Go to Diagram Set
                </a>
            </div>
        </div>
    </div>
</div>
");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
