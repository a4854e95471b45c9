/*
 * Renders the C4 diagram admin section as HTML, with AngularJS directives that the browser wires
 * to a client-side scope. ExecuteAsync writes one stream from top to bottom: an API message panel,
 * feature and permission flags computed once, hidden ng-init markers, modals that only appear for
 * the right permission, a create form wrapped by the form tag helper, confirmation dialogs, a
 * compare-target selector and finally the diagrams table. The injected ScopedSettings feed the two
 * permission checks, and those booleans decide which blocks are written at all. Modal ids and
 * scope names in the markup must match the header models built near the top.
 */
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
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
#nullable restore
#line 2 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The Identifier metadata is the app-relative view path; changing the string changes which
    /// view name resolves to this class.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/C4DiagramsPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_C4DiagramsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Holds the tag helper element being processed; the scope manager replaces it on Begin and
        /// hands back the enclosing one on End.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Receives the text written between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute, and is then passed on as an attribute value.
        /// </summary>
        private string __tagHelperStringValueBuffer;

        /// <summary>
        /// Shared by every render because it never changes; it is attached to the create form below
        /// so the rendered element carries name="createDiagramForm", the name that Angular form
        /// bindings can reference.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("createDiagramForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Created lazily on first access and tied to the page's writing-scope methods, so content
        /// written inside a tag helper's body lambda goes to its own buffer instead of straight to
        /// the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager { get { if (__backed__tagHelperScopeManager == null) { __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope); } return __backed__tagHelperScopeManager; } }
        /// <summary>
        /// Stays null until the property above first needs a scope manager.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager;
        /// <summary>
        /// Set per render by CreateTagHelper just before the form element is processed.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        /// <summary>
        /// Runs together with the form tag helper on the same element; both are added to one
        /// execution context, so they process the same output.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes literals and partials strictly in source order, so reordering statements reorders
        /// the HTML. Each Html.PartialAsync is awaited before the next write, which keeps nested
        /// partial output in place. Only the permission flags decide which of the import, edit,
        /// create, delete, archive and bulk-action blocks appear; the compare selector and the
        /// table are always written.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 13 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
// Written for every user before any permission check. JSManager "apiCalls" names the client-side
// object the panel binds to, so the controller script must expose that name.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel() {JSManager = "apiCalls" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 15 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Used only to decide whether the hidden hasMapify marker is written below.
 bool isMapifyEnabled = Html.IsPartActive(GallerelFeatures.Mapify);

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // ViewBag is dynamic, so an entry that was never set reads as null and "?? false" turns that into
 // false. A controller that sets UseContracts = true causes the useContracts marker to be written.
 bool isUseContractsEnabled = ViewBag.UseContracts ?? false;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Checked once per render against the injected scoped settings. It gates the import modal, icon
 // picker, create modal, layered override modal and the open-designer confirmation.
 bool canCreateC4 = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryModule_C4Diagram_Create, _scopedSettings.Settings);

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Gates the edit-properties and metadata modals, the delete and archive confirmations and the
 // With Selected dialogs. Together with canCreateC4 it also gates the component type overlay.
 bool canModifyC4 = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryModule_C4Diagram_Modify, _scopedSettings.Settings);

#line default
#line hidden
#nullable disable

#nullable restore
#line 20 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Only handed to the edit-properties modal further down, so its label affects that modal alone.
 var c4EditRepoModel = new RepositoryItemViewModel("C4 Diagrams");

#line default
#line hidden
#nullable disable

#nullable restore
#line 21 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
// NgShowCreate and NgShowModify are scope expression names, not values. The client must define
// addC4Diagram and c4DiagramAvailable for the create and modify controls to show.
c4EditRepoModel.PermittedCreateOrModify = new PermittedCreateOrModify() { IsPermittedCreate = canCreateC4, IsPermittedModify = canModifyC4, NgShowCreate = "addC4Diagram", NgShowModify = "c4DiagramAvailable" };

#line default
#line hidden
#nullable disable

#nullable restore
#line 23 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // ModalId must equal the id of the create modal div written later, and ModalExpression must match
 // the scope object whose setId is called in that div's ng-init. A mismatch detaches the header
 // from its dialog.
 var createDiagramModalHeader = new StandardViewModal() {ModalId = "CreateC4DiagramModal", Title = "New C4 Diagram", Icon = "<i class=\"far fa-fw fa-chart-diagram\"></i>", ModalExpression = "createDiagramModal"};

#line default
#line hidden
#nullable disable

