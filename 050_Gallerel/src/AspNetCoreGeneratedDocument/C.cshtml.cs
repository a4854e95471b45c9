/*
 * Renders the admin editing page for one stylesheet as HTML that an AngularJS client then drives.
 * ExecuteAsync writes the markup top to bottom: a root div whose ng-init passes ViewBag.Id to
 * init, the delete and restore confirmations, the message-type modals, status panels, the edit
 * form, the side cards and a footer. Binding text such as {{stylesheet.Name}} and handler names
 * such as deleteStylesheet() go out unchanged, so the browser resolves them. Only the form uses
 * tag helpers, through a scope manager and execution context that must be opened and closed as a
 * pair.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;

    /// <summary>
    /// Names the view path under which the Razor runtime registers and looks up this page.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Stylesheets_StylesheetPartial : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 0169

      /// <summary>
      /// Context of the element whose tag helpers are being rendered; Begin sets it and End puts
      /// back the enclosing one.
      /// </summary>
      private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #line default
      private string __tagHelperStringValueBuffer;
        #line hidden
      private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built on first access and reused afterwards, so Begin and End work on one stack.
        /// StartTagHelperWritingScope and EndTagHelperWritingScope let the form's child content be
        /// buffered instead of written straight to the response.
        /// </summary>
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
        /// <summary>
        /// The form element is handled by these two helpers, which share one execution context.
        /// </summary>
        private Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning restore 1998
        /// <summary>
        /// Each partial is awaited before the next literal is written, so the output keeps document
        /// order.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div");
            // Prefix " ng-init=\"" and suffix "\"", with three values between them: "init(", the
            // id and ")". For ViewBag.Id = 42 this writes ng-init="init(42)". The count of 3 must
            // match the WriteAttributeValue calls made before EndWriteAttribute.
            BeginWriteAttribute("ng-init", " ng-init=\"", 4, "\"", 31, 3);
            WriteAttributeValue("", 14, "init(", 14, 5, true);
#nullable restore
#line 2 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
// Passed with the literal flag false, so the dynamic id is HTML-encoded when written, unlike the
// two fixed parts around it.
WriteAttributeValue("", 19, ViewBag.Id, 19, 11, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 30, ")", 30, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n    ");
#nullable restore
#line 4 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
// Server-side this is plain text; the browser fills in {{stylesheet.Name}} and calls
// deleteStylesheet() on confirm. Its id differs from the restore modal's so both can sit on the
// page at once.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal()
{
    ConfirmModalId = "ConfirmModalDelete",
    AriaLabelledBy = "confirmModalD",
    Title = "Confirm intent to Delete",
    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
    Text = "Are you sure you want to Delete Stylesheet: <strong>{{stylesheet.Name}}</strong>?",
    YesClick = "deleteStylesheet()",
})
);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 12 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
// Same modal partial as the delete confirmation, with its own id, label, icon and
// restoreStylesheet() handler.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal()
{
    ConfirmModalId = "ConfirmModalRestore",
    AriaLabelledBy = "confirmModalR",
    Title = "Confirm intent to Restore",
    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
    Text = "Are you sure you want to Restore Stylesheet: <strong>{{stylesheet.Name}}</strong>?",
    YesClick = "restoreStylesheet()",
})
);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 20 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
// JSManager "messageTypesManager" is the same client object the Message Types card uses further
// down, so this modal and that card edit the same list.
Write(await Html.PartialAsync("Modals/MessageTypeModal", new Gallerel.WebClientCore.Models.Modals.StandardArtifactRenamingEditModal
{
    ModalId = "EditModalMessageTypes",
    Title = "Assign Message Types to Stylesheet: {{stylesheet.Name}}",
    Icon = "<i class=\"far fa-fw fa-file\"></i>",
    JSManager = "messageTypesManager",
})
);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 28 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
// Counterpart for assigning message types by name. It shares "messageTypesByNameManager" with the
// by-name card in the side column.
Write(await Html.PartialAsync("Modals/MessageTypesByNameModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal
{
    ModalId = "EditModalMessageTypesByName",
    Title = "Assign Message Types by name to Stylesheet: {{stylesheet.Name}}",
    Icon = "<i class=\"far fa-fw fa-file\"></i>",
    JSManager = "messageTypesByNameManager",
})
);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 36 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
// InitLoading true asks the panel to start in its loading state while the first API calls run.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
{
    JSManager = "apiCalls",
    InitLoading = true,
})
);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 42 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
// Name "stylesheet" ties the deleted marker to the same scope model the form edits.
Write(await Html.PartialAsync("Parts/IsDeletedPart", new Gallerel.WebClientCore.Models.Parts.IsDeletedPart
{
    Name = "stylesheet",
    DisplayName = "Stylesheet",
})
);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    \r\n    ");
#nullable restore
#line 50 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
// Shares "splitEditorManager" with the inline split editor in the form, so the modal and the
// inline editor refer to the same client manager.
Write(await Html.PartialAsync("Modals/SplitEditorModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal
{
    ModalId = "SplitEditorModal",
    Title = "Edit Stylesheet: {{stylesheet.Name}}",
    JSManager = "splitEditorManager",
})
);

#line default
#line hidden
#nullable disable
            // The ng-hide class hides the row until Angular evaluates ng-show. The row then
            // appears either for a loaded stylesheet or in add mode, the same condition the footer
            // uses.
            WriteLiteral("\r\n\r\n    <div class=\"row ng-hide\" ng-show=\"stylesheetAvailable || addStylesheet\">\r\n        <div class=\"col-12 col-md-8\">\r\n            ");
            // Opens a context for the form element with both a start and an end tag. The string is
            // this element's unique key. The lambda is the form's child content and only runs when
            // the content is requested.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "30afe4ecd0bfef928a8ff8b6834169091b3ca828a8657f216a729b3dd95d924b9188", async() => {
                // The validation expressions work only because the form is named stylesheetForm
                // and the input is named Name. The !$error.required test makes the length message
                // and the required message mutually exclusive.
                WriteLiteral(@"
                <div class=""card"">
                    <div class=""card-body"">
                   <div class=""form-group"" ng-attr-class=""{{stylesheetForm.Name.$dirty && stylesheetForm.Name.$invalid && !stylesheetForm.Name.$focused && 'form-group has-error' || 'form-group' }}"">
                            <label for=""Name"">Name *</label>
                            <input type=""text"" id=""Name"" name=""Name"" ng-model=""stylesheet.Name"" class=""form-control"" ng-maxlength=""255"" required=required ng-focus=ng-focus />

                            <div class=""invalid-feedback"" ng-show=""stylesheetForm.Name.$dirty && stylesheetForm.Name.$error.maxlength && !stylesheetForm.Name.$error.required && !stylesheetForm.Name.$focused"">
                                Name length should be between (1-255) characters
                            </div>
                            <div class=""invalid-feedback"" ng-show=""stylesheetForm.Name.$dirty && stylesheetForm.Name.$error.required && !stylesheetForm.Name.$focused"">
    ");
                // nameAvailable is a client scope flag, and its message shows only after the user
                // has edited the name.
                WriteLiteral(@"                            Name is required
                            </div>
                            <div class=""invalid-feedback"" ng-show=""!nameAvailable && stylesheetForm.Name.$dirty"">
                                Stylesheet name is already in use
                            </div>
                            <div class=""small text-black-50"">Name of the Stylesheet</div>
                        </div>
                        <div class=""form-group"">
                            <label for=""Description"">Description</label>
                            <textarea cols=""20"" rows=""2"" id=""Description"" name=""Description"" ng-model=""stylesheet.Description"" class=""form-control""></textarea>
                            <div class=""small text-black-50"">Description of the Stylesheet</div>
                        </div>

                        <div class=""form-group"">
                            <label for=""StylesheetTemplateType"">Type</label>
                            ");
#nullable restore
#line 79 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
                       // The type dropdown binds its value through the select director object
                       // rather than directly to stylesheet.TemplateType.
                       Write(await Html.PartialAsync("Parts/Select2/StylesheetTemplateType", new Gallerel.WebClientCore.Models.Parts.Filters.DirectionPart
                {
                    NgModel = "selectDirectorStylesheetTemplateTypes.value",
                    SelectDirector = "selectDirectorStylesheetTemplateTypes",
                    IconHelper = "stylesheetTemplateTypeHelper",
                })
                );

#line default
#line hidden
#nullable disable
                // The JSON option is shown only when stylesheet.TemplateType equals 1; for every
                // other type it stays in the page but hidden.
                WriteLiteral(@"
                            <div class=""small text-black-50"">Select the type of Stylesheet</div>
                        </div>
						

                        <div class=""form-group"">
							<div class=""custom-control custom-checkbox"">
								<input type=""checkbox"" class=""custom-control-input"" id=""renderAsHTML"" ng-model=""stylesheet.RenderAsHTML"">
								<label class=""custom-control-label"" for=""renderAsHTML"">Render as HTML</label>
							</div>
							<div class=""small text-black-50"">When checked, the output is rendered as HTML.</div>
                        </div>
                        <div class=""form-group"" ng-show=""stylesheet.TemplateType==1"">
                            <div class=""custom-control custom-checkbox"">
                                <input type=""checkbox"" class=""custom-control-input"" id=""contentIsJson"" ng-model=""stylesheet.ContentIsJson"">
                                <label class=""custom-control-label"" for=""contentIsJson"">Message Body is Json</label>
                 ");
                // ng-non-bindable stops Angular interpolating {{data}}, so the help text shows the
                // literal Liquid placeholder.
                WriteLiteral(@"           </div>
                            <div class=""small text-black-50"">When checked, the Message body is treated as json, and can be indexed via normal Liquid jsonpath syntax. When unchecked, it's treated as a string and is accessible by using ""<code ng-non-bindable>{{data}}</code>"" inside the Liquid template.</div>
                        </div>

                        <div class=""form-group"">
                            <label>Stylesheet</label>
                            ");
#nullable restore
#line 97 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
                       // The model path starts with parent., so the editor binds to the stylesheet
                       // on the enclosing scope. EditorType "xml" selects the editor's syntax
                       // mode.
                       Write(await Html.PartialAsync("Parts/SplitEditor", new Gallerel.WebClientCore.Models.Parts.SplitEditorPart
                {
                    NgModel = "parent.stylesheet.Template",
                    EditorType = "xml",
                    JSManager = "splitEditorManager",
                    EditorSize = "small",
                })
                );

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                        </div>
                        <div class=""small text-black-50"">
                            <i>Fields marked with * are mandatory</i>
                        </div>
                    </div>
                </div>
            ");
            }
            );
            // A new helper instance is created for each render and added to the context opened by
            // Begin.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // id and name go into the output as plain HTML attributes and are not bound to any
            // helper property.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs every helper added to the context against this element.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, the buffered child lambda is run and used as the
            // form's body; otherwise the helper's content is kept.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element, with start tag, attributes, content and anything
            // the helpers appended, into the page.
            Write(__tagHelperExecutionContext.Output);
            // Closes the scope opened by Begin; skipping it would leave later output inside the
            // form's buffered scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n        ");
#nullable restore
#line 127 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
   // Called without a model, so the edit-modal partial receives this page's current model and view
   // data.
   Write(await Html.PartialAsync("~/Views/Shared/Admin/Stylesheets/StylesheetPartialEditModal.cshtml"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n        <div class=\"col-12 col-md-4 n-card-container mt-3 mt-md-0\">\r\n            ");
#nullable restore
#line 129 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
       // Both flags are false, which turns off artifact renaming and search visibility for this
       // card; NgShow "true" keeps it always visible.
       Write(await Html.PartialAsync("Cards/MessageTypesCard", new Gallerel.WebClientCore.Models.Cards.RepositoryEditCard
            {
                NgShow = "true",
                Title = "Message Types",
                JSManager = "messageTypesManager",
                NgModel = "messageTypesForCard",
                HasArtifactRenaming = false,
                VisibleInSearch = false,
            })
            );

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            ");
#nullable restore
#line 138 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
       // Displays the by-name list held in messageTypesByNameForCard through the shared by-name
       // manager.
       Write(await Html.PartialAsync("Cards/MessageTypesByNameCard", new Gallerel.WebClientCore.Models.Cards.StandardEditCard
            {
                NgShow = "true",
                Title = "Message Types By Name",
                JSManager = "messageTypesByNameManager",
                NgModel = "messageTypesByNameForCard",
            })
            );

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line 145 "/Views/Shared/Admin/Stylesheets/StylesheetPartial.cshtml"
// Url.Action resolves the close link on the server. NgShow and NgMissing are exact complements, so
// either the panel's normal actions or its missing-item state is shown.
Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestorePanel", new Gallerel.WebClientCore.Models.Panels.Footers.SaveAndCloseWithDeleteAndRestorePanel
{
    CloseLink = @Url.Action("Stylesheets", "Admin"),
    ModelName = "stylesheet",
    NgIsAdd = "addStylesheet",
    NgShow = "stylesheetAvailable || addStylesheet",
    NgMissing = "!stylesheetAvailable && !addStylesheet"
})
);

#line default
#line hidden
#nullable disable
            // Closes the root div opened with ng-init.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998

      /// <summary>
      /// One runner per page instance; it runs the helpers for each element that has tag helpers.
      /// </summary>
      private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();

      #line hidden
        #line default
        /// <summary>
        /// Added to the form element as plain attributes, with id StylesheetForm and name
        /// stylesheetForm, the scope key AngularJS publishes the form under.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("StylesheetForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("stylesheetForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169

      [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
      public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }

      #line default
      #line hidden
      #pragma warning restore 0169
      [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
      public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
      /// <summary>
      /// Set before ExecuteAsync runs; the footer uses it to build the close link.
      /// </summary>
      [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
      public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
      [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
      public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
      [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
      public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
      /// <summary>
      /// Set before ExecuteAsync runs; every PartialAsync call on this page goes through it.
      /// </summary>
      [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
      public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
