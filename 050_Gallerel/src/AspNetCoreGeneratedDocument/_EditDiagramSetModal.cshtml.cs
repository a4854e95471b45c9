/*
 * Renders the Edit Diagram Set modal. A separate roles modal comes first, then the modal shell
 * with a shared default header and a form that holds name, description and website fields, a set
 * mode select with a confirmation warning, tags, and a roles card. The form element goes through
 * FormTagHelper and RenderAtEndOfFormTagHelper in a fixed sequence. The scope manager opens a
 * context whose body is a deferred delegate, the helpers and attributes are added, the runner
 * executes, and the body is rendered into the output only if no helper changed it. The dynamic
 * model is not read. All binding goes through Angular scope names such as editSet, editSetModal
 * and rolesManager, which the page controller must provide.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_Admin_Repository__EditDiagramSetModal), @"mvc.1.0.view", @"/Views/Shared/Admin/Repository/_EditDiagramSetModal.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Hosting;
    using global::Microsoft.AspNetCore.Html;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.Extensions.Configuration;
    using global::Microsoft.Extensions.DependencyInjection;
    using global::Microsoft.Extensions.Logging;
    using global::Gallerel.WebClientCore.Models.Cards;
    using global::Gallerel.WebClientCore.Models.Modals;
    using global::Gallerel.WebClientCore.Models.Parts;
    using System.Runtime.CompilerServices;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_EditDiagramSetModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__EditDiagramSetModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// id "EditSetForm" is the target that the Tags partial attaches its dropdown to, through
        /// AppendToParent "#EditSetForm".
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("EditSetForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// name "EditSetForm" makes Angular publish the form controller under that name. The Save
        /// button's $invalid and $pending checks read it.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("EditSetForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the element being processed. Begin sets it and End restores the
        /// outer one, so nested tag helper elements would not overwrite each other.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Receives the captured value of the novalidate attribute between
        /// BeginWriteTagHelperAttribute and EndWriteTagHelperAttribute.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first access and reused afterwards. It is bound to the page's writing-scope
        /// methods, so a tag helper body renders into its own buffer instead of straight into the
        /// response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Both helper fields are filled by CreateTagHelper on each render, not at construction.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Header model consumed by the DefaultHeader partial inside the modal content.
            var editSetModalHeader = new StandardEditModal() {  
                ModalId = "EditDiagramSetModal",
                Title = "Edit Diagram Set",
                Icon = "<i class=\"far fa-fw fa-pen-to-square\"></i>",
                ModalExpression = "editSetModal"
            };
            WriteLiteral("\r\n");
            // Rendered before and outside the edit modal. It shares JSManager "rolesManager" with
            // the RolesCard below, so the card and this modal work on the same Angular roles
            // manager.
            Write(await Html.PartialAsync("Modals/RoleModal", new RoleEditModal() { ModalId = "EditModalRoles", Title = "Assign Roles to Diagram Set", JSManager = "rolesManager", ShowPermissions = true, UseC4DiagramSetPermissions = true }));
            // ng-init registers the modal id with editSetModal. ng-class swaps between fullscreen
            // and normal layout as editSetModal.isMaximized changes.
            WriteLiteral("\r\n\r\n<!-- Edit Diagram Set modal -->\r\n<div class=\"modal\" id=\"EditDiagramSetModal\" ng-init=\"editSetModal.setId('EditDiagramSetModal')\" ng-class=\"{ 'modal-fullscreen': editSetModal.isMaximized, 'modal-no-fullscreen': !editSetModal.isMaximized }\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"editDiagramSetModal\" data-keyboard=\"true\">\r\n    <div class=\"modal-dialog modal-xl\" role=\"document\">\r\n        <div class=\"modal-content\">\r\n            ");
            Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", editSetModalHeader));
            WriteLiteral("\r\n            <div class=\"modal-body\" id=\"EditDiagramSetModalBody\">\r\n                ");
            // Begin opens the form element's context. The async lambda is the element body and
            // does not run here; it runs only when output content is requested further down.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "27737070fcd28d4acca809abc188f66bd952f50613ed9382229416a215782aea6376", async() => {
                WriteLiteral("\r\n                    <div class=\"row\">\r\n                        <div class=\"col-12 col-lg-8\">\r\n                            <div class=\"card\">\r\n                                <div class=\"card-body\">\r\n                                    ");
                // The partial gets a new ViewDataDictionary built from this page's ViewData plus
                // BaseId "EditSet". It sees the extra key without this page's ViewData changing.
                Write(await Html.PartialAsync("Parts/BaseNameDescriptionWebSite", new BaseNameDescriptionWebSitePart() { DisplayName = "Diagram Set", NgModel = "editSet", NInUse = "nInUseEditSet" }, new ViewDataDictionary(ViewData) { { "BaseId", "EditSet" } }));
                // "item in ..." stores the whole option object in editSet.DiagramMode, not only
                // its Value. allow-clear="false" removes the clear button, but Save still checks
                // that a mode exists.
                WriteLiteral("\r\n                                    <div class=\"form-group mt-3\" data-testid=\"edit-set-mode-group\">\r\n                                        <label class=\"font-weight-bold\">Set Mode</label>\r\n                                        <ui-select ng-model=\"editSet.DiagramMode\" theme=\"bootstrap\">\r\n                                            <ui-select-match placeholder=\"Select a Mode\" allow-clear=\"false\">\r\n                                                <div class=\"d-inline mr-2\" ng-if=\"$select.selected != null\"><i class=\"{{$select.selected.Icon}}\"></i></div>{{$select.selected.Name}}\r\n                                            </ui-select-match>\r\n                                            <ui-select-choices repeat=\"item in c4DiagramSetModeOptions | filter: { Name: $select.search }\">\r\n                                                <div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n                                                <div");
                // The warning appears only when the mode was changed and the set already has
                // diagrams. The checkbox below sets editSetModeChangeConfirmed, which Save then
                // requires.
                WriteLiteral("><div class=\"d-inline mr-2\"><i class=\"{{item.Icon}}\"></i></div><span ng-bind-html=\"item.Name | highlight: $select.search\"></span></div>\r\n                                            </ui-select-choices>\r\n                                        </ui-select>\r\n                                        <small class=\"form-text text-muted\">The set mode is the source-of-truth default for all new diagrams created in this set.</small>\r\n                                    </div>\r\n                                    <div class=\"alert alert-warning mt-3 ng-hide\" ng-show=\"hasEditSetModeChange() && editSetHasDiagrams()\" data-testid=\"edit-set-mode-warning\">\r\n                                        <strong>Prominent warning:</strong> changing the set mode will update the mode metadata on every existing diagram in this set. This does not automatically remodel existing diagrams; use this only when you intentionally want the whole set to switch behavior.\r\n                                        <div class=\"custom-control custom-ch");
                WriteLiteral("eckbox mt-2\">\r\n                                            <input type=\"checkbox\" class=\"custom-control-input\" id=\"confirmEditSetModeChange\" ng-model=\"editSetModeChangeConfirmed\" />\r\n                                            <label class=\"custom-control-label\" for=\"confirmEditSetModeChange\">I understand and want to change the mode for this set and its existing diagrams.</label>\r\n                                        </div>\r\n                                    </div>\r\n                                    ");
                // OnSelect and OnRemove pass each added or removed tag ($item) to editSetTagAdded
                // and editSetTagRemoved.
                Write(await Html.PartialAsync("Parts/Tags", new TagsPart() { DisplayName = "C4 Diagram Set", NgModel = "editSet.Tags", JSManager = "selectDirectorTags", Id = "C4EditSetTags", AppendToParent = "#EditSetForm", OnSelect = "editSetTagAdded($item)", OnRemove = "editSetTagRemoved($item)" }));
                WriteLiteral("\r\n                                    <div class=\"small text-black-50\">\r\n                                        <i>Fields marked with * are mandatory</i>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-12 col-lg-4 n-card-container\">\r\n                            ");
                Write(await Html.PartialAsync("Cards/RolesCard", new RoleEditCard() { NgShow = "true", Title = "Roles", JSManager = "rolesManager", NgModel = "editSet.Roles", ShowPermissions = true, UseC4DiagramSetPermissions = true }));
                // Shown when Roles is missing or empty. The same condition also disables Save.
                WriteLiteral("\r\n                            <div ng-show=\"!editSet.Roles || editSet.Roles.length === 0\" class=\"text-danger px-2\" data-testid=\"edit-set-roles-warning\">\r\n                                At least one role must be selected!\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                ");
            }
            );
            // Each helper is created, then registered on the current context, and the runner
            // executes the registered helpers.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // Static id and name attributes are attached as-is, so both render as "EditSetForm".
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Nothing is written between Begin and End, so the captured value is empty. With
            // Minimized style, the attribute renders as a bare novalidate, which turns off browser
            // validation and leaves the form's validity to Angular.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, SetOutputContentAsync runs the body delegate and
            // uses its output as the form's content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End closes this element's scope and restores the outer context, which is null at
            // this level.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Save stays disabled while any of these hold: the name is missing or only whitespace,
            // no role is selected, no mode is set, the mode changed on a set with diagrams without
            // the checkbox confirmed, the form is invalid or pending, or isEditSetPristine() is
            // true. For example, a name of "  " trims to "", so Save stays disabled. Cancel calls
            // cancelEditSetList().
            WriteLiteral("\r\n            </div>\r\n            <div class=\"modal-footer\">\r\n                <div class=\"btn-group\">\r\n                    <button type=\"button\" class=\"btn btn-success\" ng-disabled=\"!editSet.Name || !editSet.Name.trim() || !(editSet.Roles && editSet.Roles.length > 0) || !editSet.DiagramMode || (hasEditSetModeChange() && editSetHasDiagrams() && !editSetModeChangeConfirmed) || EditSetForm.$invalid || EditSetForm.$pending || isEditSetPristine()\" ng-click=\"saveEdit()\" data-testid=\"edit-set-save-button\">\r\n                        <i class=\"far fa-fw fa-floppy-disk\"></i> Save\r\n                    </button>\r\n                    <button type=\"button\" class=\"btn btn-primary\" ng-click=\"cancelEditSetList()\"><i class=\"fas fa-fw fa-times\"></i> Cancel</button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are assigned by the page activator before ExecuteAsync runs. default!
        /// only silences nullable warnings.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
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
    }
}
#pragma warning restore 1591
