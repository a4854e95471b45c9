/*
 * Renders the Steps side panel of the diagram editor as an HTML fragment whose behaviour lives
 * entirely in an AngularJS scope. The markup reads stepsConnectors, stepIssueCount and the _st
 * state object, and it calls scope functions such as stToggle, highlightStep and
 * saveStepConnector. ExecuteAsync writes the markup from top to bottom and inserts the shared
 * panel header partial between the tab button and the list body, so the header lands inside the
 * card. Nothing here keeps server-side state between renders, so every scope name written into the
 * markup must be defined by the Angular controller that owns this part of the page.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Authorization;
    using global::Gallerel.Libraries.Authorization.Policies;
#line hidden
    using global::System.Net.Mail;
    using global::System.Security.Claims;
    using global::Microsoft.AspNetCore.Hosting;
    using global::ICSharpCode.SharpZipLib.Zip;
    using global::Newtonsoft.Json;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.Libraries.Model.Config;
    using global::Gallerel.Libraries.Models.Generic;
    using global::Gallerel.Libraries.SecretManagement;
    using global::Gallerel.Libraries.Authorization;
    using global::Gallerel.WebClientCore.Authorization;
    using global::Gallerel.WebClientCore.Controllers;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Config;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line (1,2)-(22,6) "Views/Shared/Admin/Repository/_C4StepsToolbox.cshtml"
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Parts;
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable

    /// <summary>
    /// The Identifier metadata ties this class to its view path, which is how the view engine finds
    /// it when that path is requested. The page is typed to System.Object, so it reads no server
    /// model and takes all of its data from the Angular scope. CreateNewOnMetadataUpdate makes a
    /// hot-reload edit produce a fresh type instead of patching this one.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_C4StepsToolbox.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__C4StepsToolbox : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::System.Object>
    {
        #line hidden
#pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
#pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// This manager is built on first read rather than with the page. It is bound to the page's
        /// StartTagHelperWritingScope and EndTagHelperWritingScope, which redirect output into a
        /// buffer while a tag helper's body is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The null check means only one instance is ever created per page object, so every
                // tag helper on the page shares one scope stack.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Emits the whole panel in document order. The only await is the header partial, and its
        /// output is written at the point where the call returns, so moving that Write changes
        /// where the header appears in the card.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The whole panel, tab included, exists in the DOM only while stepsConnectors has at
            // least one entry, because ng-if removes the element rather than hiding it. Mouse and
            // focus events both go to stMouseEnter and stMouseLeave, so keyboard focus gets the
            // same enter and leave handling as the pointer. The issue badge starts with the
            // ng-hide class, so it stays hidden until Angular evaluates stepIssueCount > 0 and
            // removes that class.
            WriteLiteral(@"

<!-- Steps toolbox (collapsible / pinnable) -->
<div class=""c4-steps-toolbox""
     ng-if=""stepsConnectors.length > 0""
     ng-class=""{'is-expanded': _st.expanded, 'is-pinned': _st.pinned}""
     ng-mouseenter=""stMouseEnter()""
     ng-mouseleave=""stMouseLeave()""
     ng-focusin=""stMouseEnter()""
     ng-focusout=""stMouseLeave()""
     data-testid=""steps-panel"">

    <button type=""button""
            class=""c4-steps-toolbox-tab""
            ng-click=""stToggle()""
            aria-label=""Toggle steps panel""
            title=""Steps ({{stepsConnectors.length}})"">
        <span class=""c4-steps-toolbox-tab-icon"">
            <i class=""fa-regular fa-fw fa-list-ol""></i>
        </span>
        <span class=""badge badge-dark badge-pill"" title=""{{stepsConnectors.length}} numbered step(s)"">{{stepsConnectors.length}}</span>
        <span class=""c4-steps-toolbox-tab-label"">Steps</span>
        <span class=""badge badge-danger badge-pill ng-hide"" ng-show=""stepIssueCount > 0""
              title=""{{stepIssueCount}} step issue(s): see the Steps panel""
              data-testid=""steps-tab-issue-count"">
            <i class=""far fa-fw fa-hexagon-exclamation""></i> {{stepIssueCount}}
        </span>
    </button>

    <div class=""card"">
        ");
#nullable restore
#line (96,9)-(100,10) "Views/Shared/Admin/Repository/_C4StepsToolbox.cshtml"
    
            // Apart from icons, titles, labels and test ids, every property here is an Angular
            // expression passed as text. Each one is evaluated against the same scope as the rest
            // of this panel, so renaming _st or any st* function means editing these strings too.
            // A typo in them causes no error on the server.
            Write(await Html.PartialAsync("Admin/Repository/Parts/_C4PanelHeader", new C4PanelHeaderPart
            {
                IconClass = "fa-regular fa-fw fa-list-ol",
                Title = "Steps",
                CountExpression = "stepsConnectors.length",
                PanelLabel = "steps panel",
                PinnedExpression = "_st.pinned",
                PinClick = "stTogglePin($event)",
                PinTestId = "steps-pin-btn",
                CloseClick = "stSetExpanded(false)",
                LeadingActions = [
                    new C4PanelHeaderAction
                    {
                         // This action is shown only in designer mode and is disabled while
                         // _st.stepsToolboxSaving is true, so renumbering can't be started during
                         // a save. It names ConfirmModalRenumberSteps as its modal target and has
                         // no click handler of its own.
                         IconClass = "fa-regular fa-arrow-down-1-9",
                         AriaLabel = "Renumber steps",
                         Title = "Renumber all steps. This is a one-way operation and cannot be undone.",
                         TestId = "steps-renumber-header-btn",
                         NgShow = "_st.isDesigner",
                         NgDisabled = "_st.stepsToolboxSaving",
                         ModalTarget = "ConfirmModalRenumberSteps"
                    }
                ],
            }));
        
#line default
#line hidden
#nullable disable
            // Writing track by step.ConnectorId keys each row to its connector, so Angular reuses
            // row elements when the array is reordered. Two steps sharing a ConnectorId would make
            // ng-repeat throw its duplicate-key error. The draggable expression yields undefined
            // outside designer mode or while saving, and ng-attr- drops an attribute whose value
            // is undefined, so those rows are never draggable. The data-step-index attribute and
            // the $index passed to onStepRowKeydown give the handlers the row's position in
            // stepsConnectors.
            WriteLiteral("\r\n\r\n        <div class=\"c4-steps-toolbox-body c4-position-relative\">\r\n            <div class=\"alert alert-light border text-muted small m-2\"\r\n                 ng-if=\"stepsConnectors.length === 0\"\r\n                 data-testid=\"steps-empty-state\">\r\n                <i class=\"fa-regular fa-fw fa-circle-info\"></i>\r\n                No numbered steps found.\r\n            </div>\r\n\r\n            <!-- Duplicate step number warning banner (designer mode only) -->\r\n            <div class=\"c4-steps-duplicate-warning\"\r\n                 ng-show=\"_st.isDesigner && hasDuplicateSteps()\"\r\n                 data-testid=\"steps-duplicate-warning\">\r\n                <i class=\"fa-regular fa-triangle-exclamation\"></i>\r\n                <span class=\"flex-grow-1\">Duplicate step numbers detected</span>\r\n            </div>\r\n\r\n            <!-- Dynamic step issues (D3): shown, never refused -->\r\n            <div class=\"c4-steps-duplicate-warning ng-hide\"\r\n                 ng-show=\"stepIssueCount > 0\"\r\n                 data-testid=\"steps-issue-banner\">\r\n                <i class=\"far fa-hexagon-exclamation\"></i>\r\n                <span class=\"flex-grow-1\">Issues: {{stepIssueCount}}. Steps resolve through the Transport Contracts of their Services and Contracts.</span>\r\n            </div>\r\n\r\n            <!-- Saving overlay shown during batch drag-reorder save -->\r\n            <div class=\"c4-steps-saving-overlay\"\r\n                 ng-show=\"_st.stepsToolboxSaving\"\r\n                 data-testid=\"steps-saving-overlay\">\r\n                <i class=\"far fa-fw fa-spin fa-code-commit\"></i>\r\n            </div>\r\n\r\n            <div class=\"list-group list-group-flush\" ng-if=\"stepsConnectors.length > 0\" data-testid=\"steps-list\">\r\n                <div class=\"list-group-item py-2 px-3 small c4-steps-step-row\"\r\n                     ng-repeat=\"step in stepsConnectors track by step.ConnectorId\"\r\n                     ng-click=\"highlightStep(step.ConnectorId)\"\r\n                     ng-keydown=\"onStepRowKeydown($event, $index)\"\r\n                     ng-class=\"{'is-highlighted': _st.highlightedConnectorId === step.ConnectorId, 'is-step-duplicate': _st.isDesigner && isStepDuplicate(step)}\"\r\n                     ng-attr-draggable=\"{{_st.isDesigner && !_st.stepsToolboxSaving ? 'true' : undefined}}\"\r\n                     data-step-index=\"{{$index}}\"\r\n                     tabindex=\"0\"\r\n                     role=\"button\"\r\n                     title=\"Click to highlight connector on canvas\"\r\n                     data-testid=\"steps-row-{{step.ConnectorId}}\">\r\n                    <div class=\"d-flex align-items-center\">\r\n                        <!-- View mode: static badge -->\r\n                        <span class=\"badge badge-dark mr-2 c4-minw-24\" ng-hide=\"_st.isDesigner\">{{step.RelOrder}}</span>\r\n                        <!-- Designer mode: inline number input -->\r\n                        <input type=\"number\"\r\n                               class=\"form-control form-control-sm c4-step-inline-number mr-2\"\r\n                               ng-show=\"_st.isDesigner\"\r\n                              ");
            // ng-model writes step.RelOrder as the user types, and saveStepConnector(step) runs on
            // blur with whatever is in the model at that moment. Angular validates a number input
            // that has min=1. A value of 0 leaves RelOrder undefined and an empty box leaves it
            // null, never 0, and saveStepConnector receives that value. Calling stopPropagation on
            // click keeps work in the box from firing the row's highlightStep. In view mode the
            // title falls back from Label to Technology to 'Step ' + RelOrder, so a step with
            // neither and RelOrder 3 reads Step 3.
            WriteLiteral(" ng-model=\"step.RelOrder\"\r\n                               ng-class=\"{'is-invalid': step._stepError}\"\r\n                               ng-blur=\"saveStepConnector(step)\"\r\n                               ng-keydown=\"onStepKeydown($event)\"\r\n                               ng-click=\"$event.stopPropagation()\"\r\n                               ng-disabled=\"_st.stepsToolboxSaving\"\r\n                               min=\"1\"\r\n                               placeholder=\"#\"\r\n                               data-testid=\"step-number-input-{{step.ConnectorId}}\" />\r\n                        <div class=\"flex-grow-1 min-width-0\">\r\n                            <!-- View mode: static label -->\r\n                            <span class=\"d-block c4-step-title\" ng-hide=\"_st.isDesigner\" title=\"{{step.Label || step.Technology || ''}}\">\r\n                                <i class=\"far fa-fw fa-tag c4-fs-10\"></i> {{step.Label || step.Technology || 'Step ' + step.RelOrder}}\r\n                            </span>\r\n                            <!-- Design");
            // The label box uses the same blur-save and click isolation as the number box, so
            // leaving either one passes the whole step object to saveStepConnector. The arrow line
            // only reads _sourceName and _targetName from the step.
            WriteLiteral(@"er mode: inline text input -->
                            <input type=""text""
                                   class=""form-control form-control-sm c4-step-inline-label""
                                   ng-show=""_st.isDesigner""
                                   ng-model=""step.Label""
                                   ng-blur=""saveStepConnector(step)""
                                   ng-keydown=""onStepKeydown($event)""
                                   ng-click=""$event.stopPropagation()""
                                   ng-disabled=""_st.stepsToolboxSaving""
                                   placeholder=""Label""
                                   data-testid=""step-label-input-{{step.ConnectorId}}"" />
                            <div class=""c4-steps-node-names""
                                 title=""{{step._sourceName}} → {{step._targetName}}"">
                                {{step._sourceName}} <i class=""fa-regular fa-arrow-right c4-fs-9""></i> {{step._targetName}}
                        ");
            // Protocol takes precedence over Technology when both are set. Angular expressions
            // tolerate a missing DynamicStep and evaluate step.DynamicStep.Issues.length to
            // undefined. So a step without dynamic resolution shows no issue line and raises no
            // error.
            WriteLiteral(@"    </div>
                            <div class=""c4-steps-protocol"" ng-if=""step.Protocol || step.Technology"">
                                <i class=""far fa-fw fa-plug c4-fs-10""></i>
                                <span>{{step.Protocol || step.Technology}}</span>
                            </div>
                            <!-- Dynamic step resolution (D3): one line per step (the issue count, else where it resolves);
                                 the issue reasons open on the selected step and are in the line's tooltip -->
                            <div class=""c4-steps-node-names text-danger"" ng-if=""step.DynamicStep.Issues.length > 0""
                                 title=""{{step.DynamicStep.Issues.length}} issue(s), click the step for the details""
                                 data-testid=""steps-issue-count-{{step.ConnectorId}}"">
                                <i class=""far fa-fw fa-hexagon-exclamation c4-fs-10""></i> {{step.DynamicStep.Summary}}
                            </div>");
            // Issue reasons render only under the highlighted row, because each repeated div also
            // carries the highlight test. The resolution line needs a DynamicStep with exactly
            // zero issues. So a step shows either its issue summary or where it resolves, and a
            // step with no DynamicStep shows neither.
            WriteLiteral(@"
                            <div class=""small text-danger ng-hide"" ng-show=""_st.highlightedConnectorId === step.ConnectorId""
                                 ng-repeat=""issue in step.DynamicStep.Issues""
                                 data-testid=""steps-issue-{{step.ConnectorId}}"">
                                {{issue.Reason}}
                            </div>
                            <div class=""c4-steps-node-names text-muted"" ng-if=""step.DynamicStep && step.DynamicStep.Issues.length === 0""
                                 title=""{{step.DynamicStep.Summary}}""
                                 data-testid=""steps-resolution-{{step.ConnectorId}}"">
                                <i class=""far fa-fw fa-file-contract c4-fs-10""></i> {{step.DynamicStep.Summary}}
                            </div>
                        </div>
                        <!-- Per-row success indicator -->
                        <span class=""c4-steps-save-ok ml-2"" ng-show=""step._saveSuccess"" title=""Saved"">
        ");
            // The tick and the error mark depend on the per-row flags _saveSuccess and _saveError,
            // not on panel-wide state, so several rows can show a save outcome at once. The error
            // text appears only in the tooltip.
            WriteLiteral(@"                    <i class=""fa-regular fa-circle-check""></i>
                        </span>
                        <!-- Per-row error indicator -->
                        <span class=""c4-steps-save-error ml-2"" ng-show=""step._saveError"" title=""{{step._saveError}}"">
                            <i class=""fa-regular fa-circle-exclamation""></i> Error
                        </span>
                    </div>
                </div>
            </div>
        </div>
    </div>
</div>
");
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
        /// <summary>
        /// Html is the helper behind the header's PartialAsync call. Like the other injected
        /// members, it is assigned by the view engine before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