#nullable restore
#line 24 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Pairs with the CreateC4DiagramLayeredOverrideModal div and the createLayeredOverrideModal scope
 // object in the same way as the create header.
 var createLayeredOverrideModalHeader = new StandardViewModal() {ModalId = "CreateC4DiagramLayeredOverrideModal", Title = "Confirm Layered Scope Override", Icon = "<i class=\"fas fa-fw fa-exclamation-triangle text-primary\"></i>", ModalExpression = "createLayeredOverrideModal"};

#line default
#line hidden
#nullable disable

#nullable restore
#line 25 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Header for the compare selector; its ModalId matches the compare modal's div id, and that modal
 // is written for every user.
 var compareTargetSelectorModalHeader = new StandardViewModal() {ModalId = "c4CompareTargetSelectorModal", Title = "Select Compare Target", Icon = "<i class=\"far fa-fw fa-columns\"></i>", ModalExpression = "compareTargetSelectorModal"};

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // The hidden div only sets hasMapify on the Angular scope. When the feature is off nothing is
 // written, so the client sees hasMapify as undefined rather than false.
 if(isMapifyEnabled)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div ng-init=\"hasMapify = true\" class=\"d-none\"></div>\r\n");
#nullable restore
#line 29 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
}

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Same pattern as the Mapify marker: useContracts becomes true on the scope only when the ViewBag
 // flag was true, and is otherwise left undefined.
 if(isUseContractsEnabled)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div ng-init=\"useContracts = true\" class=\"d-none\"></div>\r\n");
#nullable restore
#line 33 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 35 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // The import modal appears only for users who may create diagrams; users without the right get no
 // markup for it.
 if (canCreateC4)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
