/*
 * Renders a Bootstrap modal for editing a C4 diagram's properties, with every field bound by
 * AngularJS to a scope object named editDiagram and to scope functions such as
 * isEditDiagramArchived(). ExecuteAsync writes the HTML in document order, stopping to render
 * partial views in place for the header, the scope and subject pickers, tags, the custom metadata
 * editor and preview, and the footer buttons. The form body is written inside a callback that the
 * form tag helpers run into a buffer, and that buffer is then written into the page. The only
 * server-side decisions are Model.PermittedCreateOrModify, which is handed to the metadata editor,
 * and two administrator checks that decide whether the delete button and its confirmation dialog
 * are sent at all.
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
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Extensions;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Gallerel.WebClientCore.Helpers;
    using Microsoft.AspNetCore.Http;
#line 1 "C:\GitHub\Gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable

#nullable restore
#line 2 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"

#line default
#line hidden
#nullable disable

    #nullable restore
    // Ties this class to the view path given here, which is the path that partial lookups for this
    // modal resolve against.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_C4DiagramEditPropertiesModal.cshtml")]
    #nullable disable
    #nullable restore
    internal sealed class Views_Shared_Admin_Repository__C4DiagramEditPropertiesModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.IRepositoryItemViewModel>
    {
        /// <summary>
        /// Holds the context of the one tag helper element on this page, the form. Begin sets it
        /// and End replaces it, so it is only valid between those two calls in ExecuteAsync.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Receives whatever was written between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute for the novalidate attribute. Nothing is written there, and
        /// the attribute is minimized, so it renders with no value.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Runs the process step of every tag helper attached to a context, in the order they were
        /// added.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing field for the lazily built scope manager below.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The manager is built on first use rather than in a field initializer, because a field
        /// initializer cannot refer to instance methods such as StartTagHelperWritingScope.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    // The two delegates let the manager send child-content writes into a buffer
                    // and then restore the page's writer. Each Begin therefore needs a matching
                    // End.
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Takes over the form element that wraps the whole modal body.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        /// <summary>
        /// Appends any content that was registered to render at the end of the form, just before
        /// its closing tag.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        /// <summary>
        /// Kept static because the value never changes between renders. The scope pickers and the
        /// tags partial find the form through this id, as "#c4EditPropertiesForm" in their
        /// AppendToParent values, so renaming it here also means renaming it there.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("c4EditPropertiesForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Because the form has a name, AngularJS publishes its form controller on the scope as
        /// editDiagramPropertiesForm, which is where validity flags for the named inputs can be
        /// read.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("editDiagramPropertiesForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom. Each awaited partial render writes its output at that
        /// exact point, so moving a call moves that markup.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // ng-init passes the modal id and editPropertiesModalManager to the controller when
            // AngularJS links the element. The fullscreen classes follow modal.isMaximized, and
            // data-backdrop="static" keeps a backdrop click from closing the dialog.
            WriteLiteral("<!-- C4 Diagram Edit Properties Modal: house header and footer (Save, Save and close, Close / Cancel with the house\r\n     pending-changes prompt) through c4EditPropertiesModalController; the edit itself lives on the host page\'s scope. -->\r\n<div class=\"modal\" id=\"c4EditPropertiesModal\"\r\n     ng-controller=\"c4EditPropertiesModalController\"\r\n     ng-init=\"init(\'c4EditPropertiesModal\', editPropertiesModalManager)\"\r\n     ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\"\r\n     data-backdrop=\"static\"\r\n     tabindex=\"-1\"\r\n     aria-labelledby=\"c4EditPropertiesModalLabel\">\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 25 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
             // ModalId and AriaLabelledBy have to match the id and aria-labelledby attributes
             // written just above; otherwise the header's close control and the accessible label
             // point at nothing. Icon is passed as raw HTML.
             await Html.RenderPartialAsync("Modals/Headers/DefaultHeader", new StandardEditModal()
            {
                ModalId = "c4EditPropertiesModal",
                AriaLabelledBy = "c4EditPropertiesModalLabel",
                Title = "Edit Properties",
                Icon = "<i class=\"far fa-fw fa-pen-to-square\"></i>"
            });

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <div class=\"modal-body\" id=\"c4EditPropertiesModalBody\">\r\n                ");
            // Opens the form element. The lambda is its child content: its writes go to a buffer
            // and only reach the page when the tag helper output asks for the content further
            // down. The string argument is this element's unique key and must stay unique within
            // the page.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1321126f90f045c8c30bc189b727cb5918db71a986c6cfab09db6727eb2eecff6261", async() => {
                // Name is required and capped at 256 characters both by the native maxlength and
                // by the n-maxlength directive. Like every descriptive field here, it is disabled
                // while the diagram is archived or a save is in progress.
                WriteLiteral(@"
                <div class=""row"">
                    <!-- Left column: Name, Description, WebSite, Tags, State -->
                    <div class=""col-12 col-lg-6"">
                        <div class=""card mb-3"">
                            <div class=""card-body"">
                                <div class=""form-group has-feedback-pending"">
                                    <label for=""c4EditName"">Name *</label>
                                    <input type=""text"" id=""c4EditName"" name=""c4EditName"" ng-model=""editDiagram.Name"" class=""form-control""
                                           maxlength=""256"" required n-in-use=""nInUseEditDiagram"" n-maxlength=""256"" n-maxlength-text=""Name length must be between 1 and 256 characters""
                                           ng-disabled=""isEditDiagramArchived() || isEditSaving"" />
                                    <div class=""small text-black-50"">Name of the C4 Diagram</div>
                  ");
                // The "Test Link" shortcut only appears when WebSite is neither null nor empty, so
                // a blank field never produces an empty href.
                WriteLiteral(@"              </div>
                                <div class=""form-group"">
                                    <label for=""c4EditDescription"">Description</label>
                                    <textarea cols=""20"" rows=""2"" id=""c4EditDescription"" name=""c4EditDescription"" ng-model=""editDiagram.Description"" class=""form-control"" ng-disabled=""isEditDiagramArchived() || isEditSaving""></textarea>
                                    <div class=""small text-black-50"">Description of the C4 Diagram</div>
                                </div>
                                <div class=""form-group"">
                                    <div class=""d-flex align-items-end"">
                                        <label for=""c4EditWebSite"">Web Site</label>
                                        <div class=""ml-auto mb-1 small"" ng-if=""editDiagram.WebSite != null && editDiagram.WebSite != ''"" title=""Test Link"">
                                            <i class=""far fa-link""></i> <a href=""{{editDiagram.WebSite}}"" target=""_blank"">Test Link <sup><i class=""far fa-a");
                // The web site input is capped at 1024 characters. The scope group after it is
                // removed from the DOM entirely for landscape diagrams, because ng-if removes
                // elements rather than hiding them.
                WriteLiteral(@"rrow-up-right-from-square""></i></sup></a>
                                        </div>
                                    </div>
                                    <input type=""text"" id=""c4EditWebSite"" name=""c4EditWebSite"" ng-model=""editDiagram.WebSite"" class=""form-control""
                                           maxlength=""1024"" ng-disabled=""isEditDiagramArchived() || isEditSaving"" />
                                    <div class=""small text-black-50"">Can be an address where you can find more information about the C4 Diagram</div>
                                </div>
                                <div class=""form-group"" ng-if=""!isEditDiagramLandscape()"" data-testid=""edit-properties-scope-group"">
                                    <label for=""c4EditScopeSearchInput"">Architectural Scope *</label>
                                    ");
#nullable restore
#line 52 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
                                 // Every value passed to the picker is a string the partial places
                                 // into markup. Disabled is an AngularJS expression evaluated in
                                 // the browser, and it matches the ng-disabled expression on the
                                 // plain inputs so the picker locks at the same moments.
                                 await Html.RenderPartialAsync("Admin/Repository/Parts/_C4ScopePicker", new C4ScopePickerPart()
                                {
                                    Picker = "editScopePicker",
                                    TestIdBase = "edit-properties-scope",
                                    InputId = "c4EditScopeSearchInput",
                                    AppendToParent = "#c4EditPropertiesForm",
                                    Disabled = "isEditDiagramArchived() || isEditSaving"
                                });

#line default
#line hidden
#nullable disable
                // The help text takes its noun from getEditScopeRequiredLabelText(). The subject
                // group below only exists when editDiagramHasSubject() is true.
                WriteLiteral("\r\n                                    <div class=\"small text-black-50\">The {{getEditScopeRequiredLabelText()}} this diagram describes in the repository</div>\r\n                                </div>\r\n                                <div class=\"form-group\" ng-if=\"editDiagramHasSubject()\" data-testid=\"edit-properties-subject-group\">\r\n                                    <label for=\"c4EditSubjectSearchInput\">Subject</label>\r\n                                    ");
#nullable restore
#line 62 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
                                 // Same picker partial as the scope one. Picker, TestIdBase and
                                 // InputId all differ, so the two instances keep their scope
                                 // state, test ids and label targets apart. InputId matches the
                                 // label's for attribute above.
                                 await Html.RenderPartialAsync("Admin/Repository/Parts/_C4ScopePicker", new C4ScopePickerPart()
                                {
                                    Picker = "editSubjectPicker",
                                    TestIdBase = "edit-properties-subject",
                                    InputId = "c4EditSubjectSearchInput",
                                    AppendToParent = "#c4EditPropertiesForm",
                                    Disabled = "isEditDiagramArchived() || isEditSaving"
                                });

#line default
#line hidden
#nullable disable
                // Archived diagrams get the lock notice. The text states that only the state stays
                // editable, which matches the Draft and Archived radios below: they are disabled
                // only while saving.
                WriteLiteral("\r\n                                    <div class=\"small text-black-50\">Optional. The Service or Contract whose inside this Component diagram shows; its Container Boundary is bound to it</div>\r\n                                </div>\r\n                                <div class=\"form-group\">\r\n                                    <div class=\"font-weight-bold\">State</div>\r\n                                    <div class=\"alert alert-danger py-2 mb-2\" ng-if=\"isEditDiagramArchived()\" data-testid=\"edit-properties-archived-state-alert\">\r\n                                        <div class=\"font-weight-bold\"><i class=\"far fa-lock mr-1\"></i>Archived diagrams are locked</div>\r\n                                        <div class=\"small\">Only the state can be changed here. Restore the diagram to Draft first, then continue editing and use the Designer page to promote it.</div>\r\n                                    </div>\r\n                                    <div class=\"alert alert-warning py-2 mb-2\" ng-if=\"!isEditDiagramArchived");
                // At most one of the three state alerts shows. Archived hides both others; the
                // missing-scope warning needs the scope to be missing, and the Designer notice
                // needs it present. For example, a landscape diagram with no scope matches none of
                // them, because the warning also requires a non-landscape diagram.
                WriteLiteral(@"() && !isEditDiagramLandscape() && isEditDiagramScopeMissing()"" data-testid=""edit-properties-missing-scope-alert"">
                                        <div class=""font-weight-bold""><i class=""far fa-triangle-exclamation mr-1""></i>Architectural Scope required before Active</div>
                                        <div class=""small"">This diagram has no architectural scope, so Active is unavailable. Set Architectural Scope above; Drafts are promoted to Active on the Designer page.</div>
                                    </div>
                                    <div class=""alert alert-info py-2 mb-2"" ng-if=""!isEditDiagramArchived() && !isEditDiagramScopeMissing() && editOriginalDiagramState !== 1"" data-testid=""edit-properties-promote-via-designer-alert"">
                                        <div class=""font-weight-bold""><i class=""far fa-circle-info mr-1""></i>Promotion stays on the Designer page</div>
                                        <div class=""small"">Use the Designer page to promote a");
                // ng-value binds numbers, so DiagramState holds 1 for Active, 2 for Draft and 3
                // for Archived. That is why the alert above can compare editOriginalDiagramState
                // with !== 1. Active stays disabled unless canEditDiagramRemainActive() returns
                // true.
                WriteLiteral(@" Draft after validation. This modal can keep an already Active diagram Active, but it does not promote Drafts.</div>
                                    </div>
                                    <div class=""custom-control custom-radio mb-2"">
                                        <input type=""radio"" class=""custom-control-input"" id=""c4EditStateActive"" name=""c4EditState"" ng-model=""editDiagram.DiagramState"" ng-value=""1""
                                               ng-disabled=""!canEditDiagramRemainActive() || isEditSaving"" />
                                        <label class=""custom-control-label"" for=""c4EditStateActive"" data-testid=""edit-state-badge-active"">
                                            <span class=""badge badge-success mr-2""><i class=""far fa-fw fa-circle-check""></i> Active</span>
                                            <span class=""small text-muted"">Current published state</span>
                                        </label>
                                    </div>
     ");
                // Draft can be picked at any time except while saving, which is how an archived
                // diagram gets restored.
                WriteLiteral(@"                               <div class=""custom-control custom-radio mb-2"">
                                        <input type=""radio"" class=""custom-control-input"" id=""c4EditStateDraft"" name=""c4EditState"" ng-model=""editDiagram.DiagramState"" ng-value=""2""
                                               ng-disabled=""isEditSaving"" />
                                        <label class=""custom-control-label"" for=""c4EditStateDraft"" data-testid=""edit-state-badge-draft"">
                                            <span class=""badge badge-warning mr-2""><i class=""far fa-fw fa-pen""></i> Draft</span>
                                            <span class=""small text-muted"">Required before future promotion</span>
                                        </label>
                                    </div>
                                    <div class=""custom-control custom-radio"">
                                        <input type=""radio"" class=""custom-control-input"" id=""c4EditStateArchived"" name=""c4EditStat");
                // The tags partial after this radio sits inside ng-if, so it is not rendered at
                // all for archived diagrams. Its locked notice is the exact complement.
                WriteLiteral(@"e"" ng-model=""editDiagram.DiagramState"" ng-value=""3""
                                               ng-disabled=""isEditSaving"" />
                                        <label class=""custom-control-label"" for=""c4EditStateArchived"" data-testid=""edit-state-badge-archived"">
                                            <span class=""badge badge-danger mr-2""><i class=""far fa-fw fa-box-archive""></i> Archived</span>
                                            <span class=""small text-muted"">Read-only historical state</span>
                                        </label>
                                    </div>
                                </div>
                                <div ng-if=""!isEditDiagramArchived()"">
                                    ");
#nullable restore
#line 169 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
                               // NgModel points the tag list at editDiagram.Tags. OnSelect and
                               // OnRemove are expressions the partial calls with the added or
                               // removed item as $item, so the host scope must define both
                               // functions.
                               await Html.RenderPartialAsync("Parts/Tags", new TagsPart()
                                {
                                    DisplayName = "C4 Diagram",
                                    NgModel = "editDiagram.Tags",
                                    JSManager = "selectDirectorTags",
                                    Id = "C4EditDiagramTags",
                                    AppendToParent = "#c4EditPropertiesForm",
                                    OnSelect = "editDiagramTagAdded($item)",
                                    OnRemove = "editDiagramTagRemoved($item)"
                                });

#line default
#line hidden
#nullable disable
                // The tag-lock notice and the right-hand metadata column use opposite
                // isEditDiagramArchived() conditions, so exactly one of each pair is present.
                WriteLiteral("\r\n                                </div>\r\n                                <div class=\"alert alert-secondary py-2\" ng-if=\"isEditDiagramArchived()\" data-testid=\"edit-properties-archived-tags-locked\">\r\n                                    <i class=\"far fa-lock mr-1\"></i>\r\n                                    Tags are read-only while the diagram is archived. Restore it to Draft first.\r\n                                </div>\r\n                                <div class=\"small text-black-50\">\r\n                                    <i>Fields marked with * are mandatory</i>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                    <!-- Right column: Custom Metadata -->\r\n                    <div class=\"col-12 col-lg-6\" ng-if=\"!isEditDiagramArchived()\">\r\n                        <div class=\"card mb-3\">\r\n                            <div class=\"card-header\">\r\n                                <div class=\"d-flex align-items-center\">");
                // Both tabs hand the preview pane selector and the scope object name 'editDiagram'
                // to customMetaDataManager, so preview and editor work on the same object. The
                // Edit tab starts active.
                WriteLiteral(@"
                                    <nav class=""flex-grow-1"">
                                        <div class=""nav nav-tabs card-header-tabs card-header-no-widescreen"">
                                            <a class=""nav-item nav-link active"" data-toggle=""tab""
                                               href=""#c4diagram-edit-modal-tab""
                                               ng-click=""customMetaDataManager.showCustomMetaDataEdit('#c4diagram-preview-modal-tab','editDiagram')"">
                                                <i class=""fas fa-fw fa-pen-to-square""></i> Edit
                                            </a>
                                            <a class=""nav-item nav-link"" data-toggle=""tab""
                                               href=""#c4diagram-preview-modal-tab""
                                               ng-click=""customMetaDataManager.showCustomMetaDataPreview('#c4diagram-preview-modal-tab','editDiagram')"">
                                        ");
                WriteLiteral(@"        <i class=""far fa-fw fa-eye""></i> Preview
                                            </a>
                                        </div>
                                    </nav>
                                </div>
                            </div>
                            <div class=""card-body"">
                                <div class=""tab-content"">
                                    <div id=""c4diagram-edit-modal-tab"" class=""tab-pane active"">
                                        ");
#nullable restore
#line 222 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
                                   // This is the page's only use of the server model.
                                   // PermittedCreateOrModify is passed straight through to the
                                   // editor, and CurrentRepositoryType selects the C4 diagram
                                   // metadata definitions.
                                   await Html.RenderPartialAsync("Repository/CustomMetaDatas/_EditorDynamic", new CustomMetaDatasEditorViewModel()
                                    {
                                        ParentNameId = "c4EditModal",
                                        CurrentRepositoryType = Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.C4Diagrams,
                                        PermittedCreateOrModify = Model.PermittedCreateOrModify
                                    });

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                                    </div>\r\n                                    <div id=\"c4diagram-preview-modal-tab\" class=\"tab-pane\">\r\n                                        ");
#nullable restore
#line 227 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
                                   // The preview reads the same 'editDiagram' scope object that
                                   // the editor writes.
                                   await Html.RenderPartialAsync("Log/CustomMetaDatas", new Gallerel.WebClientCore.Models.CustomMetaDataViewItemModel("editDiagram", true, true));

#line default
#line hidden
#nullable disable
                // This archived-only column stands in for the metadata column, so the row still
                // has two halves on large screens.
                WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"col-12 col-lg-6\" ng-if=\"isEditDiagramArchived()\">\r\n                        <div class=\"card mb-3\">\r\n                            <div class=\"card-body\">\r\n                                <div class=\"alert alert-secondary mb-0\" data-testid=\"edit-properties-archived-metadata-locked\">\r\n                                    <div class=\"font-weight-bold\"><i class=\"far fa-lock mr-1\"></i>Custom metadata is read-only</div>\r\n                                    <div class=\"small mb-0\">Restore the diagram to Draft before changing tags, metadata, or descriptive fields.</div>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                ");
            }
            );
            // Both helpers are attached to the context before RunAsync, because the runner only
            // processes helpers that are already in it.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // The static id and name attributes are added to the output form element.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // novalidate turns off the browser's own constraint checks, so required and maxlength
            // are judged only by AngularJS and cannot block anything with native popups.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            // Runs the form helpers, which may add content around the form's body.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, this runs the child-content lambda so the fields
            // are rendered. Without it the form would be written empty.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Closes the form scope and restores the previous context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
            </div>
            <div class=""modal-footer"">
");
#nullable restore
#line 277 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
                 // Checked on the server, so non-administrators never receive the delete button
                 // markup at all. For administrators, the ng-hide class keeps the button hidden
                 // until AngularJS evaluates ng-show, and it then shows only for archived
                 // diagrams.
                 if (Html.IsAdministrator())
                {

#line default
#line hidden
#nullable disable
                WriteLiteral(@"                <button type=""button"" class=""btn btn-danger mr-auto ng-hide"" ng-show=""isEditDiagramArchived()"" ng-click=""showDeleteEditedDiagramConfirm()""
                        ng-disabled=""isEditSaving""
                        data-testid=""edit-properties-delete-btn"">
                    <i class=""far fa-fw fa-trash-can""></i> Permanently Delete
                </button>
");
#nullable restore
#line 283 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                ");
#nullable restore
#line 284 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
           // Renders the shared footer buttons with no model.
           await Html.RenderPartialAsync("Modals/Parts/SaveAndClosePart");

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
#nullable restore
#line 291 "C:\GitHub\gallerel\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
 // Uses the same administrator check as the button, so the confirmation dialog exists exactly when
 // the button that leads to it does. The dialog is written after the edit modal's closing tags, as
 // a separate modal.
 if (Html.IsAdministrator())
{

    // Text is raw HTML that contains an AngularJS expression. If editDiagram.Name is empty, the
    // name falls back to diagram.Name when diagram exists, and otherwise to the fixed words.
    // YesClick runs deleteEditedDiagram(), and YesDisabled blocks a second click while a save is
    // running.
    await Html.RenderPartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal()
    {
        ConfirmModalId = "ConfirmModalDeleteEditedDiagram",
        AriaLabelledBy = "confirmModalDeleteEditedDiagram",
        Title = "Confirm intent to Permanently Delete",
        Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
        Text = "<div class=\"alert alert-danger py-2 mb-3\"><i class=\"fas fa-triangle-exclamation mr-1\"></i> <strong>Warning:</strong> This permanently deletes the diagram.</div><div class=\"alert alert-warning py-2 mb-3\"><i class=\"fas fa-link mr-1\"></i> Any references that point to this diagram, including links from other diagrams and related assistance records, will also be removed.</div>Are you sure you want to permanently delete C4 Diagram <strong>{{editDiagram.Name || (diagram && diagram.Name) || \'this C4 Diagram\'}}</strong>?",
        YesClick = "deleteEditedDiagram()",
        YesDisabled = "isEditSaving"
    });
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// These services are set by the view activator before ExecuteAsync runs. The private
        /// setters mean nothing else on the page assigns them.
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
        /// Every partial render and both administrator checks go through this helper, which is
        /// typed to the page's model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.IRepositoryItemViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
