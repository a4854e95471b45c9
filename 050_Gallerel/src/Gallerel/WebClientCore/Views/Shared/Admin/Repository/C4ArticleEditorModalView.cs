/*
 * Renders the server-side HTML for a two-step AngularJS article editor modal, whose behaviour
 * lives in the client-side c4ArticleEditorController that the outer element names. ExecuteAsync
 * opens the nested container elements, and the helper methods then append the metadata step, the
 * content step, the footer and a set of picker and confirm modals. Each helper writes raw markup
 * that closes elements opened earlier, so they must run once each and in the order ExecuteAsync
 * calls them. Model.ModalId is the one piece of shared state: it seeds the controller, the modal's
 * id and aria attributes, and the form id that dropdowns attach to.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.Internal;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Modals;
using Gallerel.WebClientCore.Models.Parts;

namespace Gallerel.WebClientCore.Views.Shared.Admin.Repository
{
    /// <summary>
    /// Razor page typed on StandardEditModal. All of its output is built by WriteLiteral for fixed
    /// markup and Write for model values and rendered partials, so the HTML tags are balanced only
    /// across method boundaries.
    /// </summary>
    internal sealed class C4ArticleEditorModalView : RazorPage<StandardEditModal>
    {
        /// <summary>
        /// Properties marked RazorInject are set by the Razor page activator before ExecuteAsync
        /// runs, so they are not available in a constructor.
        /// </summary>
        [RazorInject]
        public ScopedSettings _scopedSettings { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        /// <summary>
        /// Html is the only injected helper this page calls, and it renders every partial below.
        /// Write adds each partial's already-rendered HTML to the page at the current position.
        /// </summary>
        [RazorInject]
        public IHtmlHelper<StandardEditModal> Html { get; private set; }

        /// <summary>
        /// Entry point called by the view engine. It writes the controller wrapper, modal shell,
        /// header and form opening, then delegates to the four helpers in a fixed order.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // With no model the page renders nothing at all, rather than a modal with an empty id.
            if (Model == null)
            {
                return;
            }

            // The modal id is passed to the controller's init call inside single quotes within a
            // double-quoted attribute. For ModalId "X" the markup becomes ng-init="init('X')".
            WriteLiteral(@"    <div ng-controller=""c4ArticleEditorController"" ng-init=""init('");
            Write(Model.ModalId);
            WriteLiteral(@"')"">
    <div class=""modal""");
            // The modal div gets id="<ModalId>" only when an id exists, so a null id leaves the
            // attribute off instead of writing an empty one.
            WriteModalIdAttribute("id");
            WriteLiteral(@"
         ng-class=""{ 'modal-fullscreen': modal.isMaximized, 'modal-no-fullscreen': !modal.isMaximized }""
         tabindex=""-1""");
            // The same id is reused as aria-labelledby, so the modal is labelled by whatever
            // element carries that id, presumably inside the header partial.
            WriteModalIdAttribute("aria-labelledby");
            WriteLiteral(@" data-testid=""c4-article-editor-modal"">
        <div class=""modal-dialog modal-xl"">
            <div class=""modal-content"">
                ");
            // The header partial receives the whole StandardEditModal, so it sees the same ModalId
            // and any title the model carries.
            Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));
            WriteLiteral(@"
                <div class=""modal-body"">
                    <div id=""");
            // The form container's id is ModalId followed by "Form". The ui-select and tags
            // dropdowns below attach to it through append-to-parent="#<ModalId>Form", so changing
            // this id means changing those selectors too.
            Write(Model.ModalId);
            // ng-form registers the form as editorForms.c4ArticleEditorForm, which the validation
            // messages address by input name. ng-if="article" keeps both steps out of the DOM
            // until the controller has assigned an article.
            WriteLiteral(@"Form"" ng-form=""editorForms.c4ArticleEditorForm"" novalidate ng-if=""article"">

");
            // Order matters. The content step closes the form and modal-body divs, the footer
            // closes modal-content, modal-dialog and modal, and the supporting modals are then
            // written inside the still-open controller div.
            await WriteMetadataStepAsync();
            await WriteContentStepAsync();
            WriteFooter();
            await WriteSupportingModalsAsync();
            // Closes the ng-controller wrapper opened at the top, so the supporting modals stay
            // inside that controller's element.
            WriteLiteral(@"
    </div>
");
        }

        /// <summary>
        /// Writes a space, the attribute name and the HTML-encoded ModalId in quotes. For name "id"
        /// and ModalId "EditModal" it produces id="EditModal".
        /// </summary>
        private void WriteModalIdAttribute(string name)
        {
            // A null id yields no output, so the attribute is omitted entirely.
            if (Model.ModalId == null)
            {
                return;
            }

            WriteLiteral(" " + name + "=\"");
            Write(Model.ModalId);
            WriteLiteral("\"");
        }

        /// <summary>
        /// Writes the first step, shown while editorStep is 'metadata'. It holds the template
        /// controls (create mode only), the title and slug inputs, the content-type selector, the
        /// document profile selector and tags. Validation messages read
        /// editorForms.c4ArticleEditorForm.&lt;name&gt;.$error, so the input name attributes
        /// c4aeTitle and c4aeSlug must stay in step with them.
        /// </summary>
        private async Task WriteMetadataStepAsync()
        {
            WriteLiteral(@"                        <div ng-show=""editorStep === 'metadata'"" data-testid=""c4ae-metadata-step"">
                            <div class=""mb-3"" ng-show=""editorMode === 'create'"">
                                <button type=""button"" class=""btn btn-secondary"" ng-click=""openTemplatePicker()"" data-testid=""c4ae-template-picker"">
                                    <i class=""far fa-fw fa-file-plus""></i> Create From Template
                                </button>
                                <span class=""ml-2 text-muted"" ng-if=""templateSelection"">
                                    <i class=""far fa-fw fa-file-lines""></i>
                                    Using template: <strong>{{templateSelection.title}}</strong>
                                </span>
                                <div class=""alert alert-warning py-2 mt-2 mb-0"" ng-if=""templateUnresolvedVariables.length > 0"" data-testid=""c4ae-template-unresolved"">
                                    <div><i class=""far fa-fw fa-triangle-exclamation""></i> Some template variables could not be resolved automatically.</div>
                                    <div class=""row mt-2"">
                                        <div class=""col-12 col-md-6 mb-2"" ng-repeat=""variableName in templateUnresolvedVariables track by variableName"">
                                            <label class=""small mb-1"" for=""c4ae-template-variable-{{$index}}"">{{ '{{ ' + variableName + ' }}' }}</label>
                                            <input type=""text"" id=""c4ae-template-variable-{{$index}}"" class=""form-control form-control-sm"" ng-model=""templateVariableValues[variableName]"" placeholder=""Enter value"" />
                                        </div>
                                    </div>
                                    <div class=""mt-2"">
                                        <button type=""button"" class=""btn btn-sm btn-success"" ng-click=""applyTemplateVariableValues()"">
                                            <i class=""far fa-fw fa-wand-magic-sparkles""></i> Apply Variables
                                        </button>
                                    </div>
                                </div>
                            </div>

                            <div class=""form-group has-feedback-pending"">
                                <label for=""c4aeTitleInput"">Title *</label>
                                <input type=""text"" id=""c4aeTitleInput"" name=""c4aeTitle"" class=""form-control""
                                       ng-model=""article.Title"" ng-change=""onTitleChanged()""
                                       n-in-use=""nInUse"" n-maxlength=""256""
                                       n-maxlength-text=""Title length must be between 1 and 256 characters""
                                       required autocomplete=""off"" data-testid=""c4ae-title"" />
                                <div class=""invalid-feedback""
                                     ng-show=""editorForms.c4ArticleEditorForm.c4aeTitle.$error.required && editorForms.c4ArticleEditorForm.c4aeTitle.$touched"">
                                    Title is required
                                </div>
                                <div class=""form-control-feedback-pending""
                                     ng-class=""{'form-control-feedback-pending-show': editorForms.c4ArticleEditorForm.c4aeTitle.$pending}"">
                                    <i class=""far fa-spin fa-code-commit""></i>
                                </div>
                                <div class=""small text-black-50"">A unique title for this article.</div>
                            </div>

                            <div class=""form-group has-feedback-pending"">
                                <label for=""c4aeSlugInput"">Slug *</label>
                                <input type=""text"" id=""c4aeSlugInput"" name=""c4aeSlug"" class=""form-control""
                                       ng-model=""article.Slug"" ng-change=""onSlugChanged()""
                                       n-in-use=""nSlugInUse"" n-pattern=""articleSlugPattern""
                                       n-pattern-text=""Slug must contain only lowercase letters, numbers, and hyphens""
                                       n-maxlength=""256"" required autocomplete=""off"" data-testid=""c4ae-slug"" />
                                <div class=""invalid-feedback""
                                     ng-show=""editorForms.c4ArticleEditorForm.c4aeSlug.$error.required && editorForms.c4ArticleEditorForm.c4aeSlug.$touched"">
                                    Slug is required
                                </div>
                                <div class=""form-control-feedback-pending""
                                     ng-class=""{'form-control-feedback-pending-show': editorForms.c4ArticleEditorForm.c4aeSlug.$pending}"">
                                    <i class=""far fa-spin fa-code-commit""></i>
                                </div>
                                <div class=""small text-black-50"">Use a permanent URL-friendly identifier with lowercase letters, numbers, and hyphens.</div>
                            </div>

                            <div class=""form-group"">
                                <label for=""c4aeContentType"">Content Type</label>
                                <ui-select id=""c4aeContentType"" ng-model=""article.ContentType"" theme=""bootstrap"" append-to-parent=""#");
            // The ui-select dropdown is appended to the form container by id, and the value 0 is
            // shown as HTML and 1 as Markdown. The content step relies on these same two numbers.
            Write(Model.ModalId);
            WriteLiteral(@"Form"">
                                    <ui-select-match placeholder=""Select Content Type"">
                                        <div ng-if=""$select.selected==0"" class=""d-inline-block""><i class=""far fa-fw fa-code""></i> HTML</div>
                                        <div ng-if=""$select.selected==1"" class=""d-inline-block""><i class=""fa-brands fa-markdown fa-fw""></i> Markdown</div>
                                    </ui-select-match>
                                    <ui-select-choices repeat=""item in contentTypeValues"">
                                        <div>
                                            <span ng-if=""item==0""><i class=""far fa-fw fa-code""></i> HTML</span>
                                            <span ng-if=""item==1""><i class=""fa-brands fa-markdown fa-fw""></i> Markdown</span>
                                        </div>
                                    </ui-select-choices>
                                </ui-select>
                                <div class=""small text-black-50"">Choose whether the content is authored as HTML or Markdown.</div>
                            </div>

                            ");
            // The profile selector partial gets the C4ae prefix and the bare ModalId as its
            // parent. Unlike the other dropdowns here, this value has no "#" and no "Form" suffix.
            Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_DocumentProfileSelector.cshtml", new DocumentProfileSelectorPart { IdPrefix = "C4ae", AppendToParent = Model.ModalId }));
            WriteLiteral(@"

                            ");
            // The tags partial binds to article.ArticleTags through the selectDirectorArticleTags
            // manager and attaches its dropdown to the same form container selector as the
            // content-type select.
            Write(await Html.PartialAsync("Parts/Tags", new TagsPart { DisplayName = "Article", NgModel = "article.ArticleTags", JSManager = "selectDirectorArticleTags", Id = "c4aeTags", AppendToParent = "#" + Model.ModalId + "Form" }));
            WriteLiteral(@"
                        </div>

");
        }

        /// <summary>
        /// Writes the second step, shown while editorStep is 'content'. It then closes the form and
        /// modal-body divs that ExecuteAsync opened, which is why WriteFooter must follow it.
        /// </summary>
        private async Task WriteContentStepAsync()
        {
            WriteLiteral(@"                        <div ng-show=""editorStep === 'content'"" data-testid=""c4ae-content-step"">
                            ");
            // The dangling-content resolver is rendered ahead of the editors. The footer's status
            // text and the delete confirm modal both refer to its state.
            Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_DanglingContentPartsResolver.cshtml", new DanglingContentPartsResolverPart { IdPrefix = "C4ae" }));
            WriteLiteral(@"
                            <div ng-if=""isProfileBasedArticle()"">
                                <div class=""mb-1 font-weight-bold"">Article Content</div>
                                <div class=""small text-black-50 mb-3"">Edit the content sections below. Snippet sections are managed by the Document Profile and are read-only here.</div>
                                ");
            // Profile-based articles are edited through the composite workspace instead of the
            // plain editors. Both plain editors below are excluded by !isProfileBasedArticle().
            Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_ProfileCompositeWorkspace.cshtml", new ProfileCompositeWorkspacePart { IsCompositeModal = true }));
            WriteLiteral(@"
                            </div>
                            <div class=""mb-2 font-weight-bold"" ng-hide=""isProfileBasedArticle()"">Content</div>
                            <div ng-if=""article.ContentType === 1 && !isProfileBasedArticle()"">
                                ");
            // ContentType 1 (Markdown) selects the markdown split editor. Both editors bind
            // article.Content and share the splitEditorManager name, and the ng-if conditions keep
            // at most one of them in the DOM at a time.
            Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart { NgModel = "article.Content", EditorType = "markdown", JSManager = "splitEditorManager", Inline = true }));
            WriteLiteral(@"
                            </div>
                            <div ng-if=""article.ContentType === 0 && !isProfileBasedArticle()"">
                                ");
            // ContentType 0 (HTML) selects the HTML variant of the same split editor part.
            Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart { NgModel = "article.Content", EditorType = "html", JSManager = "splitEditorManager", Inline = true }));
            WriteLiteral(@"
                            </div>
                        </div>

                        <div class=""alert alert-danger py-2 mt-2 mb-0"" ng-if=""editorError"" data-testid=""c4ae-error"">
                            <i class=""fas fa-exclamation-triangle mr-1""></i> {{editorError}}
                        </div>
                    </div>
                </div>
");
        }

        /// <summary>
        /// Writes the footer, then closes modal-content, modal-dialog and the modal div. The three
        /// status spans are mutually exclusive: one for the metadata step, and two for the content
        /// step split on hasUnresolvedDanglingContentParts(). The buttons switch between Continue
        /// and Back/Save by editorStep, with Continue gated by canContinue() and Save by canSave().
        /// </summary>
        private void WriteFooter()
        {
            WriteLiteral(@"                <div class=""modal-footer justify-content-between align-items-center"">
                    <div class=""small text-muted"" data-testid=""c4ae-status"">
                        <span ng-show=""editorStep === 'metadata' && !canContinue()"">Title and slug are required.</span>
                        <span ng-show=""editorStep === 'content' && !canSave() && hasUnresolvedDanglingContentParts()"">Decide what happens to each listed content section to enable Save.</span>
                        <span ng-show=""editorStep === 'content' && !canSave() && !hasUnresolvedDanglingContentParts()"">Add at least one character of content to enable Save.</span>
                    </div>
                    <div class=""text-nowrap"">
                        <button type=""button"" class=""btn btn-primary"" ng-click=""modal.close()"" data-testid=""c4ae-cancel"">
                            <i class=""fas fa-fw fa-times""></i> Cancel
                        </button>
                        <button type=""button"" class=""btn btn-success"" ng-show=""editorStep === 'metadata'""
                                ng-disabled=""!canContinue()"" ng-click=""goToContent()"" data-testid=""c4ae-next"">
                            Continue to editor <i class=""far fa-fw fa-arrow-right""></i>
                        </button>
                        <button type=""button"" class=""btn btn-secondary"" ng-show=""editorStep === 'content'""
                                ng-click=""goToMetadata()"" data-testid=""c4ae-back"">
                            <i class=""far fa-fw fa-arrow-left""></i> Back
                        </button>
                        <button type=""button"" class=""btn btn-success"" ng-show=""editorStep === 'content'""
                                ng-disabled=""!canSave()"" ng-click=""save()"" data-testid=""c4ae-save"">
                            <i class=""far fa-fw fa-save"" ng-hide=""editorBusy""></i>
                            <i class=""far fa-fw fa-spin fa-code-commit"" ng-show=""editorBusy""></i> Save
                        </button>
                    </div>
                </div>
            </div>
        </div>
    </div>

");
        }

        /// <summary>
        /// Writes the auxiliary modals after the main modal has closed but inside the controller
        /// wrapper. Each has a distinct ModalId and JSManager name, so instances of the same
        /// partial do not clash.
        /// </summary>
        private async Task WriteSupportingModalsAsync()
        {
            WriteLiteral("    ");
            // The image picker is addressed by the client as C4ArticleEditorImagePickerModal
            // through the imagePickerManager name.
            Write(await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal { ModalId = "C4ArticleEditorImagePickerModal", Title = "Insert Image", JSManager = "imagePickerManager" }));
            WriteLiteral("\r\n\r\n    ");
            // The ArticleLinkPickerModal partial is used three times: for article links, snippets
            // and templates. Only the id, title and manager name tell the three instances apart.
            Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal { ModalId = "C4ArticleEditorArticleLinkModal", Title = "Insert Article Link", JSManager = "articleLinkPickerManager" }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal { ModalId = "C4ArticleEditorSnippetModal", Title = "Insert Snippet", JSManager = "snippetPickerManager" }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/IconPickerModal", new StandardViewModal { ModalId = "C4ArticleEditorIconPickerModal", Title = "Insert Icon", JSManager = "iconPickerManager" }));
            WriteLiteral("\r\n\r\n    ");
            Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal { ModalId = "C4ArticleEditorTemplateModal", Title = "Choose Template", JSManager = "templatePickerManager" }));
            WriteLiteral("\r\n\r\n    ");
            // Shown before a document profile change is applied. Its text is an Angular expression
            // read from documentProfileChangeConfirm, and Yes/No call confirmDocumentProfileChange
            // and cancelDocumentProfileChange.
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "C4ArticleEditorConfirmProfileChange", AriaLabelledBy = "c4ArticleEditorConfirmProfileChange", Title = "Confirm Document Profile Change", Icon = "<i class=\"far fa-fw fa-triangle-exclamation\"></i>", Text = "{{documentProfileChangeConfirm.message}}", YesClick = "confirmDocumentProfileChange()", NoClick = "cancelDocumentProfileChange()" }));
            WriteLiteral("\r\n\r\n    ");
            // Confirms deleting a dangling section's text. The section name comes from
            // danglingResolver.pendingDelete, and the text states that the deletion takes effect
            // only when the article is saved.
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "C4ArticleEditorConfirmDanglingDelete", AriaLabelledBy = "c4ArticleEditorConfirmDanglingDelete", Title = "Confirm delete of content section", Icon = "<i class=\"fas fa-fw fa-trash-can\"></i>", Text = "Delete the text of section <strong>{{danglingResolver.pendingDelete.partName}}</strong>? It is discarded permanently when the Article is saved.", YesClick = "confirmDeleteDanglingContentPart()", NoClick = "cancelDeleteDanglingContentPart()" }));
        }
    }
}