Write(await Html.PartialAsync("Admin/Repository/_C4ImportModal"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
                                                            
}

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // The component type overlay serves both creating and editing, so either permission is enough to
 // write it.
 if (canCreateC4 || canModifyC4)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line 42 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
Write(await Html.PartialAsync("Admin/Repository/_ComponentTypeEditOverlay"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 42 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
                                                                        
}

#line default
#line hidden
#nullable disable
#nullable restore
#line 45 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Users who may create but not modify get none of the three editing modals in this block.
 if(canModifyC4)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line 47 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
Write(await Html.PartialAsync("Admin/Repository/_C4DiagramEditPropertiesModal", c4EditRepoModel));

#line default
#line hidden
#nullable disable
#nullable restore
#line 48 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
// The {{ }} parts of the title are Angular interpolations evaluated in the browser, not on the
// server. Both modals in this block share JSManager customMetaDataManager, so they bind to one
// client object.
Write(await Html.PartialAsync("Modals/CustomMetaDataAttachmentModal", new StandardEditModal() {ModalId = "CustomMetaDataAttachmentModal", Title = "Editing Attachments for '{{title}}' on '{{manager.repositoryItem.Name}}'", JSManager = "customMetaDataManager"}));

#line default
#line hidden
#nullable disable
#nullable restore
#line 49 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
// Reuses customMetaDataManager and reads the title from splitEditor.title on the client.
Write(await Html.PartialAsync("Modals/SplitEditorModal", new StandardEditModal() {ModalId = "SplitEditorModal", Title = "Editing '{{splitEditor.title}}' on '{{manager.repositoryItem.Name}}'", JSManager = "customMetaDataManager"}));

#line default
#line hidden
#nullable disable
#nullable restore
#line 49 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
                                                                                                                                                                                                                  
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 51 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Uses the same condition as the import modal, since importIconPickerManager only serves imports.
 if (canCreateC4)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line 53 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
// AriaLabelledBy should match the label id the icon picker partial renders so screen readers can
// name the dialog.
Write(await Html.PartialAsync("Modals/IconPickerModal", new StandardViewModal() { ModalId = "IconPickerImport", AriaLabelledBy = "iconPickerImport", Title = "Select Icon", JSManager = "importIconPickerManager" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 53 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
                                                                                                                                                                                                              
}

#line default
#line hidden
#nullable disable
            // The HTML comment goes out in the response; it is markup, not a server-side note.
            WriteLiteral("\r\n<!-- Create C4 Diagram modal -->\r\n");
#nullable restore
#line 56 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Covers three pieces in order: the create modal, the layered-scope override modal and the
 // open-in-designer confirmation. All three are absent without create permission.
 if (canCreateC4)
{

#line default
#line hidden
#nullable disable
            // ng-init registers the element id with createDiagramModal, and ng-class swaps
            // fullscreen classes from its isMaximized flag. The id must stay equal to
            // createDiagramModalHeader.ModalId.
            WriteLiteral(@"<div class=""modal"" id=""CreateC4DiagramModal"" ng-init=""createDiagramModal.setId('CreateC4DiagramModal')"" ng-class=""{ 'modal-fullscreen': createDiagramModal.isMaximized, 'modal-no-fullscreen': !createDiagramModal.isMaximized }"" tabindex=""-1"" role=""dialog"" aria-labelledby=""CreateC4DiagramModalLabel"" data-keyboard=""true"">
    <div class=""modal-dialog modal-lg"" role=""document"">
        <div class=""modal-content"">
            ");
#nullable restore
#line 59 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
       // Written inside modal-content before the body, so the header sits above the form.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", createDiagramModalHeader));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <div class=\"modal-body\">\r\n                ");
            // Opens the scope for the form tag helper. The lambda holds the form's inner markup
            // and runs only when the content is requested after the helpers execute, not at this
            // point.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "d4a496433b3ab4444d77398ca0621041f43ad8c6d61d52ddfa7ff78245b32bf613382", async() => {
                // The form has no submit button; the footer buttons call createDiagram() and
                // cancelCreateDiagram() through ng-click, so the form serves Angular binding and
                // validation only.
                WriteLiteral(@"
                <!-- Diagram Set selection -->
                <div class=""form-group mb-3"">
                    ");
#nullable restore
#line 63 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
               // A fresh selector part is passed each render, so the set selector gets no
               // server-side preselection.
               Write(await Html.PartialAsync("Admin/Repository/Parts/_C4DiagramSetSelectorPanel", new C4DiagramSetSelectorPart()));

#line default
#line hidden
#nullable disable
                // The name input has a 256-character limit and an in-use check
                // (nInUseCreateDiagram). The state select is always disabled because new diagrams
                // start as Draft. The scope group appears only when createRequiresScopeSelection()
                // is true. The mode selector shows under "!createSelectedSet || createNewSetMode",
                // while the inherited-mode note and the copy-tags checkbox use the exact negation.
                // For example, with an existing set chosen and new-set mode off, the mode selector
                // is removed and the note and checkbox appear. ng-if removes elements instead of
                // hiding them, so their bindings stop too.
                WriteLiteral(@"
                </div>

                <hr />

                <div class=""form-group"">
                    <label for=""c4DiagramName"">Name</label>
                    <input type=""text"" class=""form-control"" id=""c4DiagramName"" name=""c4DiagramName"" ng-model=""newDiagram.Name"" placeholder=""Enter diagram name"" required n-in-use=""nInUseCreateDiagram"" n-maxlength=""256"" n-maxlength-text=""Name length must be between 1 and 256 characters"" />
                    <small class=""form-text text-muted"">A unique, descriptive name for this C4 diagram.</small>
                </div>
                <div class=""form-group"">
                    <label for=""c4DiagramDescription"">Description</label>
                    <textarea class=""form-control"" id=""c4DiagramDescription"" ng-model=""newDiagram.Description"" rows=""3"" placeholder=""Optional description""></textarea>
                    <small class=""form-text text-muted"">Optional text describing the purpose or architectural scope of this diagram.</small>
                </div>
                <div class=""form-group"">
                    <label for=""c4DiagramLevel"">Level</label>
                    <ui-select ng-model=""newDiagram.Level"" theme=""bootstrap"" on-select=""onCreateLevelSelected($item)"">
                        <ui-select-match placeholder=""Select a Level"" allow-clear=""false"">
                            <div class=""d-inline mr-2"" ng-if=""$select.selected != null"" ng-bind-html=""getC4LevelIcon($select.selected.Value)""></div>{{$select.selected.Name}}
                        </ui-select-match>
                        <ui-select-choices repeat=""item in c4LevelOptions | filter: { Name: $select.search }"">
                            <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.Value}}</sup></div>
                            <div><div class=""d-inline mr-2"" ng-bind-html=""getC4LevelIcon(item.Value)""></div><span ng-bind-html=""item.Name | highlight: $select.search""></span></div>
                        </ui-select-choices>
                    </ui-select>
                    <small class=""form-text text-muted"">Layered mode keeps Context, Container, and Component views structurally consistent and is recommended for new work. Free Draw keeps independent diagrams and may require sync.</small>
                </div>
                <div class=""form-group"">
                    <label for=""c4DiagramState"">Diagram State</label>
                    <ui-select ng-model=""newDiagram.DiagramState"" theme=""bootstrap"" ng-disabled=""true"">
                        <ui-select-match placeholder=""Select a State"" allow-clear=""false"">
                            <div class=""d-inline mr-2"" ng-if=""$select.selected != null"" ng-bind-html=""getC4StateIcon($select.selected.Value)""></div>{{$select.selected.Name}}
                        </ui-select-match>
                        <ui-select-choices repeat=""item in c4StateOptions | filter: { Name: $select.search }"">
                            <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.Value}}</sup></div>
                            <div><div class=""d-inline mr-2"" ng-bind-html=""getC4StateIcon(item.Value)""></div><span ng-bind-html=""item.Name | highlight: $select.search""></span></div>
                        </ui-select-choices>
                    </ui-select>
                    <small class=""form-text text-muted"">New diagrams are always created as Draft. Promote to Active only after architectural scope and structure are validated.</small>
                </div>
                <div class=""form-group"" ng-if=""createRequiresScopeSelection()"" data-testid=""create-diagram-scope-group"">
                    <label for=""c4DiagramScopeSearch"">Architectural Scope</label>
                    <div class=""small text-muted mb-1"">Layered {{getC4LevelName(newDiagram.Level.Value || newDiagram.Level)}} diagrams require a {{createScopeEntityTypeLabel()}} architectural scope.</div>

                    <div class=""input-group mb-2"">
                        <input type=""text""
                               class=""form-control""
                               id=""c4DiagramScopeSearch""
                               ng-model=""createScopeSearchText""
                               placeholder=""Search {{createScopeEntityTypeLabel()}} by name""
                               ng-focus=""createScopePickerOpen = true""
                               autocomplete=""off"" />
                        <div class=""input-group-append"">
                            <button class=""btn btn-outline-secondary"" type=""button"" ng-click=""createScopePickerOpen = !createScopePickerOpen"">
                                <i class=""far fa-search""></i>
                            </button>
                        </div>
                    </div>

                    <div class=""border rounded p-2 mb-2"" ng-show=""createScopePickerOpen"">
                        <div class=""small text-muted"" ng-show=""createScopeSearching""><i class=""far fa-fw fa-spin fa-code-commit""></i> Searching...</div>
                        <div class=""small text-muted"" ng-show=""!createScopeSearching && createScopeSearchResults.length === 0"">No matching {{createScopeEntityTypeLabel()}} found.</div>
                        <div class=""list-group"" ng-show=""!createScopeSearching && createScopeSearchResults.length > 0"" style=""max-height:180px; overflow-y:auto;"">
                            <button type=""button""
                                    class=""list-group-item list-group-item-action""
                                    ng-repeat=""item in createScopeSearchResults""
                                    ng-click=""createSelectScopeEntity(item)"">
                                <i class=""far fa-fw"" ng-class=""item.type === 1 ? 'fa-cube' : 'fa-cog'""></i> {{item.name}}
                            </button>
                        </div>
                    </div>

                    <div class=""alert alert-light border py-1 px-2 mb-1"" ng-show=""createScopeEntityId"">
                        <i class=""far fa-check-circle text-success""></i>
                        Using {{createScopeEntityTypeLabel()}} architectural scope:
                        <strong>{{createScopeEntityName}}</strong>
                        <button type=""button"" class=""btn btn-link btn-sm p-0 ml-2"" ng-click=""createClearScopeEntity()"">Clear</button>
                    </div>
                    <small class=""form-text text-muted"" ng-show=""createScopeSearchHint"">{{createScopeSearchHint}}</small>
                </div>
                <div class=""alert alert-warning"" role=""alert"" ng-if=""createHasLayeredScopeBlockReason()"" data-testid=""create-diagram-layered-scope-warning"">
                    <div class=""font-weight-bold mb-1""><i class=""fas fa-exclamation-triangle mr-1""></i> {{getCreateLayeredScopeBlockTitle()}}</div>
                    <div class=""mb-1"">{{getCreateLayeredScopeBlockReason()}}</div>
                    <div class=""small mb-2""><i class=""far fa-compass mr-1""></i> {{getCreateLayeredScopeBlockAction()}}</div>
                    <button type=""button"" class=""btn btn-outline-primary btn-sm"" ng-click=""openCreateLayeredScopeOverrideDialog()"">
                        <i class=""far fa-external-link-square-alt mr-1""></i> Create anyway with explicit override
                    </button>
                </div>
                <div class=""form-group"" ng-if=""!createSelectedSet || createNewSetMode"">
                    <label for=""c4DiagramMode"">Diagram Mode</label>
                    <ui-select ng-model=""newDiagram.DiagramMode"" theme=""bootstrap"" ng-disabled=""!!createSelectedSet && !createNewSetMode"">
                        <ui-select-match placeholder=""Select a Mode"" allow-clear=""false"">
                            <div class=""d-inline mr-2"" ng-if=""$select.selected != null""><i class=""{{$select.selected.Icon}}""></i></div>{{$select.selected.Name}}
                        </ui-select-match>
                        <ui-select-choices repeat=""item in c4DiagramModeOptions | filter: { Name: $select.search }"">
                            <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.Value}}</sup></div>
                            <div><div class=""d-inline mr-2""><i class=""{{item.Icon}}""></i></div><span ng-bind-html=""item.Name | highlight: $select.search""></span></div>
                        </ui-select-choices>
                    </ui-select>
                    <small class=""form-text text-muted"">Layered mode keeps Context, Container, and Component views structurally consistent and is recommended for new work. Free Draw keeps independent diagrams and may require sync.</small>
                </div>
                <div class=""form-group"" ng-if=""createSelectedSet && !createNewSetMode"">
                    <small class=""form-text text-muted"">Diagram mode is inherited from the selected set and cannot be changed here.</small>
                </div>
                <div class=""form-group"" ng-if=""createSelectedSet && !createNewSetMode"" data-testid=""create-copy-set-tags-group"">
                    <div class=""custom-control custom-checkbox"">
                        <input type=""checkbox"" class=""custom-control-input"" id=""c4CopyTagsFromSet""
                               ng-model=""newDiagram.CopyTagsFromSet"" data-testid=""create-copy-set-tags"" />
                        <label class=""custom-control-label"" for=""c4CopyTagsFromSet"">
                            <i class=""far fa-fw fa-tags""></i> Bring tags from the selected diagram set
                        </label>
                    </div>
                    <small class=""form-text text-muted"">Copies the diagram set's tags onto the new diagram so it starts consistent with the set.</small>
                </div>
                ");
            }
            );
            // The form tag helper is created for each render and attached to the current element's
            // context before the helpers run.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            // Added to the same element so content that other helpers ask to place at the end of
            // the form is written before </form>.
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // Adds the static name attribute to the element's attribute list so the helpers see it
            // and it is written out.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
