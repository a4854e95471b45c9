/*
 * Renders a hidden Bootstrap modal where a user picks the options for regenerating a document from
 * BizTalk, and connects it to an AngularJS controller. Every id, label target, radio group name
 * and the ng-init call are built from Model.ModalId and Model.JSManager, so several instances can
 * share a page without their controls colliding. ExecuteAsync writes the markup strictly in
 * document order. Along the way it inserts a header partial, an API message panel and a
 * run-and-cancel footer. The inputs bind only to client-side scope values such as form, agent and
 * agents, and this view reads no option value on the server.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers;
    using global::Gallerel.Libraries.Authorization.Policies;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Helpers;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Modals;
    using global::Gallerel.WebClientCore.Models.Panels;
    using global::Gallerel.WebClientCore.ViewComponents;
    #line hidden
    // The Identifier is the application-relative path of the view and the key by which the view
    // engine finds this page. Moving or renaming the .cshtml changes that key for every caller
    // that renders it by path.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/Repository/_BizTalkRefreshOptionsModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_Repository__BizTalkRefreshOptionsModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardViewModal>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole dialog in one pass. Each WriteLiteral and each attribute block appends
        /// to the output in the order called, so reordering calls reorders the HTML. Every
        /// BeginWriteAttribute must be closed by EndWriteAttribute before the next literal is
        /// written.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div class=\"modal\"");
            // The last argument counts the value parts written before EndWriteAttribute. Here the
            // id is Model.ModalId alone, the same value the ng-init call hands to the client.
            BeginWriteAttribute("id", " id=\"", 541, "\"", 560, 1);
#nullable restore
#line (36,110)-(36,128) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
// Model values are written with isLiteral false, so they are HTML-encoded for the attribute. The
// fixed parts further on pass true and go out unchanged.
WriteAttributeValue("", 546, Model.ModalId, 546, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" style=\"display:none;\"\r\n     ng-controller=\"bizTalkRefreshOptionsModalController\"");
            // Six parts make up ng-init, matching the count argument. With ModalId "refreshModal"
            // and JSManager "mgr" the result is mgr.setModal(init('refreshModal',mgr)); so the
            // manager object appears both as the receiver and as the second argument of init, and
            // the modal id reaches init as a quoted string.
            BeginWriteAttribute("ng-init", "\r\n     ng-init=\"", 642, "\"", 731, 6);
#nullable restore
#line (38,14)-(38,27) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 658, Model.JSManager, 658, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 676, ".setModal(init('", 676, 16, true);
#nullable restore
#line (38,44)-(38,57) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 692, Model.ModalId, 692, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 708, "',", 708, 2, true);
#nullable restore
#line (38,63)-(38,76) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 710, Model.JSManager, 710, 18, false);

#line default
#line hidden
#nullable disable
            // The closing "));" ends both the init and the setModal calls. Each literal part here
            // is a piece of that one expression, so dropping or reordering one leaves the client
            // an expression that does not parse.
            WriteAttributeValue("", 728, "));", 728, 3, true);
            EndWriteAttribute();
            // The two classes are exclusive on modal.isMaximized, a scope value, so the dialog is
            // always either fullscreen or not. tabindex -1 lets the dialog element itself take
            // focus.
            WriteLiteral("\r\n     ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\"\r\n     tabindex=\"-1\"");
            // aria-labelledby is ModalId plus "Label", e.g. "refreshModalLabel". This view writes
            // no element with that id itself, so the label resolves only if the header rendered
            // below carries it.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 854, "\"", 893, 2);
#nullable restore
#line (40,63)-(40,81) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 872, Model.ModalId, 872, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 888, "Label", 888, 5, true);
            EndWriteAttribute();
            WriteLiteral("\r\n     data-testid=\"biztalk-refresh-options-modal\">\r\n    <div class=\"modal-dialog modal-lg\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line (43,14)-(43,67) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
       // The header partial gets the same StandardViewModal, so it sees the same ModalId and
       // JSManager as this page.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <div class=\"modal-body\">\r\n                ");
#nullable restore
#line (45,18)-(45,82) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
           // The message panel is bound to the client object named apiCalls rather than to
           // Model.JSManager. It starts in its loading state because InitLoading is true.
           Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "apiCalls", InitLoading = true }));

#line default
#line hidden
#nullable disable
            // The options block carries ng-hide until optionsAvailable turns true, so the form
            // stays hidden until the controller sets that flag. The note about Building Blocks,
            // like the loopback choice further on, appears only when isIntegration is set.
            WriteLiteral("\r\n                <div class=\"ng-hide\" ng-show=\"optionsAvailable\">\r\n                    <p>Regenerate this document from BizTalk with these options. It keeps them: the next <strong>Refresh from BizTalk</strong> uses them too. Your own sections, the title, links and tags stay.</p>\r\n                    <p class=\"ng-hide\" ng-show=\"isIntegration\" data-testid=\"biztalk-refresh-options-integration-note\">The Building Blocks this Integration Article includes are regenerated with the same options.</p>\r\n\r\n                    <h6 class=\"mt-3\">Content</h6>\r\n                    <div class=\"custom-control custom-checkbox\">\r\n                        <input type=\"checkbox\" class=\"custom-control-input\"");
            // Each control id is ModalId followed by a fixed suffix, e.g. "refreshModal" gives
            // "refreshModalStages". Each label's for attribute repeats the same pair, so a click
            // on the label toggles its own checkbox and not one in another instance of the modal.
            BeginWriteAttribute("id", " id=\"", 2005, "\"", 2032, 2);
#nullable restore
#line (51,40)-(51,58) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 2010, Model.ModalId, 2010, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2026, "Stages", 2026, 6, true);
            EndWriteAttribute();
            // The Stages checkbox and the Configuration one below bind to
            // form.IncludePipelineStages and form.IncludeConfiguration. Both are shown for every
            // document, unlike the loopback choice.
            WriteLiteral(" ng-model=\"form.IncludePipelineStages\" data-testid=\"biztalk-refresh-options-stages\" />\r\n                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 2180, "\"", 2208, 2);
#nullable restore
#line (52,62)-(52,80) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 2186, Model.ModalId, 2186, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2202, "Stages", 2202, 6, true);
            EndWriteAttribute();
            WriteLiteral(">Pipeline stages and components</label>\r\n                    </div>\r\n                    <div class=\"custom-control custom-checkbox\">\r\n                        <input type=\"checkbox\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 2419, "\"", 2453, 2);
#nullable restore
#line (55,40)-(55,58) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 2424, Model.ModalId, 2424, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2440, "Configuration", 2440, 13, true);
            EndWriteAttribute();
            WriteLiteral(" ng-model=\"form.IncludeConfiguration\" data-testid=\"biztalk-refresh-options-configuration\" />\r\n                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 2607, "\"", 2642, 2);
#nullable restore
#line (56,62)-(56,80) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 2613, Model.ModalId, 2613, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2629, "Configuration", 2629, 13, true);
            EndWriteAttribute();
            // ng-show only hides the loopback checkbox for non-integration documents. It stays in
            // the DOM, so form.FollowTransportLoopbacks keeps whatever value the scope gave it.
            WriteLiteral(">Pipeline and adapter configuration (redacted)</label>\r\n                    </div>\r\n                    <div class=\"custom-control custom-checkbox ng-hide\" ng-show=\"isIntegration\">\r\n                        <input type=\"checkbox\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 2900, "\"", 2930, 2);
#nullable restore
#line (58,40)-(58,58) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 2905, Model.ModalId, 2905, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2921, "Loopbacks", 2921, 9, true);
            EndWriteAttribute();
            WriteLiteral(" ng-model=\"form.FollowTransportLoopbacks\" data-testid=\"biztalk-refresh-options-loopbacks\" />\r\n                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 3084, "\"", 3115, 2);
#nullable restore
#line (59,62)-(59,80) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 3090, Model.ModalId, 3090, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3106, "Loopbacks", 3106, 9, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"The routes continue where a send port writes to a location a receive location reads.\">Follow transport loopbacks</label>\r\n                    </div>\r\n\r\n                    <h6 class=\"mt-3\">Orchestration design</h6>\r\n                    <div class=\"custom-control custom-radio\">\r\n                        <input type=\"radio\" class=\"custom-control-input\"");
            // The three radio buttons share the name ModalId plus "Design", which makes the
            // browser treat them as one group. A click sets form.OrchestrationDesign to the
            // button's value: None, Odx or OdxAndImage.
            BeginWriteAttribute("id", " id=\"", 3475, "\"", 3506, 2);
#nullable restore
#line (63,40)-(63,58) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 3480, Model.ModalId, 3480, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3496, "DesignNone", 3496, 10, true);
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 3507, "\"", 3536, 2);
#nullable restore
#line (63,136)-(63,154) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 3514, Model.ModalId, 3514, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3530, "Design", 3530, 6, true);
            EndWriteAttribute();
            WriteLiteral(" value=\"None\" ng-model=\"form.OrchestrationDesign\" data-testid=\"biztalk-refresh-options-design-none\" />\r\n                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 3700, "\"", 3732, 2);
#nullable restore
#line (64,62)-(64,80) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 3706, Model.ModalId, 3706, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3722, "DesignNone", 3722, 10, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"No design section is drawn. A design drawn earlier is left as it is.\">None</label>\r\n                    </div>\r\n                    <div class=\"custom-control custom-radio\">\r\n                        <input type=\"radio\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 3988, "\"", 4018, 2);
#nullable restore
#line (66,40)-(66,58) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 3993, Model.ModalId, 3993, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4009, "DesignOdx", 4009, 9, true);
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 4019, "\"", 4048, 2);
#nullable restore
#line (66,137)-(66,155) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 4026, Model.ModalId, 4026, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4042, "Design", 4042, 6, true);
            EndWriteAttribute();
            WriteLiteral(" value=\"Odx\" ng-model=\"form.OrchestrationDesign\" data-testid=\"biztalk-refresh-options-design-odx\" />\r\n                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 4210, "\"", 4241, 2);
#nullable restore
#line (67,62)-(67,80) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 4216, Model.ModalId, 4216, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4232, "DesignOdx", 4232, 9, true);
            EndWriteAttribute();
            WriteLiteral(">ODX as Mermaid</label>\r\n                    </div>\r\n                    <div class=\"custom-control custom-radio\">\r\n                        <input type=\"radio\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 4430, "\"", 4468, 2);
#nullable restore
#line (69,40)-(69,58) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 4435, Model.ModalId, 4435, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4451, "DesignOdxAndImage", 4451, 17, true);
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 4469, "\"", 4498, 2);
#nullable restore
#line (69,162)-(69,180) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 4476, Model.ModalId, 4476, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4492, "Design", 4492, 6, true);
            EndWriteAttribute();
            WriteLiteral(" value=\"OdxAndImage\" ng-model=\"form.OrchestrationDesign\" data-testid=\"biztalk-refresh-options-design-image\" />\r\n                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 4670, "\"", 4709, 2);
#nullable restore
#line (70,62)-(70,80) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 4676, Model.ModalId, 4676, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4692, "DesignOdxAndImage", 4692, 17, true);
            EndWriteAttribute();
            // The agent picker shows only when wantsImage() is true and at least one agent is
            // listed. The warning below needs agentsLoaded as well as an empty list, so the two
            // never show together and the warning stays hidden while agentsLoaded is false.
            WriteLiteral(">ODX as Mermaid and designer image</label>\r\n                    </div>\r\n                    <small class=\"form-text text-muted\">The design is drawn from the orchestration\'s designer model (ODX), which the BizTalk management database stores. The designer image is rendered on the BizTalk server by the BizTalk Monitoring Agent.</small>\r\n\r\n                    <div class=\"form-group mt-3 ng-hide\" ng-show=\"wantsImage() && agents.length > 0\" data-testid=\"biztalk-refresh-options-agent\">\r\n                        <label");
            BeginWriteAttribute("for", " for=\"", 5225, "\"", 5252, 2);
#nullable restore
#line (73,40)-(73,58) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 5231, Model.ModalId, 5231, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5247, "Agent", 5247, 5, true);
            EndWriteAttribute();
            WriteLiteral(">BizTalk Monitoring Agent</label>\r\n                        <ui-select ng-model=\"agent.selectedId\" theme=\"bootstrap\"");
            // input-id is ModalId plus "Agent", the same value as the label's for attribute above,
            // so the label points at the picker's search input.
            BeginWriteAttribute("input-id", " input-id=\"", 5368, "\"", 5400, 2);
#nullable restore
#line (74,101)-(74,119) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
WriteAttributeValue("", 5379, Model.ModalId, 5379, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5395, "Agent", 5395, 5, true);
            EndWriteAttribute();
            // The picker stores item.MonitorAgentId, not the whole item, in agent.selectedId.
            // allow-clear lets the value return to empty, which the help text ties to the
            // Monitoring Resource an earlier run linked. Choices are filtered by Name against the
            // typed search and tracked by MonitorAgentId, so two agents with the same name stay
            // distinct, but MonitorAgentId must be unique within agents.
            WriteLiteral(">\r\n                            <ui-select-match placeholder=\"The one an earlier run linked\" allow-clear=\"true\">{{$select.selected.Name}}</ui-select-match>\r\n                            <ui-select-choices repeat=\"item.MonitorAgentId as item in agents | filter: { Name: $select.search } track by item.MonitorAgentId\">\r\n                                <span ng-bind-html=\"item.Name | highlightHtmlSafe: $select.search\"></span>\r\n                            </ui-select-choices>\r\n                        </ui-select>\r\n                        <small class=\"form-text text-muted\">The agent renders the image. Left empty, the image comes through the orchestration\'s Monitoring Resource an earlier run linked, if there is one.</small>\r\n                    </div>\r\n                    <div class=\"alert alert-warning mt-3 mb-0 ng-hide\" role=\"alert\" ng-show=\"wantsImage() && agentsLoaded && agents.length === 0\" data-testid=\"biztalk-refresh-options-no-agent\">\r\n                        <i class=\"far fa-fw fa-triangle-exclamation\"></i> No BizTalk Monitoring Agent is configured. T" +
                "he image can only come through a Monitoring Resource an earlier run linked; otherwise the design is drawn without it.\r\n                    </div>\r\n                </div>\r\n            </div>\r\n            ");
#nullable restore
#line (79,14)-(79,248) 31 "GallerelWebClientCore\Views\Shared\Modals\Repository\_BizTalkRefreshOptionsModal.cshtml"
       // The footer is given a fixed label, icon and test id. This view attaches no click handler
       // of its own to the Run action.
       Write(await Html.PartialAsync("Modals/Footers/RunAndCancelFooter", new RunAndCancelFooterPart { Label = "Refresh from BizTalk", IconClass = "far fa-fw fa-arrows-rotate", TestId = "biztalk-refresh-options-run" }));

#line default
#line hidden
#nullable disable
            // Closes the modal-content, modal-dialog and outer modal divs opened above.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled from dependency injection by the view engine
        /// before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardViewModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
