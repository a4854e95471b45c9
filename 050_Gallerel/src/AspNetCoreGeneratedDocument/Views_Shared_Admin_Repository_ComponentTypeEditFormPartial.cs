/*
 * Renders a modal-style overlay form for creating or editing a component type, driven by an
 * AngularJS scope that supplies formMode, formData and the save, close and discard handlers.
 * ExecuteAsync writes the overlay header and a message panel, then builds the form element through
 * the scope manager, the runner and two form tag helpers, and ends with the footer buttons and a
 * backdrop. The form's name attribute makes AngularJS publish the form as componentTypeForm on the
 * scope. The inputs named typeName and typeSortOrder become its fields, and the Save button's
 * validation expressions read them. All other behavior, including validation, the in-use check and
 * saving, runs in the browser from the attributes written here.
 */
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    
    #line 1 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel;
    
    #line default
    #line hidden
    
    #line 2 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    
    #line 3 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.SecretManagement;
    
    #line default
    #line hidden
    
    #line 4 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore;
    
    #line default
    #line hidden
    
    #line 5 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Extensions;
    
    #line default
    #line hidden
    
    #line 6 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    
    #line 7 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Services;
    
    #line default
    #line hidden
    
    #line 8 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    
    #line default
    #line hidden
    
    #line 9 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using System.Security.Claims;
    
    #line default
    #line hidden
    
    #line 10 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Authorization.Authentication;
    
    #line default
    #line hidden
    
    #line 11 "D:\Gallerel\WebClientCore\Views\_ViewImports.cshtml"
    using Gallerel.Libraries.Authorization.Policies;
    
    #line default
    #line hidden
    
    #line 2 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\ComponentTypeEditFormPartial.cshtml"
    using Gallerel.Libraries.Model.Config;
    
    #line default
    #line hidden
    
    #line 4 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\ComponentTypeEditFormPartial.cshtml"
    using Gallerel.WebClientCore.Models.Modals;
    
    #line default
    #line hidden
    
    #line 5 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\ComponentTypeEditFormPartial.cshtml"
    using Gallerel.WebClientCore.Models.Panels;
    
    #line default
    #line hidden
    
    #line 6 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\ComponentTypeEditFormPartial.cshtml"
    using Gallerel.WebClientCore.Models.Parts;
    
    #line default
    #line hidden
    
    #line 3 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\ComponentTypeEditFormPartial.cshtml"
    
    #line default
    #line hidden
    /// <summary>
    /// Links this page class to its view path so the view engine can find it by that identifier.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/ComponentTypeEditFormPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_ComponentTypeEditFormPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 0649
        /// <summary>
        /// Holds the tag helper context for the element being built. It is set by Begin and
        /// restored by End, so it must only be used between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        /// <summary>
        /// Executes every tag helper added to a context. A single runner is reused for the form
        /// element.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Backing store for the lazily created scope manager; null until first use.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on demand because it needs the instance methods StartTagHelperWritingScope and
        /// EndTagHelperWritingScope, which a field initializer can't reference.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The first access creates the manager; later accesses return that same instance
                // for the rest of this page object's life.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// The form tag helper instance for the single form element. It is reassigned each time
        /// ExecuteAsync runs.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        /// <summary>
        /// Adds any content queued for the end of the form once the form body has been written.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning restore 1591

        #line hidden
        /// <summary>
        /// Filled in by the view activator after construction. This view doesn't read it.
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
        /// <summary>
        /// Renders the message panel partial and the icon picker tile partial in this view.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
        #pragma warning disable 1998
        /// <summary>
        /// The steps for the form element must stay in this order: Begin with a body delegate,
        /// create and add the helpers, add the static attributes, run, fill the content if no
        /// helper replaced it, write the output, then End. Skipping End would leave the scope
        /// manager pointing at a finished context.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The header's icon class and title text switch on formMode. 'create' gives a plus
            // icon and "New Component Type"; any other value gives the edit icon and "Edit
            // Component Type". The close button calls closeForm() rather than hiding the overlay
            // directly.
            WriteLiteral("<div class=\"component-type-edit-overlay\" ng-cloak aria-labelledby=\"componentTypeEditTitle\" aria-modal=\"true\">\r\n    <div class=\"modal-dialog\">\r\n        <div class=\"modal-content\">\r\n            <div class=\"modal-header d-flex justify-content-between align-items-center\">\r\n                <h5 class=\"modal-title\" id=\"componentTypeEditTitle\">\r\n                    <i class=\"far fa-fw\" ng-class=\"{\'fa-plus\': formMode === \'create\', \'fa-pen-to-square\': formMode === \'edit\'}\"></i>\r\n                    {{formMode === \'create\' ? \'New Component Type\' : \'Edit Component Type\'}}\r\n                </h5>\r\n                <button type=\"button\" class=\"close\" aria-label=\"Close\" ng-click=\"closeForm()\">\r\n                    <span aria-hidden=\"true\">&times;</span>\r\n                </button>\r\n            </div>\r\n            <div class=\"modal-body\">\r\n                ");
            
            #line 16 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\ComponentTypeEditFormPartial.cshtml"
           // The panel binds to formApiCalls. The Save button checks that same object's apiState,
           // so the two names must stay in sync.
           Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "formApiCalls" }));

            
            #line default
            #line hidden
            // The built-in warning needs both formMode 'edit' and formData.IsBuiltIn. A newly
            // created type never shows it.
            WriteLiteral(@"
                <div class=""alert alert-warning"" ng-if=""formMode === 'edit' && formData.IsBuiltIn"" role=""alert"">
                    <h5 class=""alert-heading"">
                        <i class=""far fa-fw fa-triangle-exclamation""></i> Built-in Component Type
                    </h5>
                    This is a built-in Component Type. We do not recommend changing it. Contact Gallerel support if you seek to improve the current configuration for future updates.
                </div>
                ");
            // Begin opens a writing scope for a form element with both a start and an end tag. The
            // delegate passed in is the form's body; it runs only when the helpers' content is
            // requested, not at this point.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "75fffb2c01439973f566f99751bfd0ae1b1846aaa406115f9c021156004a126c6335", async() => {
                // The name input carries three checks: required, a 256-character maximum through
                // n-maxlength, and an asynchronous n-in-use check. While the in-use check runs,
                // the field's $pending flag shows the spinner. The "Name is required" message is
                // hidden while the field has focus.
                WriteLiteral("\r\n                    <div class=\"form-group has-feedback-pending\">\r\n                        <label for=\"typeName\"><strong>Name</strong> <span class=\"text-danger\">*</span></label>\r\n                        <input type=\"text\" class=\"form-control\" id=\"typeName\" name=\"typeName\" ng-model=\"formData.Name\" n-in-use=\"nInUseComponentType\" n-maxlength=\"256\" n-maxlength-text=\"Name length must be between 1 and 256 characters\" required ng-focus placeholder=\"e.g. Azure Cosmos DB\" autofocus />\r\n                        <div class=\"invalid-feedback\" ng-show=\"componentTypeForm.typeName.$error.required && !componentTypeForm.typeName.$focused\">\r\n                            Name is required\r\n                        </div>\r\n                        <div class=\"form-control-feedback-pending\" ng-class=\"{\'form-control-feedback-pending-show\': componentTypeForm.typeName.$pending}\">\r\n                            <i class=\"far fa-spin fa-code-commit\"></i>\r\n                        </div>\r\n                        <small class=\"form-text text-");
                // The label's for value chooseIconButton matches the Id given to the icon tile
                // below, which links the label to the tile's button.
                WriteLiteral("muted\">Short, unique label shown in the Component Types list and C4 designer.</small>\r\n                    </div>\r\n                    <div class=\"form-group\">\r\n                        <label for=\"chooseIconButton\">Icon</label>\r\n                        <div>\r\n                            ");
                
                #line 50 "D:\Gallerel\WebClientCore\Views\Shared\Admin\Repository\ComponentTypeEditFormPartial.cshtml"
                       // The tile previews formIconPreview and runs openIconPicker() when clicked.
                       // These are scope expressions passed as strings, so renaming them in the
                       // controller means editing them here too.
                       Write(await Html.PartialAsync("Parts/_IconPickerTile", new Gallerel.WebClientCore.Models.Parts.IconPickerTilePart() { PreviewExpression = "formIconPreview", ClickExpression = "openIconPicker()", Id = "chooseIconButton", TestId = "choose-icon-btn" }));

                
                #line default
                #line hidden
                // The description textarea has no name attribute, so it doesn't appear as a field
                // of componentTypeForm and takes no part in the Save button's field checks.
                WriteLiteral(@"
                        </div>
                        <small class=""form-text text-muted"">Shown with the Component Type in lists, pickers and C4 diagrams.</small>
                    </div>
                    <div class=""form-group"">
                        <label for=""typeDescription"">Description</label>
                        <textarea class=""form-control"" id=""typeDescription"" ng-model=""formData.Description"" rows=""2"" placeholder=""Optional description""></textarea>
                        <small class=""form-text text-muted"">Optional context to help users understand when this Component Type should be used.</small>
                    </div>
                    <div class=""form-group"">
                        <label for=""typeCategory"">
                            Category
                            <i class=""far fa-fw fa-circle-info text-muted""
                               title=""Used only to group Component Types in this C4 Component Types registry and picker. This is NOT the same as Monito");
                // The category picker lets the user either pick an existing category or type a new
                // one, which tagCategory turns into a value marked "(new)". allow-clear lets the
                // category be emptied. onCategorySelected() runs on each change.
                WriteLiteral(@"ring Resource Category.""
                               data-toggle=""tooltip"" data-placement=""top"" data-container=""body""
                               aria-label=""Category help""></i>
                        </label>
                        <ui-select ng-model=""formData.Category"" theme=""bootstrap"" allow-clear=""true"" tagging=""tagCategory"" tagging-label=""(new)"" ng-change=""onCategorySelected()"">
                            <ui-select-match placeholder=""Select or type a category"" allow-clear=""true"">
                                <i class=""far fa-fw fa-tag mr-1""></i>{{$select.selected.name || $select.selected}}
                            </ui-select-match>
                            <ui-select-choices repeat=""cat in formSelectDirectorCategories.values | filter: { name: $select.search }"">
                                <div class=""float-right align-top"" ng-if=""cat.count > 0""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">{{cat.count}}</sup></div>
                                <div>");
                // The choices come from formSelectDirectorCategories.values, filtered by name
                // against the search text. The count badge appears only when cat.count is above 0,
                // and the matching text is highlighted.
                WriteLiteral(@"
                                    <i class=""far fa-fw fa-tag d-inline mr-2""></i>
                                    <span ng-bind-html=""cat.name | highlight: $select.search""></span>
                                </div>
                            </ui-select-choices>
                        </ui-select>
                        <small class=""form-text text-muted"">Grouping label for Component Types in C4 design only (separate from Monitoring categories).</small>
                    </div>
                    <div class=""form-group mb-0"">
                        <label for=""typeSortOrder"">
                            Sort Order
                            <i class=""far fa-fw fa-circle-info text-muted""
                               title=""Controls display order inside Component Type lists. Lower value is shown first. Use this to prioritize commonly used types.""
                               data-toggle=""tooltip"" data-placement=""top"" data-container=""body""
                               aria-l");
                // min="0" makes AngularJS mark the field invalid for negative numbers. The Save
                // button checks both that invalid state and SortOrder < 0 directly.
                WriteLiteral(@"abel=""Sort order help""></i>
                        </label>
                        <input type=""number"" class=""form-control"" id=""typeSortOrder"" name=""typeSortOrder"" ng-model=""formData.SortOrder"" min=""0"" />
                        <small class=""form-text text-muted"">Display priority within this Component Types list; lower numbers appear first.</small>
                    </div>
                ");
            }
            );
            // CreateTagHelper obtains the helper through the page's activation pipeline, so its
            // injected properties, such as the view context, are set before it runs.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // Adds the static attributes name="componentTypeForm" and ng-submit="saveForm()" to
            // the form element so they appear in its output.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs all added tag helpers against the context. A helper may replace the element's
            // content during this call.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no helper replaced the content, SetOutputContentAsync runs the body delegate so
            // the form fields are written inside the element.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element, including its tag, attributes and body, into the
            // page output at this point.
            Write(__tagHelperExecutionContext.Output);
            // Closes the writing scope opened by Begin and returns the enclosing context, or null
            // at the top level.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The discard warning row appears only when showDiscardWarning is true. Discard calls
            // doCloseForm(), which closes without saving; "Keep editing" calls
            // dismissDiscardWarning().
            WriteLiteral(@"
            </div>
            <div class=""modal-footer"">
                <!-- Discard changes warning -->
                <div ng-if=""showDiscardWarning"" class=""w-100 mb-2"">
                    <div class=""alert alert-warning d-flex align-items-center mb-0"" role=""alert"">
                        <i class=""far fa-exclamation-triangle mr-2""></i>
                        <span class=""flex-fill"">You have unsaved changes. Discard and close?</span>
                        <button type=""button"" class=""btn btn-warning btn-sm mr-2"" ng-click=""doCloseForm()"">
                            <i class=""far fa-trash-can mr-1""></i> Discard
                        </button>
                        <button type=""button"" class=""btn btn-secondary btn-sm"" ng-click=""dismissDiscardWarning()"">
                            Keep editing
                        </button>
                    </div>
                </div>
                <div class=""btn-group"">
                    <button type=""button"" class=""btn btn-success");
            // The < and && operators in ng-disabled are written as HTML entities, and the browser
            // decodes them before Angular reads the expression. Save stays disabled if any of
            // these holds: Name is empty, SortOrder is below zero, either named field is invalid,
            // the name check is still pending, formApiCalls is loading, or isFormPristine() is
            // true. For example, a SortOrder of -1 disables it, and so does typing a name while
            // the in-use check has not yet finished.
            WriteLiteral("\" ng-click=\"saveForm()\" ng-disabled=\"!formData.Name || formData.SortOrder &lt; 0 || (componentTypeForm.typeSortOrder &amp;&amp; componentTypeForm.typeSortOrder.$invalid) || (componentTypeForm.typeName &amp;&amp; (componentTypeForm.typeName.$invalid || componentTypeForm.typeName.$pending)) || formApiCalls.apiState === formApiCalls.enumState.Loading || isFormPristine()\">\r\n                        <span ng-show=\"formMode === \'create\'\"><i class=\"far fa-check\"></i></span><span ng-show=\"formMode !== \'create\'\"><i class=\"far fa-floppy-disk\"></i></span> {{formMode === \'create\' ? \'Create\' : \'Save\'}}\r\n                    </button>\r\n                    <button type=\"button\" class=\"btn btn-primary\" ng-click=\"closeForm()\"><i class=\"fas fa-fw fa-times\"></i> Cancel</button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n<div class=\"modal-backdrop fade show component-type-backdrop\"></div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Static and read-only, so every render shares this attribute. Wrapping the value in
        /// HtmlString writes it without further encoding.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("componentTypeForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Makes pressing Enter inside the form call saveForm(), the same handler the Save button
        /// uses, so both routes run the same save logic.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-submit", new global::Microsoft.AspNetCore.Html.HtmlString("saveForm()"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