#nullable restore
#line 62 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
               // Nothing is written between begin and end here, so the buffer captures no value
               // for the attribute.
               BeginWriteTagHelperAttribute();
#nullable disable
            // The captured text becomes the value of the novalidate attribute below.
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // Minimized style writes novalidate as a bare attribute. This turns off the browser's
            // own constraint checks (such as the required name), leaving validation to the Angular
            // directives.
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            // Runs every attached helper against the form element in turn and fills the context's
            // Output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, the stored body lambda is executed now to produce
            // the form's inner markup.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the whole form element, tags and content, into the page at this position.
            Write(__tagHelperExecutionContext.Output);
            // Closes the scope and restores the enclosing context, so later tag helpers start from
            // a clean state.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The Create button is disabled while isCreateDiagramButtonDisabled() returns true.
            // The spinner replaces the label while createCreatingSet is truthy, which shows
            // progress during creation.
            WriteLiteral(@"
            </div>
            <div class=""modal-footer"">
                <div class=""btn-group"">
                    <button type=""button"" class=""btn btn-success"" ng-disabled=""isCreateDiagramButtonDisabled()"" ng-click=""createDiagram()"">
                        <span ng-hide=""createCreatingSet""><i class=""fa fa-plus""></i> Create</span>
                        <span ng-show=""createCreatingSet""><i class=""far fa-fw fa-spin fa-code-commit""></i> Creating&hellip;</span>
                    </button>
                    <button type=""button"" class=""btn btn-primary"" ng-click=""cancelCreateDiagram()""><i class=""fas fa-fw fa-times""></i> Cancel</button>
                </div>
            </div>
        </div>
    </div>
</div>
");
            // Second dialog, opened by openCreateLayeredScopeOverrideDialog() from the warning in
            // the form. Its id and setId call must match createLayeredOverrideModalHeader.
            WriteLiteral("<div class=\"modal\" id=\"CreateC4DiagramLayeredOverrideModal\" ng-init=\"createLayeredOverrideModal.setId('CreateC4DiagramLayeredOverrideModal')\" ng-class=\"{ \'modal-fullscreen\': createLayeredOverrideModal.isMaximized, \'modal-no-fullscreen\': !createLayeredOverrideModal.isMaximized }\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"CreateC4DiagramLayeredOverrideModalLabel\" data-keyboard=\"true\">\r\n    <div class=\"modal-dialog\" role=\"document\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 133 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
       // Uses the override header model built at the top, so the title and icon come from there.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", createLayeredOverrideModalHeader));

#line default
#line hidden
#nullable disable
            // Shows the same title, reason and action text as the inline warning, because both
            // read getCreateLayeredScopeBlock* functions. Confirm and Cancel go to separate scope
            // handlers.
            WriteLiteral(@"
            <div class=""modal-body"">
                <div class=""alert alert-warning py-2"">
                    <strong>{{getCreateLayeredScopeBlockTitle()}}</strong>
                    <div class=""mt-1"">{{getCreateLayeredScopeBlockReason()}}</div>
                </div>
                <p class=""mb-2"">{{getCreateLayeredScopeBlockAction()}}</p>
                <p class=""mb-0 text-muted"">Continue only if you intentionally want to create this layered diagram without inferred scope from a focused node or boundary.</p>
            </div>
            <div class=""modal-footer"">
                <div class=""btn-group"">
                    <button type=""button"" class=""btn btn-success"" ng-click=""confirmCreateLayeredScopeOverride()""><i class=""far fa-check mr-1""></i> Create anyway</button>
                    <button type=""button"" class=""btn btn-primary"" ng-click=""cancelCreateLayeredScopeOverride()""><i class=""fas fa-fw fa-times""></i> Cancel</button>
                </div>
            </div>
        </div");
            // Completes the closing div tag begun at the end of the previous literal; consecutive
            // writes join, so the output is one tag.
            WriteLiteral(">\r\n    </div>\r\n</div>\r\n");
#nullable restore
#line 155 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
// Written after the create modals so the client can show it once creation succeeds. The name shown
// falls back from createCreatedDiagram.Name to newDiagram.Name through JavaScript's ||, so an
// empty returned name still shows what was typed.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalOpenCreatedC4DiagramDesigner", AriaLabelledBy = "confirmModalOpenCreatedC4DiagramDesigner", Title = "Open Diagram Designer", Text = "C4 Diagram <strong>{{createCreatedDiagram.Name || newDiagram.Name}}</strong> was created successfully.<br />Do you want to open it in Designer mode now?", Icon = "<i class=\"far fa-fw fa-compass-drafting\"></i>", YesClick = "onConfirmOpenCreatedDiagramDesigner()", NoClick = "onDeclineOpenCreatedDiagramDesigner()"}));

#line default
#line hidden
#nullable disable
#nullable restore
#line 156 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
                                                                                                                                                                                                                                                                                                                                                                                                    
}

#line default
#line hidden
#nullable disable
            // The comment markup is written for every user, even though the dialog below needs
            // modify permission.
            WriteLiteral("\r\n<!-- Delete confirmation modal -->\r\n");
#nullable restore
#line 158 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Hard delete is gated by modify permission, unlike the administrator-only bulk hard delete
 // further down.
 if (canModifyC4)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line 160 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
// Yes calls deleteDiagram(); the dialog names selectedDiagram, so the client must set that before
// opening ConfirmModalDelete.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Hard Delete", Text = "<div class=\"alert alert-danger py-2 mb-3\"><i class=\"fas fa-exclamation-triangle mr-1\"></i> <strong>Warning:</strong> This is a permanent hard delete and will result in irreversible data loss. This action cannot be undone.</div><div class=\"alert alert-warning py-2 mb-3\"><i class=\"fas fa-link mr-1\"></i> Any references that point to this diagram, including links from other diagrams and related assistance records, will also be removed.</div><div class=\"alert alert-info py-2 mb-3\"><i class=\"fas fa-info-circle mr-1\"></i> Prefer soft delete? Use <strong>Archive</strong> to change state instead of hard deleting.</div>Are you sure you want to hard delete C4 Diagram <strong>{{selectedDiagram.Name}}</strong>?", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", YesClick = "deleteDiagram()"}));

#line default
#line hidden
#nullable disable
#nullable restore
#line 161 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                                   
}

#line default
#line hidden
#nullable disable
            // Precedes the archive dialog; like the delete comment, it is written without a
            // permission check.
            WriteLiteral("\r\n<!-- Archive confirmation modal -->\r\n");
#nullable restore
#line 163 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
 // Archive shares the modify permission with delete, so both dialogs appear or neither does.
 if (canModifyC4)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line 165 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
// Targets the same selectedDiagram as the delete dialog, but calls archiveDiagram() on Yes.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalArchive", AriaLabelledBy = "confirmModalArchive", Title = "Confirm intent to Archive", Text = "Are you sure you want to archive C4 Diagram <strong>{{selectedDiagram.Name}}</strong>?<div class=\"text-muted small mt-2\"><i class=\"fas fa-info-circle mr-1\"></i> Archiving marks this diagram as superseded or historical. This action is reversible &mdash; you can restore it later.</div>", Icon = "<i class=\"far fa-fw fa-archive\"></i>", YesClick = "archiveDiagram()"}));

#line default
#line hidden
#nullable disable
#nullable restore
#line 166 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
                                                                                                                                                                                                                                                                                                                                      
}

