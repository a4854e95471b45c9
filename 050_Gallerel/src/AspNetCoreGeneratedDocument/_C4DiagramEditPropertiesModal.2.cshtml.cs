/*
 * Renders a modal dialog for editing a C4 diagram's properties as HTML whose behaviour comes from
 * AngularJS scope members such as editDiagram, isEditSaving and isEditDiagramArchived().
 * ExecuteAsync writes the markup in document order. It weaves in partial views for the header, the
 * scope picker, tags, the custom metadata editor and preview, and a hard-delete confirm modal. The
 * modal body is wrapped in a form tag helper whose inner markup lives in a callback, so a
 * Begin/End pair on the lazily built scope manager must surround the callback, the helper setup
 * and the run. The only model value read is PermittedCreateOrModify.
 */
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using System;
    using System.Buffers;
    using System.Linq;
    using System.Text.Encodings.Web;
    using System.Runtime.CompilerServices;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line (1,2)-(15,20) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line (2,2)-(2,39) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line (3,2)-(3,23) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries;

#line default
#line hidden
#nullable disable
#nullable restore
#line (4,2)-(4,27) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Core;

#line default
#line hidden
#nullable disable
#nullable restore
#line (5,2)-(5,29) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable
#nullable restore
#line (6,2)-(6,36) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,2)-(7,43) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.ProductKeysCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line (8,2)-(8,37) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.SecretManagement;

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,2)-(9,34) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,2)-(10,24) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (11,2)-(11,48) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (13,2)-(13,35) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The page type is keyed to its view path by the Identifier metadata.
    /// CreateNewOnMetadataUpdate asks hot reload to build a new type on edit rather than patch this
    /// one in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_C4DiagramEditPropertiesModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__C4DiagramEditPropertiesModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.IRepositoryItemViewModel>
    {
        /// <summary>
        /// Holds the context of the form element being rendered. Begin sets it and End replaces it
        /// with the enclosing context, which is null here because the form is not nested in another
        /// tag helper.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Receives whatever is written between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute, which is used as the value of the novalidate attribute.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built on first access and reused for the page instance. The writing-scope delegates let
        /// tag helper child content go to a buffer instead of straight to the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // A null backing field means no tag helper has run yet on this instance.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Renders the &lt;form&gt; element. It is created per render through CreateTagHelper and
        /// added to the execution context before RunAsync.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        /// <summary>
        /// Emits any content queued for the end of the form just before the closing tag. It runs
        /// alongside FormTagHelper on the same element.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole dialog in order: modal shell, header partial, form body through the tag
        /// helper, footer buttons, then the confirm modal as a sibling of the dialog.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // ng-init hands this modal to editPropertiesModalManager under the id
            // c4EditPropertiesModal, which must match the ModalId given to the header partial.
            // data-backdrop="static" keeps a backdrop click from closing the dialog. ng-class
            // swaps the fullscreen classes on modal.isMaximized.
            WriteLiteral(@"<!-- C4 Diagram Edit Properties Modal -->
<div class=""modal"" id=""c4EditPropertiesModal""
     ng-controller=""blankModalController""
     ng-init=""editPropertiesModalManager.setModal(init('c4EditPropertiesModal', editPropertiesModalManager))""
     ng-class=""{ 'modal-fullscreen': modal.isMaximized, 'modal-no-fullscreen': !modal.isMaximized }""
     data-backdrop=""static""
     tabindex=""-1""
     aria-labelledby=""c4EditPropertiesModalLabel"">
    <div class=""modal-dialog modal-xl"">
        <div class=""modal-content"">
            ");
#nullable restore
#line (12,13)-(12,101) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
// The header partial gets the same ModalId and AriaLabelledBy as the outer div, so its close
// control and label match. Icon is raw HTML markup passed as a string.
Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", new Gallerel.WebClientCore.Models.Modals.StandardViewModal() { ModalId = "c4EditPropertiesModal", AriaLabelledBy = "c4EditPropertiesModalLabel", Title = "Edit Properties", Icon = "<i class=\"far fa-fw fa-pen-to-square\"></i>" }));

