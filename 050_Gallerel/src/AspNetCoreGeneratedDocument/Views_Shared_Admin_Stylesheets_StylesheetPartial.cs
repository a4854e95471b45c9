/*
 * Renders the stylesheet editor as one AngularJS-driven block: a root div whose ng-init passes the
 * id from ViewBag to init, then confirm, clone and message-type modals, a notice for shipped
 * stylesheets, the edit form, the message-type cards and a save/close footer. ExecuteAsync writes
 * everything in document order. Each Html.PartialAsync call renders a shared partial set up by a
 * small model whose string properties are AngularJS expressions or scope names, so they are
 * checked in the browser and not on the server. Client-side isSystem() makes fields read-only and
 * hides delete for shipped stylesheets.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
#line 1 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Gallerel.WebClientCore.Models.Cards;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Gallerel.WebClientCore.Models.Panels.Footers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc.Razor;
#nullable restore
#line 9 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Microsoft.AspNetCore.Mvc.Routing;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Registers the page under its view path so a lookup of that path resolves to this class; the
    /// dynamic model means the page reads only ViewBag and never a typed model.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Stylesheets_StylesheetPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Static because the value never changes between renders; it is attached to the form
        /// element as a plain HTML attribute, not as a tag helper property.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("StylesheetForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Paired with the id attribute above and added to the same form element, so the form gets
        /// both an id and a name; the name is the scope key AngularJS publishes the form under.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("stylesheetForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Points at the element the tag helpers are working on; Begin replaces it and End restores
        /// the outer one, so it must not be read outside a Begin/End pair.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs every tag helper added to the current execution context, in the order they were
        /// added.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the scope manager, left null until the first tag helper element is
        /// rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
#pragma warning disable 8632
            get
            {
                // Created lazily because it needs the page's StartTagHelperWritingScope and
                // EndTagHelperWritingScope delegates, which redirect child content into a buffer
                // while a tag helper element is being built.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
#pragma warning restore 8632
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page in one pass; the modals come before the form so they exist in the
        /// page before any button in the form or footer opens them.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div");
            // Opens ng-init with three values: the literal "init(", the id and the literal ")".
            // The positions tie each piece back to the view source. For ViewBag.Id 42 the output
            // is ng-init="init(42)".
            BeginWriteAttribute("ng-init", " ng-init=\"", 4, "\"", 31, 3);
            WriteAttributeValue("", 14, "init(", 14, 5, true);
#nullable restore
#line 16 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// The id is HTML-encoded on output. A null id writes nothing, so the attribute renders as init().
WriteAttributeValue("", 19, ViewBag.Id, 19, 11, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 30, ")", 30, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n    ");
#nullable restore
#line 18 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// Delete confirmation. The {{stylesheet.Name}} in Title and Text is interpolated by AngularJS in
// the browser. Icon is raw markup. YesClick names the scope function run when the user confirms.
Write(await Html.PartialAsync("Modals/ConfirmModal",
    new ConfirmModal
    {
        ConfirmModalId = "ConfirmModalDelete",
        AriaLabelledBy = "confirmModalD",
        Title = "Confirm intent to Delete",
        Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
        Text = "Are you sure you want to Delete Stylesheet: <strong>{{stylesheet.Name}}</strong>?",
        YesClick = "deleteStylesheet()"
    }
    ));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 31 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// Restore confirmation built the same way as the delete modal, with its own modal id so both can
// be in the page together; confirming runs restoreStylesheet().
Write(await Html.PartialAsync("Modals/ConfirmModal",
    new ConfirmModal
    {
        ConfirmModalId = "ConfirmModalRestore",
        AriaLabelledBy = "confirmModalR",
        Title = "Confirm intent to Restore",
        Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
        Text = "Are you sure you want to Restore Stylesheet: <strong>{{stylesheet.Name}}</strong>?",
        YesClick = "restoreStylesheet()"
    }
    ));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 44 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// Clone dialog bound to the duplicateManager scope object; the "Clone to customize" button in the
// shipped notice opens it through openCloneModal().
Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal()
{
    ModalId = "DuplicateModal",
    AriaLabelledBy = "duplicateModal",
    Title = "Clone Stylesheet: {{stylesheet.Name}}",
    Icon = "<i class=\"far fa-fw fa-clone\"></i>",
    Text = "Stylesheet",
    JSManager = "duplicateManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 55 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// Message-type picker bound to messageTypesManager. The Message Types card further down uses the
// same manager, so the card and this modal work on one scope object.
Write(await Html.PartialAsync("Modals/MessageTypeModal", new StandardArtifactRenamingEditModal()
{
    ModalId = "EditModalMessageTypes",
    Title = "Assign Message Types to Stylesheet: {{stylesheet.Name}}",
    Icon = "<i class=\"far fa-fw fa-file\"></i>",
    JSManager = "messageTypesManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 64 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// By-name assignment dialog; it shares messageTypesByNameManager with the Message Types By Name
// card below, so changes made here show up in that card.
Write(await Html.PartialAsync("Modals/MessageTypesByNameModal", new StandardEditModal()
{
    ModalId = "EditModalMessageTypesByName",
    Title = "Assign Message Types by name to Stylesheet: {{stylesheet.Name}}",
    Icon = "<i class=\"far fa-fw fa-file\"></i>",
    JSManager = "messageTypesByNameManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 73 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// Status panel driven by the apiCalls scope object; InitLoading true makes it start in its loading
// state from the first render.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel()
{ JSManager = "apiCalls", InitLoading = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 74 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// Deleted-state part bound to the stylesheet scope model, with "Stylesheet" as the label shown to
// the user.
Write(await Html.PartialAsync("Parts/IsDeletedPart", new IsDeletedPart() { Name = "stylesheet", DisplayName = "Stylesheet" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // Notice shown only while isSystem() is true. The ng-hide class keeps it hidden until
            // AngularJS evaluates ng-show. The clone button is disabled only when pristine is
            // strictly false (unsaved edits), so an undefined pristine leaves it enabled.
            WriteLiteral(@"    <div ng-show=""isSystem()"" class=""alert alert-info ng-hide"" role=""alert"" data-testid=""shipped-stylesheet-notice"">
        <div class=""row"">
            <div class=""col alert-icon-col"">
                <i class=""far fa-fw fa-lock""></i>
            </div>
            <div class=""col"">
                <strong>Shipped by Gallerel: clone to customize</strong>
                <p class=""m-0"">This Stylesheet comes with an Alarm Plugin and is replaced by its upgrades, so it cannot be edited or deleted. Clone it to get your own, editable copy, and assign the clone to the Alarm Plugin. You can still manage which Message Types use it.</p>
                <button type=""button"" class=""btn btn-success btn-sm mt-2"" ng-click=""openCloneModal()"" ng-disabled=""pristine === false"" data-testid=""stylesheet-clone-to-customize"">
                    <i class=""fal fa-fw fa-clone""></i> Clone to customize
                </button>
            </div>
        </div>
    </div>

    
    ");
#nullable restore
#line 95 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// Full-size editor modal sharing splitEditorManager with the inline SplitEditor in the form, so
// opening it edits the same template.
Write(await Html.PartialAsync("Modals/SplitEditorModal", new StandardEditModal()
{
    ModalId = "SplitEditorModal",
    Title = "Edit Stylesheet: {{stylesheet.Name}}",
    JSManager = "splitEditorManager"
}));

#line default
#line hidden
#nullable disable
            // Main row, shown once a stylesheet has loaded or a new one is being added; ng-hide
            // keeps it hidden before AngularJS runs.
            WriteLiteral("\r\n\r\n    <div class=\"row ng-hide\" ng-show=\"stylesheetAvailable || addStylesheet\">\r\n        <div class=\"col-12 col-md-8\">\r\n            ");
            // Opens the form element scope. The lambda holds the form body and runs only when a
            // tag helper asks for the child content or when SetOutputContentAsync runs below. The
            // long string is the unique key for this element.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "04cddd5806dab830a3cbbe9a119520b52169cdeb55e48fa0d081453f2bd42c4810874", async() => {
                // Name field: required, at most 255 characters, and read-only for shipped
                // stylesheets. The error class appears only when the field is dirty, invalid and
                // not focused, so errors are not shown while the user is still typing.
                WriteLiteral(@"
                <div class=""card"">
                    <div class=""card-body"">
                   <div class=""form-group"" ng-attr-class=""{{stylesheetForm.Name.$dirty && stylesheetForm.Name.$invalid && !stylesheetForm.Name.$focused && 'form-group has-error' || 'form-group' }}"">
                            <label for=""Name"">Name *</label>
                            <input type=""text"" id=""Name"" name=""Name"" ng-model=""stylesheet.Name"" class=""form-control"" ng-maxlength=""255"" required=required ng-focus=ng-focus ng-readonly=""isSystem()"" />

                            <div class=""invalid-feedback"" ng-show=""stylesheetForm.Name.$dirty && stylesheetForm.Name.$error.maxlength && !stylesheetForm.Name.$error.required && !stylesheetForm.Name.$focused"">
                                Name length should be between (1-255) characters
                            </div>
                            <div class=""invalid-feedback"" ng-show=""stylesheetForm.Name.$dirty && stylesheetForm.Name.$error.required && !stylesheetForm.Name.$focused"">
                                Name is required
                            </div>
                            <div class=""invalid-feedback"" ng-show=""!na");
                // Carries on the ng-show begun in the previous literal; the two writes join into
                // the single expression !nameAvailable && stylesheetForm.Name.$dirty, so a split
                // must keep both halves together.
                WriteLiteral(@"meAvailable && stylesheetForm.Name.$dirty"">
                                Stylesheet name is already in use
                            </div>
                            <div class=""small text-black-50"">Name of the Stylesheet</div>
                        </div>
                        <div class=""form-group"">
                            <label for=""Description"">Description</label>
                            <textarea cols=""20"" rows=""2"" id=""Description"" name=""Description"" ng-model=""stylesheet.Description"" class=""form-control"" ng-readonly=""isSystem()""></textarea>
                            <div class=""small text-black-50"">Description of the Stylesheet</div>
                        </div>

                        <div class=""form-group"">
                            <label for=""StylesheetTemplateType"">Type</label>
                            ");
#nullable restore
#line 130 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
                       // Template type select bound to selectDirectorStylesheetTemplateTypes.value
                       // rather than to stylesheet directly, and disabled through isSystem() like
                       // the other inputs.
                       Write(await Html.PartialAsync("Parts/Select2/StylesheetTemplateType", new DirectionPart() { NgModel = "selectDirectorStylesheetTemplateTypes.value", SelectDirector = "selectDirectorStylesheetTemplateTypes", IconHelper = "stylesheetTemplateTypeHelper", DisabledParameter = "isSystem()" }));

#line default
#line hidden
#nullable disable
                // Render as HTML binds straight to stylesheet.RenderAsHTML. The JSON option that
                // follows is shown only when stylesheet.TemplateType equals 1 and is hidden for
                // every other type.
                WriteLiteral(@"
                            <div class=""small text-black-50"">Select the type of Stylesheet</div>
                        </div>
						

                        <div class=""form-group"">
							<div class=""custom-control custom-checkbox"">
								<input type=""checkbox"" class=""custom-control-input"" id=""renderAsHTML"" ng-model=""stylesheet.RenderAsHTML"" ng-disabled=""isSystem()"">
								<label class=""custom-control-label"" for=""renderAsHTML"">Render as HTML</label>
							</div>
							<div class=""small text-black-50"">When checked, the output is rendered as HTML.</div>
                        </div>
                        <div class=""form-group"" ng-show=""stylesheet.TemplateType==1"">
                            <div class=""custom-control custom-checkbox"">
                                <input type=""checkbox"" class=""custom-control-input"" id=""contentIsJson"" ng-model=""stylesheet.ContentIsJson"" ng-disabled=""isSystem()"">
                          ");
                // ng-non-bindable stops AngularJS from interpolating the {{data}} sample, so users
                // see the literal placeholder text instead of an empty value.
                WriteLiteral(@"      <label class=""custom-control-label"" for=""contentIsJson"">Message Body is Json</label>
                            </div>
                            <div class=""small text-black-50"">When checked, the Message body is treated as json, and can be indexed via normal Liquid jsonpath syntax. When unchecked, it's treated as a string and is accessible by using ""<code ng-non-bindable>{{data}}</code>"" inside the Liquid template.</div>
                        </div>

                        <div class=""form-group"">
                            <label>Stylesheet</label>
");
                // ng-if, unlike ng-show, creates the editor only once a stylesheet is loaded or
                // being added, so it starts from the loaded template, and it removes the editor
                // otherwise.
                WriteLiteral("                            <div ng-if=\"stylesheetAvailable || addStylesheet\">\r\n                            ");
#nullable restore
#line 155 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
                       // ng-if creates a child scope, so the model goes through
                       // parent.stylesheet.Template; binding to stylesheet.Template directly could
                       // write a shadow copy on the child scope. EditorType xml picks the editor
                       // mode, and isSystem() locks it.
                       Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart()
                       {
                           NgModel = "parent.stylesheet.Template",
                           EditorType = "xml",
                           JSManager = "splitEditorManager",
                           EditorSize = "small",
                           ReadOnlyExpression = "isSystem()"
                       }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                            </div>
                        </div>
                        <div class=""small text-black-50"">
                            <i>Fields marked with * are mandatory</i>
                        </div>
                    </div>
                </div>
            ");
            }
            );
            // Turns the form element into a FormTagHelper target; with no action or method
            // attributes set, it keeps the form's own markup.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            // Writes any content registered for the end of the form, such as hidden inputs queued
            // by other helpers, just before the closing tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // The static id and name attributes are added after the helpers, so they are written
            // on the output element as given.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs the form helpers; they may replace or extend the element's output before it is
            // written.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no helper set the body itself, the child lambda runs now to produce the form
            // content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element, body included, to the page output.
            Write(__tagHelperExecutionContext.Output);
            // Ends the form scope and restores the previous execution context; every Begin needs
            // this matching End.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n        ");
#nullable restore
#line 176 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
   // Edit modal rendered without a model argument, so it gets the current page's view data.
   Write(await Html.PartialAsync("~/Views/Shared/Admin/Stylesheets/StylesheetPartialEditModal.cshtml"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n        <div class=\"col-12 col-md-4 n-card-container mt-3 mt-md-0\">\r\n            ");
#nullable restore
#line 179 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
       // Message Types card, always visible (NgShow "true"), bound to messageTypesForCard.
       // Renaming is off, and the card is left out of search.
       Write(await Html.PartialAsync("Cards/MessageTypesCard",
       new RepositoryEditCard()
       {
           NgShow = "true",
           Title = "Message Types",
           JSManager = "messageTypesManager",
           NgModel = "messageTypesForCard",
           HasArtifactRenaming = false,
           VisibleInSearch = false
       }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            ");
#nullable restore
#line 188 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
       // By-name card bound to messageTypesByNameForCard, sharing its manager with the by-name
       // modal above.
       Write(await Html.PartialAsync("Cards/MessageTypesByNameCard", new StandardEditCard()
       {
           NgShow = "true",
           Title = "Message Types By Name",
           JSManager = "messageTypesByNameManager",
           NgModel = "messageTypesByNameForCard"
       }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line 197 "D:\Gallerel_GitHub\libs\WebClientCore\Views\Shared\Admin\Stylesheets\StylesheetPartial.cshtml"
// Footer with save, close, delete and restore. CloseLink is routed to the Admin Stylesheets action
// and is null if routing cannot resolve it. Delete is hidden for shipped stylesheets, and
// NgMissing shows the not-found state when nothing is loaded and nothing is being added.
Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestorePanel", new SaveAndCloseWithDeleteAndRestorePanel() { CloseLink = Url.Action("Stylesheets", "Admin"), ModelName = "stylesheet", NgIsAdd = "addStylesheet", NgShow = "stylesheetAvailable || addStylesheet", NgMissing = "!stylesheetAvailable && !addStylesheet", NgShowDelete = "!isSystem()" }));

#line default
#line hidden
#nullable disable
            // Closes the root div opened with ng-init, so every partial above sits inside the same
            // AngularJS init scope.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Injected properties are set by the framework before ExecuteAsync runs; Url here supplies
        /// the footer's close link.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Renders every partial on this page; its model type is dynamic, matching the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