#line default
#line hidden
#nullable disable
            // The confirms of the table's With Selected menu (its Delete archives; Manage Tags) and of its
            // Permanently Delete (hardDeleteDiagrams, the administrator's), under the permission the menu is written under.
            if (canModifyC4)
            {
                // DeleteVerb "Archive" labels the bulk delete action as archiving, and DeleteNote
                // tells the user how an archived diagram returns to Draft. ShowTags adds the tag
                // dialog, which is driven by selectDirectorTags.
                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedModalsPart("C4 Diagram") { DeleteVerb = "Archive", DeleteNote = "Edit Properties sets an archived diagram back to Draft.", ShowTags = true, SelectDirector = "selectDirectorTags" }));
                // The bulk hard-delete dialog needs both modify permission and administrator
                // status. Its count text reads hardDeleteDiagrams.targets.length on the client,
                // and Counted supplies the singular and plural labels for that count.
                // hardDeleteDiagrams.running is passed as the YesDisabled expression.
                if (Html.IsAdministrator())
                    Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalHardDeleteDiagrams", AriaLabelledBy = "confirmModalHardDeleteDiagrams", Title = "Confirm intent to Hard Delete", Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>", Text = "Permanently delete <strong>{{hardDeleteDiagrams.targets.length}}</strong> archived " + AngularSafeHtml.Counted("hardDeleteDiagrams.targets.length", "C4 Diagram", "C4 Diagrams") + "? This cannot be undone. A diagram that is still referenced is refused; the result says which.", YesClick = "hardDeleteDiagrams.run()", YesDisabled = "hardDeleteDiagrams.running" }));
            }
            // The compare selector is written for every user, because viewing and comparing need
            // neither permission. Its id matches compareTargetSelectorModalHeader.ModalId and the
            // setId call.
            WriteLiteral("\r\n<div class=\"modal\" id=\"c4CompareTargetSelectorModal\" ng-init=\"compareTargetSelectorModal.setId(\'c4CompareTargetSelectorModal\')\" ng-class=\"{ \'modal-fullscreen\': compareTargetSelectorModal.isMaximized, \'modal-no-fullscreen\': !compareTargetSelectorModal.isMaximized }\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"c4CompareTargetSelectorModalLabel\" data-testid=\"compare-target-selector-modal\">\r\n    <div class=\"modal-dialog modal-lg\" role=\"document\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 170 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
       // The header comes from the compare header model, so the title and icon shown are "Select
       // Compare Target" and its column icon.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", compareTargetSelectorModalHeader));

#line default
#line hidden
#nullable disable
            // The loading message shows while compareCandidatesLoading is true. The error alert
            // shows only once loading has finished and compareCandidatesError is set.
            WriteLiteral(@"
            <div class=""modal-body"">
                <p class=""mb-2"" ng-if=""compareTargetDiagram"">
                    Comparing from <strong>{{compareTargetDiagram.Name}}</strong>.
                </p>
                <div class=""small text-muted mb-3"" ng-if=""compareTargetDiagram"" data-testid=""compare-target-selector-direction-hint"">
                    Select the diagram to compare against. Left = current diagram, right = selected diagram.
                </div>

                <div class=""py-4 text-center"" ng-show=""compareCandidatesLoading"" data-testid=""compare-target-selector-loading"">
                    <i class=""far fa-fw fa-spin fa-code-commit mr-2""></i> Loading compare candidates...
                </div>

                <div class=""alert alert-danger mb-0"" ng-show=""compareCandidatesError && !compareCandidatesLoading"" data-testid=""compare-target-selector-error"">
                    <i class=""fas fa-exclamation-triangle mr-1""></i> {{c");
            // Begins with the rest of the {{compareCandidatesError}} interpolation split across
            // this and the previous literal; edit both together. Rows use "track by
            // candidate.C4DiagramId", so two candidates with the same id make AngularJS refuse the
            // repeat. The radio's ng-click stops propagation, so the row's own ng-click does not
            // run selectCompareCandidate a second time. Compare stays disabled while loading or
            // until selectedCompareTargetId is set.
            WriteLiteral(@"ompareCandidatesError}}
                </div>

                <div ng-hide=""compareCandidatesLoading || compareCandidatesError"" data-testid=""compare-target-selector-list"">
                    <div class=""table-responsive"">
                        <table class=""table table-sm table-hover mb-0"">
                            <thead>
                                <tr>
                                    <th style=""width: 40px;""></th>
                                    <th>Name</th>
                                    <th>State</th>
                                    <th>Changed</th>
                                    <th>Changed by</th>
                                </tr>
                            </thead>
                            <tbody>
                                <tr ng-repeat=""candidate in compareCandidates track by candidate.C4DiagramId""
                                    ng-click=""selectCompareCandidate(candidate)""
                                    ng-class=""{'table-active': isCompareCandidateSelected(candidate)}""
                                    style=""cursor: pointer;""
                                    data-testid=""compare-target-selector-row"">
                                    <td class=""align-middle text-center"">
                                        <div class=""custom-control custom-radio d-inline-block"">
                                            <input class=""custom-control-input""
                                                   id=""compareCandidate_{{$index}}""
                                                   type=""radio""
                                                   name=""compareCandidateSelection""
                                                   ng-checked=""isCompareCandidateSelected(candidate)""
                                                   ng-click=""selectCompareCandidate(candidate); $event.stopPropagation();"" />
                                            <label class=""custom-control-label"" for=""compareCandidate_{{$index}}""></label>
                                        </div>
                                    </td>
                                    <td class=""align-middle"">
                                        <div class=""font-weight-bold"" data-testid=""compare-target-selector-name"">{{candidate.Name}}</div>
                                    </td>
                                    <td class=""align-middle"">
                                        <span class=""badge"" ng-class=""getDiagramStateBadgeClass(candidate.DiagramState)"" data-testid=""compare-target-selector-state"">
                                            <i ng-class=""getDiagramStateIcon(candidate.DiagramState)""></i>
                                            {{getDiagramStateName(candidate.DiagramState)}}
                                        </span>
                                    </td>
                                    <td class=""align-middle"" data-testid=""compare-target-selector-changed-date"">{{formatCompareCandidateChanged(candidate)}}</td>
                                    <td class=""align-middle"" data-testid=""compare-target-selector-changed-by"">{{getCompareCandidateChangedBy(candidate)}}</td>
                                </tr>
                            </tbody>
                        </table>
                    </div>
                </div>
            </div>
            <div class=""modal-footer"">
                <div class=""btn-group"">
                    <button type=""button"" class=""btn btn-success"" ng-click=""compareDiagram()"" ng-disabled=""compareCandidatesLoading || !selectedCompareTargetId"" data-testid=""compare-target-selector-compare-btn"">
                        <i class=""fas fa-fw fa-check""></i> Compare
                    </button>
                    <button type=""button"" class=""btn btn-primary"" ng-click=""closeCompareSelector()"" data-testid=""compare-target-selector-cancel-btn""><i class=""fas fa-fw fa-times""></i> Cancel</button>
                </div>
            </div>
        </div>
    </div>
</div>

");
#nullable restore
#line 233 "wwwroot\Gallerel.WebClientCore\Views\Shared\Admin\Repository\C4DiagramsPartial.cshtml"
// Passes a null model and a copy of ViewData, so the two keys set here do not change the caller's
// dictionary. Each flag keeps a caller's value and defaults to true only when it is absent. For
// example, ShowDiagramSetColumn = false stays false, while an unset ShowDiagramSetFilter becomes
// true.
Write(await Html.PartialAsync("Admin/Repository/_C4DiagramsTable", null, viewData: new ViewDataDictionary(ViewData) { ["ShowDiagramSetColumn"] = ViewData["ShowDiagramSetColumn"] ?? true, ["ShowDiagramSetFilter"] = ViewData["ShowDiagramSetFilter"] ?? true }));

#line default
#line hidden
#nullable disable
            // Final line break after the table; nothing is written after it.
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the view's inject mechanism before ExecuteAsync runs. Its Settings are read only
        /// by the two IsPermitted calls that produce canCreateC4 and canModifyC4.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        /// <summary>
        /// Injected like the other properties here; no expression in this page uses it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Injected for URL generation; this page builds no URLs with it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        /// <summary>
        /// Available for view components, though this page renders only partials.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// Injected JSON helper; the client data in this page comes through Angular bindings
        /// instead.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Every partial, permission, feature and administrator check above goes through this
        /// helper.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
        /// <summary>
        /// One runner per page instance; it runs the form tag helpers when the create modal is
        /// written.
        /// </summary>
        global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