#line default
#line hidden
#nullable disable
            // Opens the modal body. It is closed by the literal written after the form output.
            WriteLiteral("\r\n            <div class=\"modal-body\" id=\"c4EditPropertiesModalBody\">\r\n                ");
            // Begins a form element with start and end tags. The lambda is its child content and
            // is not written immediately. It runs only when the content is requested, here through
            // SetOutputContentAsync, and its writes go to a buffer.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "591959e3b8d1c3f06a2b987f5f9c92a133105c7af5139bdebf36d18441c08e776090", async() => {
                // The Name field is required, limited to 256 characters and checked by the
                // n-in-use directive. Its name c4EditName is what the footer Save button reads
                // from editDiagramPropertiesForm to test $invalid. Like the other descriptive
                // fields, it is disabled while archived or saving.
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
                                </div>
                                <");
                // The Test Link block appears only when WebSite is neither null nor the empty
                // string. An unset or cleared field therefore shows no link.
                WriteLiteral(@"div class=""form-group"">
                                    <label for=""c4EditDescription"">Description</label>
                                    <textarea cols=""20"" rows=""2"" id=""c4EditDescription"" name=""c4EditDescription"" ng-model=""editDiagram.Description"" class=""form-control"" ng-disabled=""isEditDiagramArchived() || isEditSaving""></textarea>
                                    <div class=""small text-black-50"">Description of the C4 Diagram</div>
                                </div>
                                <div class=""form-group"">
                                    <div class=""d-flex align-items-end"">
                                        <label for=""c4EditWebSite"">Web Site</label>
                                        <div class=""ml-auto mb-1 small"" ng-if=""editDiagram.WebSite != null && editDiagram.WebSite != ''"" title=""Test Link"">
                                            <i class=""far fa-link""></i> <a href=""{{editDiagram.WebSite}}"" target=""_blank"">Test Link <sup><i class=""far fa-e");
                // WebSite allows up to 1024 characters. The scope group that follows is hidden for
                // landscape diagrams, so no scope is asked for them.
                WriteLiteral(@"xternal-link""></i></sup></a>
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
#line (40,37)-(40,332) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
// Disabled is passed as an AngularJS expression string for the picker to bind, not evaluated here.
// AppendToParent targets #c4EditPropertiesForm, the id attached to the form through
// __tagHelperAttribute_0, so renaming one requires renaming the other.
Write(await Html.PartialAsync("Admin/Repository/Parts/_C4ScopePicker", new Gallerel.WebClientCore.Models.Parts.C4ScopePickerPart() { Picker = "editScopePicker", TestIdBase = "edit-properties-scope", InputId = "c4EditScopeSearchInput", AppendToParent = "#c4EditPropertiesForm", Disabled = "isEditDiagramArchived() || isEditSaving" }));

#line default
#line hidden
#nullable disable
                // Of the state alerts, the archived one depends only on isEditDiagramArchived().
                // The missing-scope warning needs the diagram not archived, not a landscape and
                // lacking a scope.
                WriteLiteral(@"
                                    <div class=""small text-black-50"">The {{getEditScopeRequiredLabelText()}} this diagram describes in the repository</div>
                                </div>
                                <div class=""form-group"">
                                    <div class=""font-weight-bold"">State</div>
                                    <div class=""alert alert-danger py-2 mb-2"" ng-if=""isEditDiagramArchived()"" data-testid=""edit-properties-archived-state-alert"">
                                        <div class=""font-weight-bold""><i class=""far fa-lock mr-1""></i>Archived diagrams are locked</div>
                                        <div class=""small"">Only the state can be changed here. Restore the diagram to Draft first, then continue editing and use the Designer page to promote it.</div>
                                    </div>
                                    <div class=""alert alert-warning py-2 mb-2"" ng-if=""!isEditDiagramArchived() && !isEditDiagramLandscape() &&");
                // The info alert shows when the diagram is not archived, its scope is present and
                // editOriginalDiagramState is not 1, the value the Active radio uses. For example,
                // a diagram loaded as Draft (2) with a scope set shows this alert.
                WriteLiteral(@" isEditDiagramScopeMissing()"" data-testid=""edit-properties-missing-scope-alert"">
                                        <div class=""font-weight-bold""><i class=""far fa-triangle-exclamation mr-1""></i>Architectural Scope required before Active</div>
                                        <div class=""small"">This diagram has no architectural scope, so Active is unavailable. Set Architectural Scope above; Drafts are promoted to Active on the Designer page.</div>
                                    </div>
                                    <div class=""alert alert-info py-2 mb-2"" ng-if=""!isEditDiagramArchived() && !isEditDiagramScopeMissing() && editOriginalDiagramState !== 1"" data-testid=""edit-properties-promote-via-designer-alert"">
                                        <div class=""font-weight-bold""><i class=""far fa-circle-info mr-1""></i>Promotion stays on the Designer page</div>
                                        <div class=""small"">Use the Designer page to promote a Draft after validation. This moda");
                // The Active radio sets DiagramState to 1. Unlike Draft and Archived, it also
                // depends on canEditDiagramRemainActive(), so Active can be blocked while saving
                // is idle.
                WriteLiteral(@"l can keep an already Active diagram Active, but it does not promote Drafts.</div>
                                    </div>
                                    <div class=""custom-control custom-radio mb-2"">
                                        <input type=""radio"" class=""custom-control-input"" id=""c4EditStateActive"" name=""c4EditState"" ng-model=""editDiagram.DiagramState"" ng-value=""1""
                                               ng-disabled=""!canEditDiagramRemainActive() || isEditSaving"" />
                                        <label class=""custom-control-label"" for=""c4EditStateActive"" data-testid=""edit-state-badge-active"">
                                            <span class=""badge badge-success mr-2""><i class=""far fa-fw fa-circle-check""></i> Active</span>
                                            <span class=""small text-muted"">Current published state</span>
                                        </label>
                                    </div>
                                    <di");
                // The Draft (2) and Archived (3) radios are disabled only while saving. That is
                // how an archived diagram, with its other fields locked, can still be moved back
                // to Draft.
                WriteLiteral(@"v class=""custom-control custom-radio mb-2"">
                                        <input type=""radio"" class=""custom-control-input"" id=""c4EditStateDraft"" name=""c4EditState"" ng-model=""editDiagram.DiagramState"" ng-value=""2""
                                               ng-disabled=""isEditSaving"" />
                                        <label class=""custom-control-label"" for=""c4EditStateDraft"" data-testid=""edit-state-badge-draft"">
                                            <span class=""badge badge-warning mr-2""><i class=""far fa-fw fa-pen""></i> Draft</span>
                                            <span class=""small text-muted"">Required before future promotion</span>
                                        </label>
                                    </div>
                                    <div class=""custom-control custom-radio"">
                                        <input type=""radio"" class=""custom-control-input"" id=""c4EditStateArchived"" name=""c4EditState"" ng-model=""editDiagram.DiagramSt");
                // The tags picker sits inside a wrapper rendered only when the diagram is not
                // archived. The archived case gets a lock notice instead.
                WriteLiteral(@"ate"" ng-value=""3""
                                               ng-disabled=""isEditSaving"" />
                                        <label class=""custom-control-label"" for=""c4EditStateArchived"" data-testid=""edit-state-badge-archived"">
                                            <span class=""badge badge-danger mr-2""><i class=""far fa-fw fa-archive""></i> Archived</span>
                                            <span class=""small text-muted"">Read-only historical state</span>
                                        </label>
                                    </div>
                                </div>
                                <div ng-if=""!isEditDiagramArchived()"">
                                    ");
#nullable restore
#line (103,37)-(103,464) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
// The tags partial binds editDiagram.Tags and reports each change through
// editDiagramTagAdded($item) and editDiagramTagRemoved($item). AppendToParent again depends on the
// form id c4EditPropertiesForm.
Write(await Html.PartialAsync("Parts/Tags", new Gallerel.WebClientCore.Models.Parts.TagsPart() { DisplayName = "C4 Diagram", NgModel = "editDiagram.Tags", JSManager = "selectDirectorTags", Id = "C4EditDiagramTags", AppendToParent = "#c4EditPropertiesForm", OnSelect = "editDiagramTagAdded($item)", OnRemove = "editDiagramTagRemoved($item)" }));

#line default
#line hidden
#nullable disable
                // This lock notice and the tags wrapper above use opposite ng-if conditions, so
                // exactly one of them appears. The same pairing applies to the two right-hand
                // columns.
                WriteLiteral(@"
                                </div>
                                <div class=""alert alert-secondary py-2"" ng-if=""isEditDiagramArchived()"" data-testid=""edit-properties-archived-tags-locked"">
                                    <i class=""far fa-lock mr-1""></i>
                                    Tags are read-only while the diagram is archived. Restore it to Draft first.
                                </div>
                                <div class=""small text-black-50"">
                                    <i>Fields marked with * are mandatory</i>
                                </div>
                            </div>
                        </div>
                    </div>
                    <!-- Right column: Custom Metadata -->
                    <div class=""col-12 col-lg-6"" ng-if=""!isEditDiagramArchived()"">
                        <div class=""card mb-3"">
                            <div class=""card-header"">
                                <div class=""d-flex align-items-center"">");
                // Both tab links pass the preview tab selector and the scope name 'editDiagram' to
                // customMetaDataManager, which switches between edit and preview of the same
                // metadata.
                WriteLiteral(@"
                                    <nav class=""flex-grow-1"">
                                        <div class=""nav nav-tabs card-header-tabs card-header-no-widescreen"">
                                            <a class=""nav-item nav-link active"" data-toggle=""tab""
                                               href=""#c4diagram-edit-modal-tab""
                                               ng-click=""customMetaDataManager.showCustomMetaDataEdit('#c4diagram-preview-modal-tab','editDiagram')"">
                                                <i class=""fas fa-fw fa-edit""></i> Edit
                                            </a>
                                            <a class=""nav-item nav-link"" data-toggle=""tab""
                                               href=""#c4diagram-preview-modal-tab""
                                               ng-click=""customMetaDataManager.showCustomMetaDataPreview('#c4diagram-preview-modal-tab','editDiagram')"">
                                                <");
                // The edit tab starts active, matching the link marked active above.
                WriteLiteral(@"i class=""far fa-fw fa-eye""></i> Preview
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
#line (136,41)-(136,327) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
// This is the one place the page model is read: PermittedCreateOrModify is passed straight through
// to the metadata editor. CurrentRepositoryType selects the C4 diagram metadata set.
Write(await Html.PartialAsync("Repository/CustomMetaDatas/_EditorDynamic", new Gallerel.WebClientCore.Models.CustomMetaDatasEditorViewModel() { ParentNameId = "c4EditModal" , CurrentRepositoryType = Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.C4Diagram , PermittedCreateOrModify = Model.PermittedCreateOrModify }));

#line default
#line hidden
#nullable disable
                // Closes the edit tab and opens the preview tab pane, whose id is the selector
                // given to the tab links.
                WriteLiteral("\r\n                                    </div>\r\n                                    <div id=\"c4diagram-preview-modal-tab\" class=\"tab-pane\">\r\n                                        ");
#nullable restore
#line (139,41)-(139,150) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
// The preview binds to the same editDiagram scope name as the editor, so it shows the values being
// edited.
Write(await Html.PartialAsync("Log/CustomMetaDatas", new Gallerel.WebClientCore.Models.CustomMetaDataViewItemModel("editDiagram", true, true)));

#line default
#line hidden
#nullable disable
                // This column replaces the metadata card when the diagram is archived. Its ng-if
                // is the negation of the one on the editable column.
                WriteLiteral(@"
                                    </div>
                                </div>
                            </div>
                        </div>
                    </div>
                    <div class=""col-12 col-lg-6"" ng-if=""isEditDiagramArchived()"">
                        <div class=""card mb-3"">
                            <div class=""card-body"">
                                <div class=""alert alert-secondary mb-0"" data-testid=""edit-properties-archived-metadata-locked"">
                                    <div class=""font-weight-bold""><i class=""far fa-lock mr-1""></i>Custom metadata is read-only</div>
                                    <div class=""small mb-0"">Restore the diagram to Draft before changing tags, metadata, or descriptive fields.</div>
                                </div>
                            </div>
                        </div>
                    </div>
                </div>
                ");
            }
            );
            // The helpers must be added to the context before the attributes and before RunAsync,
            // because RunAsync processes only the helpers already registered.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // These add the static id and name attributes. The name editDiagramPropertiesForm is
            // how AngularJS exposes the form to the footer's validity checks, and the id is the
            // AppendToParent target for the scope and tag pickers.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Opens and closes an attribute writing scope with nothing written, so the buffer
            // receives whatever EndWriteTagHelperAttribute returns for that empty scope.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // Adds novalidate in minimized style, so only the attribute name is rendered. This
            // turns off the browser's built-in constraint validation and leaves required and
            // maxlength to AngularJS.
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            // Runs each registered helper's processing against the shared context and output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper supplied content, the child-content lambda is run here to fill the form
            // body.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element, with any end-of-form content, to the page.
            Write(__tagHelperExecutionContext.Output);
            // Pops this form's context. Every Begin needs a matching End or later tag helpers
            // would see the wrong scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Save stays disabled while the name is empty, saving is underway, the edit is
            // pristine, or the name control is invalid. The c4EditName existence test avoids
            // reading $invalid before the control is registered on the form.
            WriteLiteral(@"
            </div>
            <div class=""modal-footer"">
                <button type=""button"" class=""btn btn-danger mr-auto"" ng-click=""showDeleteEditedDiagramConfirm()""
                        ng-disabled=""isEditSaving""
                        data-testid=""edit-properties-delete-btn"">
                    <i class=""far fa-fw fa-trash-can""></i> Hard Delete
                </button>
                <div class=""btn-group"">
                    <button type=""button"" class=""btn btn-success"" ng-click=""saveEditedProperties()""
                            ng-disabled=""!editDiagram.Name || isEditSaving || isEditPristine || (editDiagramPropertiesForm.c4EditName && editDiagramPropertiesForm.c4EditName.$invalid)""
                            data-testid=""edit-properties-save-btn"">
                        <i class=""far fa-fw fa-floppy-disk""></i> Save
                    </button>
                    <button type=""button"" class=""btn btn-primary"" ng-click=""cancelEditProperties()""
                            da");
                // The discard panel's Save & Close leaves out the isEditPristine check, so it can
                // be pressed even without changes, unlike the main Save button.
                WriteLiteral(@"ta-testid=""edit-properties-cancel-btn"">
                        <i class=""fas fa-fw fa-times""></i> Cancel
                    </button>
                </div>
                <div ng-show=""editConfirmDiscard"" class=""w-100 mt-2 alert alert-warning py-2 px-3 d-flex align-items-center flex-wrap gap-1"" data-testid=""edit-discard-confirm"">
                    <i class=""fas fa-exclamation-triangle mr-2""></i>
                    <span class=""flex-grow-1 small font-weight-bold"">You have unsaved changes. Save or discard?</span>
                    <button type=""button"" class=""btn btn-sm btn-success mr-1"" ng-click=""saveEditedProperties()""
                            ng-disabled=""!editDiagram.Name || isEditSaving || (editDiagramPropertiesForm.c4EditName && editDiagramPropertiesForm.c4EditName.$invalid)""
                            data-testid=""discard-confirm-save-btn"">
                        <i class=""far fa-fw fa-floppy-disk""></i> Save &amp; Close
                    </button>
                    <button t");
                // Discard calls confirmDiscardEdit(). Keep Editing just clears editConfirmDiscard
                // in the view, which hides the panel again.
                WriteLiteral(@"ype=""button"" class=""btn btn-sm btn-danger mr-1"" ng-click=""confirmDiscardEdit()""
                            data-testid=""discard-confirm-discard-btn"">
                        <i class=""far fa-fw fa-trash""></i> Discard
                    </button>
                    <button type=""button"" class=""btn btn-sm btn-secondary"" ng-click=""editConfirmDiscard = false""
                            data-testid=""discard-confirm-keep-btn"">
                        <i class=""far fa-fw fa-arrow-left""></i> Keep Editing
                    </button>
                </div>
            </div>
        </div>
    </div>
</div>

");
#nullable restore
#line (199,9)-(199,782) "C:\Gallerel\Gallerel2026\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4DiagramEditPropertiesModal.cshtml"
// The confirm modal is rendered after the dialog's closing tags, not inside it. Its Text is raw
// HTML with interpolation that falls back from editDiagram.Name to diagram.Name to the literal
// 'this C4 Diagram'. Confirming calls deleteEditedDiagram(), and Yes is disabled while
// isEditSaving.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal() { ConfirmModalId = "ConfirmModalDeleteEditedDiagram", AriaLabelledBy = "confirmModalDeleteEditedDiagram", Title = "Confirm intent to Hard Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "<div class=\"alert alert-danger py-2 mb-3\"><i class=\"fas fa-exclamation-triangle mr-1\"></i> <strong>Warning:</strong> This permanently hard deletes the diagram.</div><div class=\"alert alert-warning py-2 mb-3\"><i class=\"fas fa-link mr-1\"></i> Any references that point to this diagram, including links from other diagrams and related assistance records, will also be removed.</div><div class=\"alert alert-info py-2 mb-3\"><i class=\"fas fa-info-circle mr-1\"></i> Prefer soft delete? Set state to <strong>Archived</strong> and save.</div>Are you sure you want to hard delete C4 Diagram <strong>{{editDiagram.Name || (diagram && diagram.Name) || 'this C4 Diagram'}}</strong>?", YesClick = "deleteEditedDiagram()" , YesDisabled = "isEditSaving" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The RazorInject properties are set by the view activator from dependency injection
        /// before ExecuteAsync runs. The default! initializers only satisfy nullability.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to IRepositoryItemViewModel, which gives the page its strongly typed Model. It is
        /// used here for PartialAsync and Raw.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.IRepositoryItemViewModel> Html { get; private set; } = default!;
        /// <summary>
        /// One runner per page instance, used by the form's RunAsync.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// The static attributes are shared by every instance. Their values are HtmlString, so they
        /// are written without encoding.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("c4EditPropertiesForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("editDiagramPropertiesForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
