/*
 * Renders the display-fields editing modal for a DisplayFieldsEditModal as HTML annotated for
 * AngularJS. ExecuteAsync writes the markup from top to bottom. It adds Model.ModalId to every
 * element id, template id and tab link, so several copies of the modal can sit on one page, and it
 * puts Model.JSManager into the ng-init call that hands the modal to the client-side manager. The
 * body has two Bootstrap tabs: an "All" table with filters, and a "Selected" table that can be
 * drag-reordered unless DisableReordering is set. Each table's header checkbox is a
 * text/ng-template script built through a tag helper scope and named by the table's header
 * attribute. Shared pieces such as the header, filters, pagination, no-result panels and footer
 * come from partial views awaited one after another, and nothing past the leading HTML comment is
 * written when the model is null.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Filters;
    using Gallerel.WebClientCore.Models.Parts.Tables;

    /// <summary>
    /// The Identifier metadata ties this class to the view path
    /// "/Views/Shared/Modals/DisplayFieldsModal.cshtml", and view lookup by that path reaches this
    /// type, so the path must match where the view lives. CreateNewOnMetadataUpdate tells .NET hot
    /// reload to replace the type with a new one instead of patching it in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/DisplayFieldsModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_DisplayFieldsModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.DisplayFieldsEditModal>
    {
        #line hidden
        /// <summary>
        /// Parameterless constructor. The framework creates the page first and then fills the
        /// RazorInject properties at the bottom, so none of the injected helpers can be used here.
        /// </summary>
        public Views_Shared_Modals_DisplayFieldsModal()
        {
        }
        /// <summary>
        /// Static, so every instance and both script elements share it. It supplies
        /// type="text/ng-template", which makes AngularJS store the script body as a template under
        /// the script's id instead of running it. The tag helper's Type property and the output
        /// attribute list both read from this one object.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/ng-template", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden

        /// <summary>
        /// Current tag helper execution context. Begin assigns it at the start of each script
        /// element and End restores the enclosing one, so it only holds a meaningful value between
        /// those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the scope manager, created lazily. It stays null until the first
        /// script element opens a scope.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first access with the page's StartTagHelperWritingScope and
        /// EndTagHelperWritingScope. A tag helper's child content is then buffered in its own
        /// writer instead of going straight into the page output.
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
        /// Both script tag helpers target the same script element. Each of the two scripts gets
        /// fresh instances through CreateTagHelper, and these fields hold them only while that
        /// element is being processed.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole modal in source order: each WriteLiteral, Write and attribute call
        /// appends to the response in turn, so moving a statement moves its markup. Partial views
        /// are awaited one at a time. When there is no model, the method returns early after
        /// writing only the leading HTML comment.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<!-- MODAL DISPLAY FIELDS -->\r\n");
            
            #line 2 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
  
    // With a null model the method stops here. The "MODAL DISPLAY FIELDS" comment written just
    // above is still in the output, but no modal element is produced, and every later Model access
    // is skipped.
    if (Model == null)
        return;


#line default
#line hidden
            WriteLiteral("    <div class=\"modal\"");
            // BeginWriteAttribute takes the attribute name, its prefix and suffix with their
            // source offsets, and the number of values that follow, here one. WriteAttributeValue
            // with a false literal flag HTML-encodes the value. When a single non-literal value
            // like this one is null, Razor leaves the id attribute out entirely.
            BeginWriteAttribute("id", " id=\"", 146, "\"", 165, 1);
            WriteAttributeValue("", 151, 
#nullable restore
#line 8 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
Model.ModalId

#line default
#line hidden
#nullable disable
            , 151, 14, false);
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"displayFieldModalController\"");
            // The ng-init text is built from six pieces: JSManager, ".setModal(init('", ModalId,
            // "',", JSManager and "));". With JSManager "mgr" and ModalId "m1" the element gets
            // ng-init="mgr.setModal(init('m1',mgr));", so the client object named by JSManager
            // receives this modal when Angular initialises it. Literal pieces pass through as they
            // are, and the two model values are HTML-encoded.
            BeginWriteAttribute("ng-init", " ng-init=\"", 210, "\"", 293, 6);
            WriteAttributeValue("", 220, 
#nullable restore
#line 9 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
Model.JSManager

#line default
#line hidden
#nullable disable
            , 220, 18, false);
            WriteAttributeValue("", 238, 
#nullable restore
#line 9 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
               ".setModal(init('", 238, 16, true);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 254, 
#nullable restore
#line 9 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                         Model.ModalId

#line default
#line hidden
#nullable disable
            , 254, 16, false);
            WriteAttributeValue("", 270, 
#nullable restore
#line 9 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                "',", 270, 2, true);
            WriteAttributeValue("", 272, 
#nullable restore
#line 9 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                  Model.JSManager

#line default
#line hidden
#nullable disable
            , 272, 18, false);
            WriteAttributeValue("", 290, 
#nullable restore
#line 9 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                     "));", 290, 3, true);
            EndWriteAttribute();
            // The fullscreen classes switch on modal.isMaximized in the controller scope.
            // aria-labelledby is given ModalId, the same value written as the element's own id.
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" role=\"dialog\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 418, "\"", 450, 1);
            WriteAttributeValue("", 436, 
#nullable restore
#line 9 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                            Model.ModalId

#line default
#line hidden
#nullable disable
            , 436, 14, false);
            EndWriteAttribute();
            WriteLiteral(" >\r\n        <div class=\"modal-dialog modal-xl\">\r\n            <div class=\"modal-content\">\r\n                ");
            
            #line 12 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
           // The shared header partial receives the whole model, so it can read ModalId and the
           // other properties. Its output lands inside modal-content, before the body.
           Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
            WriteLiteral(@"
                <div class=""modal-body"">
                    <div class=""card"">
                        <div class=""card-header"">
                            <nav>
                                <div class=""nav nav-tabs card-header-tabs"">
                                    <a class=""nav-item nav-link active bg-dark-active"" data-toggle=""tab""");
            // Bootstrap's tab plugin (data-toggle="tab") finds the pane through this href.
            // "#display-fields-all-tab-" plus ModalId must therefore equal the id written for the
            // All pane further down. The ModalId suffix stops the tabs of one modal from switching
            // panes in another modal on the same page.
            BeginWriteAttribute("href", " href=\"", 971, "\"", 1018, 2);
            WriteAttributeValue("", 978, "#display-fields-all-tab-", 978, 24, true);
            WriteAttributeValue("", 1002, 
#nullable restore
#line 17 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                      Model.ModalId

#line default
#line hidden
#nullable disable
            , 1002, 16, false);
            EndWriteAttribute();
            // The counts in the tab captions are AngularJS interpolations evaluated in the browser
            // against tableControl; the server writes the double braces as they are.
            WriteLiteral("><i class=\"far fa-fw fa-clipboard-list\"></i> All ({{tableControl.table.all.count}})</a>\r\n                                    <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\"");
            // Same pairing as the All tab: this href must match the Selected pane's id,
            // "display-fields-selected-tab-" plus ModalId.
            BeginWriteAttribute("href", " href=\"", 1205, "\"", 1257, 2);
            WriteAttributeValue("", 1212, "#display-fields-selected-tab-", 1212, 29, true);
            WriteAttributeValue("", 1241, 
#nullable restore
#line 18 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                               Model.ModalId

#line default
#line hidden
#nullable disable
            , 1241, 16, false);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-clipboard-check\"></i> Selected ({{tableControl.table.selected.count}})</a>\r\n                                </div>\r\n                            </nav>\r\n                        </div>\r\n                        <div class=\"card-body p-0\">\r\n                            <div class=\"tab-content\">\r\n                                <div");
            // Pane id matching the All tab link. The pane carries the "active" class, as does its
            // nav link, so the All pane is the one visible when the modal opens.
            BeginWriteAttribute("id", " id=\"", 1610, "\"", 1654, 2);
            WriteAttributeValue("", 1615, "display-fields-all-tab-", 1615, 23, true);
            WriteAttributeValue("", 1638, 
#nullable restore
#line 24 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                         Model.ModalId

#line default
#line hidden
#nullable disable
            , 1638, 16, false);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane active\">\r\n                                    <div class=\"p-3 bg-dark\">\r\n                                        <div class=\"row\">\r\n                                            <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                                ");
            
            #line 28 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                           // All three filter partials bind to
                                           // tableControl.table.all.filters, so the text filter,
                                           // the type selector and the include-deleted switch edit
                                           // one shared filter object. The strings are Angular
                                           // expression paths handed to the partials, not
                                           // server-side values.
                                           Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart{
                                                              NgModel ="tableControl.table.all.filters"
                                                          }));

#line default
#line hidden
            WriteLiteral("\r\n                                            </div>\r\n                                            <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                                ");
            
            #line 31 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                           // SelectDirector and IconHelper name scope members,
                                           // manager.selectDirectorDisplayFieldTypes and
                                           // displayFieldTypeHelper, for the partial to use. The
                                           // same displayFieldTypeHelper later supplies the type
                                           // icons in both tables.
                                           Write(await Html.PartialAsync("Parts/Filters/DisplayFieldType", new DirectionPart
                                                          {
                                                              NgModel ="tableControl.table.all.filters",
                                                              SelectDirector = "manager.selectDirectorDisplayFieldTypes",
                                                              IconHelper = "displayFieldTypeHelper"
                                                          }));

#line default
#line hidden
            WriteLiteral("\r\n                                            </div>\r\n                                            <div class=\"col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0\">\r\n                                                ");
            
            #line 37 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                           // "Display Fields" is the label text handed to the
                                           // partial. The includeDeleted flag it edits on the
                                           // shared filters also decides, in the table below,
                                           // whether the Deleted/Available column exists.
                                           Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart
                                                          {
                                                              NgModel = "tableControl.table.all.filters",
                                                              DisplayName = "Display Fields"
                                                          }));

#line default
#line hidden
            WriteLiteral("\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n                                    ");
            
            #line 43 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                               // The API message panel is pointed at the scope object tableData
                               // and at tableControl.table.all.showCount. That same count later
                               // gates the All table and its no-result panel.
                               Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel
                                     {
                                         JSManager = "tableData",
                                         ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount"
                                     }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n                                    ");
            // Opens a tag helper scope for a script element. The long string identifies this tag
            // helper instance, and the lambda holds the element's body, a master checkbox. The
            // body is written into a buffer only when the lambda runs, not at this point.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "dd2b5645ff9693491b6132868ed2ad37a5cb077afd3bc36cc0680d98b4412aad12252", async() => {
                WriteLiteral(@"
                                        <div class=""custom-control custom-checkbox"">
                                            <input class=""custom-control-input"" id=""DisplayFieldsTableMasterChecked_");
#nullable restore
#line 47 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                     // Write HTML-encodes ModalId before it goes into the
                                                                                                                     // checkbox id. The name and the label's for
                                                                                                                     // attribute repeat the same value so that clicking
                                                                                                                     // the label toggles this input. With ModalId "m1"
                                                                                                                     // the id is DisplayFieldsTableMasterChecked_m1.
                                                                                                                     Write(Model.ModalId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\" name=\"DisplayFieldsTableMasterChecked_");
#nullable restore
#line 47 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                                                 Write(Model.ModalId);

#line default
#line hidden
#nullable disable
                // This master checkbox binds to tableControl.table.all.masterCheckbox and calls
                // checkboxAllMasterChange when it changes.
                WriteLiteral("\" ng-model=\"tableControl.table.all.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxAllMasterChange()\" />\r\n                                            <label class=\"custom-control-label\" for=\"DisplayFieldsTableMasterChecked_");
#nullable restore
#line 48 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                            Write(Model.ModalId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\"></label>\r\n                                        </div>\r\n                                    ");
            }
            );
            // Both script tag helpers are added to the same execution context, and the runner
            // processes both for this one element.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Type is copied from the shared static attribute. The same attribute is added to the
            // output list, so the rendered tag carries type="text/ng-template".
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The id is built from three values: "modal/displayFieldHeaderCheckbox", ModalId and
            // ".html". With ModalId "m1" it reads modal/displayFieldHeaderCheckboxm1.html, the
            // exact name quoted by the ng-table header attribute in the All table, so the two must
            // change together.
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "id", 3, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            AddHtmlAttributeValue("", 3424, "modal/displayFieldHeaderCheckbox", 3424, 32, true);
            AddHtmlAttributeValue("", 3456, 
#nullable restore
#line 46 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                  Model.ModalId

#line default
#line hidden
#nullable disable
            , 3456, 16, false);
            AddHtmlAttributeValue("", 3472, ".html", 3472, 5, true);
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            // Runs the tag helpers, which may rewrite the output. If none of them replaced the
            // content, SetOutputContentAsync runs the lambda above and uses its buffered markup as
            // the element content; otherwise the content the helpers set is kept.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished script element. End then closes the scope and restores the
            // previous execution context; Begin and End must stay paired, or later tag helpers
            // would work on the wrong context.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The ng-hide class keeps the table hidden until AngularJS evaluates ng-show, so an
            // empty table does not flash before showCount is known. ng-table supplies $data as the
            // current page of rows. The Deleted/Available column exists only while includeDeleted
            // is set, and in it exactly one badge shows per row, depending on item.IsDeleted.
            WriteLiteral("\r\n                                    <div class=\"ng-hide\" ng-show=\"tableControl.table.all.showCount > 0\">\r\n                                        <div class=\"table-responsive\">\r\n                                            <table ng-table=\"tableControl.table.all.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                                <tbody>\r\n                                                    <tr ng-repeat=\"item in $data\">\r\n                                                        <td data-title=\"\'\'\" ng-if=\"tableControl.table.all.filters.includeDeleted\" class=\"table-col-deleted\">\r\n                                                            <span class=\"badge badge-danger\" ng-show=\"item.IsDeleted\" title=\"This Display Field is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                                                            <span class=\"badge badge-success\" ng-show=\"!item.IsDeleted\" title=\"This Disp");
            WriteLiteral("lay Field is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                                                        </td>\r\n                                                        <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\"");
            // ng-table evaluates header as an expression, which is why the template name is
            // wrapped in single quotes here. For ModalId "m1" this yields
            // 'modal/displayFieldHeaderCheckboxm1.html', matching the script id above.
            BeginWriteAttribute("header", " header=\"", 5401, "\"", 5465, 3);
            WriteAttributeValue("", 5410, "\'modal/displayFieldHeaderCheckbox", 5410, 33, true);
            WriteAttributeValue("", 5443, 
#nullable restore
#line 55 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                 Model.ModalId

#line default
#line hidden
#nullable disable
            , 5443, 16, false);
            WriteAttributeValue("", 5459, ".html\'", 5459, 6, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                                            <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                                                                <input class=\"custom-control-input\"");
            // $index is the ng-repeat position, filled in by AngularJS. With ModalId "m1" the
            // third row gets DisplayFieldsTableChecked_m1_2. The id, name and label for must share
            // this value so that a click on the label reaches the input.
            BeginWriteAttribute("id", " id=\"", 5704, "\"", 5762, 3);
            WriteAttributeValue("", 5709, "DisplayFieldsTableChecked_", 5709, 26, true);
            WriteAttributeValue("", 5735, 
#nullable restore
#line 57 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                       Model.ModalId

#line default
#line hidden
#nullable disable
            , 5735, 16, false);
            WriteAttributeValue("", 5751, "_{{$index}}", 5751, 11, true);
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 5763, "\"", 5823, 3);
            WriteAttributeValue("", 5770, "DisplayFieldsTableChecked_", 5770, 26, true);
            WriteAttributeValue("", 5796, 
#nullable restore
#line 57 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                               Model.ModalId

#line default
#line hidden
#nullable disable
            , 5796, 16, false);
            WriteAttributeValue("", 5812, "_{{$index}}", 5812, 11, true);
            EndWriteAttribute();
            // Row checkboxes bind item.checked and report to checkboxChange with false as the
            // second argument. The Selected table below passes true to the same function.
            WriteLiteral(" ng-model=\"item.checked\" type=\"checkbox\" ng-change=\"tableControl.checkboxChange(item, false)\" />\r\n                                                                <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 6021, "\"", 6080, 3);
            WriteAttributeValue("", 6027, "DisplayFieldsTableChecked_", 6027, 26, true);
            WriteAttributeValue("", 6053, 
#nullable restore
#line 58 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                            Model.ModalId

#line default
#line hidden
#nullable disable
            , 6053, 16, false);
            WriteAttributeValue("", 6069, "_{{$index}}", 6069, 11, true);
            EndWriteAttribute();
            // The Display Name cell first shows a warning icon when the linked source is flagged
            // deleted (SearchField for type 3, ResourceDynamicValue for type 11), then the type
            // icon. After that comes one ng-if branch per DisplayFieldType code: 1, 2, 3, 4, 10,
            // 11 and 20 each read the name from a different nested object. A code outside that set
            // shows only the icon.
            WriteLiteral(@"></label>
                                                            </div>
                                                        </td>
                                                        <td data-title=""'Display Name'"">
                                                            <span ng-show=""item.DisplayFieldType == 3 && item.SearchField.IsDeleted"" title=""The source of this Display Field the Search Field is deleted""><i class=""fa fa-triangle-exclamation text-warning""></i> </span>
                                                            <span ng-show=""item.DisplayFieldType == 11 && item.ResourceDynamicValue.IsDeleted"" title=""The source of this Display Field the Resource Dynamic Value is deleted""><i class=""fa fa-triangle-exclamation text-warning""></i> </span>

                                                            <div class=""d-inline text-black-30"" ng-bind-html=""displayFieldTypeHelper.getIcon(item.DisplayFieldType)""></div>
                                                            <sp");
            WriteLiteral(@"an ng-if=""item.DisplayFieldType == 1"">
                                                                <span class=""no-block"">{{item.EventDetail.DisplayName}}</span>
                                                            </span>

                                                            <span ng-if=""item.DisplayFieldType == 2"">
                                                                {{item.Repository.DisplayName}}
                                                            </span>
                                                            <span ng-if=""item.DisplayFieldType == 3"">
                                                                <a");
            // The link is the HTML-encoded Url.Action result for the Admin controller's
            // SearchField action, followed by "/{{item.SearchField.SearchFieldId}}", which
            // AngularJS fills in. An item whose SearchFieldId is 42 links to that action URL plus
            // "/42", opened in a new tab.
            BeginWriteAttribute("href", " href=\"", 7782, "\"", 7859, 2);
            WriteAttributeValue("", 7789, 
#nullable restore
#line 82 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                         Url.Action("SearchField", "Admin")

#line default
#line hidden
#nullable disable
            , 7789, 35, false);
            WriteAttributeValue("", 7824, "/{{item.SearchField.SearchFieldId}}", 7824, 35, true);
            EndWriteAttribute();
            WriteLiteral(@" target=""_blank"">{{item.SearchField.Name}} <sup><i class=""far fa-external-link""></i></sup></a>
                                                            </span>
                                                            <span ng-if=""item.DisplayFieldType == 4"">
                                                                <span class=""no-block"">{{item.EventComment.DisplayName}}</span>
                                                            </span>

                                                            <span ng-if=""item.DisplayFieldType == 10"">
                                                                {{item.ResourceDetail.DisplayName}}
                                                            </span>
                                                            <span ng-if=""item.DisplayFieldType == 11"">
                                                                {{item.ResourceDynamicValue.Name}}
                                                            </span>
         ");
            // For type 20 the name falls back from Mapify.ArtifactRenaming to Mapify.Name whenever
            // the renaming is empty, null or undefined, because JavaScript's || takes the first
            // truthy operand. The Description cell repeats the same type-to-object mapping, and
            // each branch passes its text to the valrito-read-more directive.
            WriteLiteral(@"                                                   <span ng-if=""item.DisplayFieldType == 20"">
                                                                {{item.Mapify.ArtifactRenaming || item.Mapify.Name}}
                                                            </span>
                                                        </td>
                                                        <td data-title=""'Description'"">
                                                            <div ng-if=""item.DisplayFieldType == 1"" valrito-read-more valrito-text=""{{item.EventDetail.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 2"" valrito-read-more valrito-text=""{{item.Repository.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 3"" valrito-read-more valrito-text=""{{item.SearchField.Description}}""></div>
                                                            <div ng-if=""item.DisplayFie");
            WriteLiteral(@"ldType == 4"" valrito-read-more valrito-text=""{{item.EventComment.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 10"" valrito-read-more valrito-text=""{{item.ResourceDetail.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 11"" valrito-read-more valrito-text=""{{item.ResourceDynamicValue.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 20"" valrito-read-more valrito-text=""{{item.Mapify.Description}}""></div>
                                                        </td>
                                                    </tr>
                                                </tbody>
                                            </table>
                                        </div>
                                        <div class=""pl-2"">
                                            ");
            
            #line 126 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                       // The pagination partial gets "Display Field" as its
                                       // constructor argument, plus the paths of the All table's
                                       // pagination state and ngTable instance. The Selected table
                                       // below uses the same partial with its own paths.
                                       Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Display Field")
                                       {
                                           NgModel ="tableControl.table.all.pagination",
                                           NgTable = "tableControl.table.all.ngTable"
                                       }));

#line default
#line hidden
            WriteLiteral(@"
                                        </div>
                                        
                                    </div>
                                    ");
            
            #line 131 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                               // The no-results partial watches tableData and the same showCount
                               // that hides the table above. Id "displayfields" is passed as
                               // written and does not include ModalId.
                               Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart
                                     {
                                         NgModel ="tableData",
                                         DisplayName = "Display Fields",
                                         Id="displayfields",
                                         NumberOfItems = "tableControl.table.all.showCount"
                                     }));

#line default
#line hidden
            WriteLiteral(@"
                                </div>

                                <div");
            // Pane id for the Selected tab link. It lacks the "active" class, so it stays hidden
            // until that tab is chosen, and it adds the n-data-table class.
            BeginWriteAttribute("id", " id=\"", 11867, "\"", 11916, 2);
            WriteAttributeValue("", 11872, "display-fields-selected-tab-", 11872, 28, true);
            WriteAttributeValue("", 11900, 
#nullable restore
#line 138 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                       Model.ModalId

#line default
#line hidden
#nullable disable
            , 11900, 16, false);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane n-data-table\">\r\n                                    <div class=\"p-3 bg-dark\">\r\n                                        <div class=\"row justify-content-between\">\r\n                                            <div class=\"col-12 col-sm-6 col-lg-6 col-xl-4\">\r\n                                                ");
            
            #line 142 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                           // The Selected table has its own filter object,
                                           // tableControl.table.selected.filters, separate from
                                           // the All table's filters.
                                           Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart{
                                                              NgModel="tableControl.table.selected.filters"
                                                          }));

#line default
#line hidden
            WriteLiteral("\r\n                                            </div>\r\n                                            ");
            
            #line 145 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                       // The artifact-renaming partial gets the whole model. The
                                       // Artifact Renaming column further down is shown only while
                                       // the scope's showArtifactRenaming is truthy.
                                       Write(await Html.PartialAsync("Parts/ShowArtifactRenamingPart", Model));

#line default
#line hidden
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                    ");
            // Second header-checkbox template, built the same way as the first but for the
            // Selected table. Its body is the "Remove all Display Fields" master checkbox.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "dd2b5645ff9693491b6132868ed2ad37a5cb077afd3bc36cc0680d98b4412aad28497", async() => {
                WriteLiteral(@"
                                        <div class=""custom-control custom-checkbox custom-danger-checkbox-light"" title=""Remove all Display Fields"">
                                            <input class=""custom-control-input"" id=""DisplayFieldsTableMasterCheckedSelected_");
#nullable restore
#line 153 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                          Write(Model.ModalId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\" name=\"DisplayFieldsTableMasterCheckedSelected_");
#nullable restore
#line 153 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                                                      Write(Model.ModalId);

#line default
#line hidden
#nullable disable
                // Here the master checkbox drives tableControl.table.selected.masterCheckbox and
                // checkboxSelectedMasterChange, which keeps the two tables' header checkboxes
                // separate.
                WriteLiteral("\" ng-model=\"tableControl.table.selected.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxSelectedMasterChange()\" />\r\n                                            <label class=\"custom-control-label\" for=\"DisplayFieldsTableMasterCheckedSelected_");
#nullable restore
#line 154 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                 Write(Model.ModalId);

#line default
#line hidden
#nullable disable
                WriteLiteral("\"></label>\r\n                                        </div>\r\n                                    ");
            }
            );
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "id", 3, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // The id puts "Selected" before ModalId, giving
            // modal/displayFieldHeaderCheckboxSelectedm1.html for ModalId "m1", which is the name
            // the Selected table's header attribute quotes. It must differ from the All template's
            // name because AngularJS keeps both in one application-wide template cache.
            AddHtmlAttributeValue("", 12728, "modal/displayFieldHeaderCheckboxSelected", 12728, 40, true);
            AddHtmlAttributeValue("", 12768, 
#nullable restore
#line 152 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                          Model.ModalId

#line default
#line hidden
#nullable disable
            , 12768, 16, false);
            AddHtmlAttributeValue("", 12784, ".html", 12784, 5, true);
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            // Same run, fill and write sequence as for the first script. The scope is closed
            // straight afterwards, so the enclosing execution context is back in place before the
            // table markup is written.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The Selected table is shown only while tableControl.table.selected.count is above
            // zero. The no-result panel further down covers the count of 0.
            WriteLiteral("\r\n                                    <div class=\"ng-hide\" ng-show=\"tableControl.table.selected.count > 0\">\r\n                                        <div class=\"table-responsive\">\r\n                                            <table ng-table=\"tableControl.table.selected.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n");
#nullable restore
#line 161 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                 
                                                    // The drag-sorting attributes are prepared as text:
                                                    // ui-sortable on the tbody, with orderStop called
                                                    // when a drag ends. When DisableReordering is set,
                                                    // the string is empty and the tbody gets no sorting
                                                    // attributes at all.
                                                    var uiSortable = "ui-sortable ui-sortable-stop=\"orderStop\"";
                                                    if (Model.DisableReordering)
                                                        uiSortable = "";
                                                

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                <tbody ");
#nullable restore
#line 166 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                 // Html.Raw writes the string without encoding. A plain Write
                                 // would turn the inner quotes into &quot; and break the
                                 // ui-sortable-stop attribute. The ng-model that follows on the
                                 // tbody gives ui-sortable manager.items.selected as the array it
                                 // reorders.
                                 Write(Html.Raw(uiSortable));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-model=\"manager.items.selected\">\r\n                                                    <tr ng-repeat=\"item in $data\">\r\n                                                        <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\"");
            // The header quotes the "Selected" template name, so this column's header shows the
            // remove-all checkbox defined above.
            BeginWriteAttribute("header", " header=\"", 14701, "\"", 14773, 3);
            WriteAttributeValue("", 14710, "\'modal/displayFieldHeaderCheckboxSelected", 14710, 41, true);
            WriteAttributeValue("", 14751, 
#nullable restore
#line 168 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                             Model.ModalId

#line default
#line hidden
#nullable disable
            , 14751, 16, false);
            WriteAttributeValue("", 14767, ".html\'", 14767, 6, true);
            EndWriteAttribute();
            // This per-row checkbox reports to checkboxChange with true, the Selected-table
            // variant. Its id is DisplayFieldsTableCheckedSelected_ plus ModalId plus the row
            // index, for example DisplayFieldsTableCheckedSelected_m1_0 for the first row.
            WriteLiteral(">\r\n                                                            <div class=\"custom-control custom-checkbox custom-danger-checkbox-light\" title=\"Remove this Display Field\">\r\n                                                                <input class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 15045, "\"", 15111, 3);
            WriteAttributeValue("", 15050, "DisplayFieldsTableCheckedSelected_", 15050, 34, true);
            WriteAttributeValue("", 15084, 
#nullable restore
#line 170 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                          Model.ModalId

#line default
#line hidden
#nullable disable
            , 15084, 16, false);
            WriteAttributeValue("", 15100, "_{{$index}}", 15100, 11, true);
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 15112, "\"", 15180, 3);
            WriteAttributeValue("", 15119, "DisplayFieldsTableCheckedSelected_", 15119, 34, true);
            WriteAttributeValue("", 15153, 
#nullable restore
#line 170 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                                               Model.ModalId

#line default
#line hidden
#nullable disable
            , 15153, 16, false);
            WriteAttributeValue("", 15169, "_{{$index}}", 15169, 11, true);
            EndWriteAttribute();
            WriteLiteral(" ng-model=\"tableControl.table.selected.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxChange(item, true)\" />\r\n                                                                <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 15407, "\"", 15474, 3);
            WriteAttributeValue("", 15413, "DisplayFieldsTableCheckedSelected_", 15413, 34, true);
            WriteAttributeValue("", 15447, 
#nullable restore
#line 171 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                               Model.ModalId

#line default
#line hidden
#nullable disable
            , 15447, 16, false);
            WriteAttributeValue("", 15463, "_{{$index}}", 15463, 11, true);
            EndWriteAttribute();
            WriteLiteral(@"></label>
                                                            </div>
                                                        </td>
                                                        <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'""");
            // The drag-handle column's ng-if receives the string "true" or "false" from
            // DisableReordering, so the grip column disappears in the same case where the
            // ui-sortable attributes are left out. The value is always a non-null string, so the
            // attribute itself is always written.
            BeginWriteAttribute("ng-if", " ng-if=\"", 15739, "\"", 15800, 1);
            WriteAttributeValue("", 15747, 
#nullable restore
#line 174 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                          !Model.DisableReordering ? "true" : "false"

#line default
#line hidden
#nullable disable
            , 15747, 53, false);
            EndWriteAttribute();
            // Artifact Renaming editor for each selected row. It is bound to item.ArtifactRenaming
            // and limited to 256 characters by n-maxlength, and its clear button sets the value to
            // null rather than to an empty string.
            WriteLiteral(">\r\n                                                            <div class=\"float-left mt-1\" style=\"cursor:s-resize;\" title=\"Drag to change the order\"><i class=\"far fa-fw fa-grip-lines\"></i></div>\r\n                                                        </td>\r\n                                                        <td data-title=\"\'Artifact Renaming\'\" ng-if=\"showArtifactRenaming\">\r\n                                                            <div class=\"input-group\">\r\n                                                                <input type=\"text\"");
            BeginWriteAttribute("id", " id=\"", 16354, "\"", 16415, 3);
            WriteAttributeValue("", 16359, "DisplayFieldArtifactRenaming_", 16359, 29, true);
            WriteAttributeValue("", 16388, 
#nullable restore
#line 178 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                  Model.ModalId

#line default
#line hidden
#nullable disable
            , 16388, 16, false);
            WriteAttributeValue("", 16404, "_{{$index}}", 16404, 11, true);
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 16416, "\"", 16479, 3);
            WriteAttributeValue("", 16423, "DisplayFieldArtifactRenaming_", 16423, 29, true);
            WriteAttributeValue("", 16452, 
#nullable restore
#line 178 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                                                                   Model.ModalId

#line default
#line hidden
#nullable disable
            , 16452, 16, false);
            WriteAttributeValue("", 16468, "_{{$index}}", 16468, 11, true);
            EndWriteAttribute();
            WriteLiteral(@" ng-model=""item.ArtifactRenaming"" class=""form-control form-control-sm"" n-maxlength=""256"" n-maxlength-text=""Name length must be between 1 and 256 characters"" title=""If the Artifact Renaming is set it will be used instead of the original name"" placeholder=""If the Artifact Renaming is set it will be used instead of the original name"" />
                                                                <div class=""input-group-append"">
                                                                    <button class=""input-group-btn btn btn-secondary btn-sm"" ng-click=""item.ArtifactRenaming = null"" style=""cursor:pointer;"" title=""Clear/remove the Artifact Renaming""><i class=""fa fa-times""></i></button>
                                                                </div>
                                                            </div>
                                                        </td>
                                                        <td data-title=""'Display Name'"">
                          ");
            // A red warning shows when the field itself is deleted, and orange ones when its
            // SearchField or ResourceDynamicValue source is deleted. When ArtifactRenaming is
            // neither empty nor null, that text is shown first, and the original name after it is
            // wrapped in a badge with an icon layer marking the rename.
            WriteLiteral(@"                                  <span ng-show=""item.IsDeleted"" title=""The Field is deleted""><i class=""fa fa-triangle-exclamation text-danger""></i> </span>
                                                            <span ng-show=""item.DisplayFieldType == 3 && item.SearchField.IsDeleted"" title=""The source of this Display Field the Search Field is deleted""><i class=""fa fa-triangle-exclamation text-warning""></i> </span>
                                                            <span ng-show=""item.DisplayFieldType == 11 && item.ResourceDynamicValue.IsDeleted"" title=""The source of this Display Field the Resource Dynamic Value is deleted""><i class=""fa fa-triangle-exclamation text-warning""></i> </span>

                                                            <div class=""d-inline text-black-30"" ng-bind-html=""displayFieldTypeHelper.getIcon(item.DisplayFieldType)""></div>

                                                            <span ng-show=""!(item.ArtifactRenaming == '' || item.ArtifactRenaming == nu");
            WriteLiteral(@"ll)"">{{item.ArtifactRenaming}}</span>
                                                            <span ng-class=""{ 'badge badge-secondary' : !(item.ArtifactRenaming === '' || item.ArtifactRenaming === null)}"" ng-attr-title=""{{(item.ArtifactRenaming === '' || item.ArtifactRenaming === null)?'':'This field is artifact renamed'}}"">
                                                                <span ng-show=""!(item.ArtifactRenaming == '' || item.ArtifactRenaming == null)"">
                                                                    <span class=""fa-layers n-icon-1-5""><i class=""far fa-font"" data-fa-transform=""shrink-6 left-8""></i><i class=""fas fa-arrow-alt-right"" data-fa-transform=""shrink-8""></i><i class=""far fa-bold"" data-fa-transform=""shrink-6 right-8""></i></span>
                                                                </span>
                                                                <span ng-if=""item.DisplayFieldType == 1"">
                                                          ");
            WriteLiteral(@"          <span class=""no-block"">{{item.EventDetail.DisplayName}}</span>
                                                                </span>
                                                                <span ng-if=""item.DisplayFieldType == 2"">
                                                                    {{item.Repository.DisplayName}}
                                                                </span>
                                                                <span ng-if=""item.DisplayFieldType == 3"">
                                                                    <a");
            // Same Admin SearchField link as in the All table, built from Url.Action plus the
            // item's SearchFieldId.
            BeginWriteAttribute("href", " href=\"", 20157, "\"", 20234, 2);
            WriteAttributeValue("", 20164, 
#nullable restore
#line 211 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                           Url.Action("SearchField", "Admin")

#line default
#line hidden
#nullable disable
            , 20164, 35, false);
            WriteAttributeValue("", 20199, "/{{item.SearchField.SearchFieldId}}", 20199, 35, true);
            EndWriteAttribute();
            WriteLiteral(@" target=""_blank"">{{item.SearchField.Name}} <sup><i class=""far fa-external-link""></i></sup></a>
                                                                </span>
                                                                <span ng-if=""item.DisplayFieldType == 4"">
                                                                    <span class=""no-block"">{{item.EventComment.DisplayName}}</span>
                                                                </span>

                                                                <span ng-if=""item.DisplayFieldType == 10"">
                                                                    {{item.ResourceDetail.DisplayName}}
                                                                </span>
                                                                <span ng-if=""item.DisplayFieldType == 11"">
                                                                    {{item.ResourceDynamicValue.Name}}
                                          ");
            // The type-to-object mapping for names and descriptions repeats the All table's, so a
            // new DisplayFieldType code has to be added in both tables and in both cells of each.
            WriteLiteral(@"                      </span>
                                                                <span ng-if=""item.DisplayFieldType == 20"">
                                                                    {{item.Mapify.ArtifactRenaming || item.Mapify.Name}}
                                                                </span>
                                                            </span>
                                                        </td>
                                                        <td data-title=""'Description'"">
                                                            <div ng-if=""item.DisplayFieldType == 1"" valrito-read-more valrito-text=""{{item.EventDetail.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 2"" valrito-read-more valrito-text=""{{item.Repository.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 3"" valrito-read-more valrito-text=""{{item.S");
            WriteLiteral(@"earchField.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 4"" valrito-read-more valrito-text=""{{item.EventComment.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 10"" valrito-read-more valrito-text=""{{item.ResourceDetail.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 11"" valrito-read-more valrito-text=""{{item.ResourceDynamicValue.Description}}""></div>
                                                            <div ng-if=""item.DisplayFieldType == 20"" valrito-read-more valrito-text=""{{item.Mapify.Description}}""></div>
                                                        </td>
                                                    </tr>
                                                </tbody>
                                            </table>
                                        </div>
                         ");
            WriteLiteral("               <div class=\"pl-2\">\r\n                                            ");
            
            #line 247 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                       // Pagination for the Selected table, bound to its own
                                       // pagination state and ngTable instance.
                                       Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Display Field")
                                       {
                                           NgModel ="tableControl.table.selected.pagination",
                                           NgTable = "tableControl.table.selected.ngTable"
                                       }));

#line default
#line hidden
            // The no-result panel appears when the filtered count is 0 and picks its message from
            // manager.items.selected.length. A length above 0 means the filter hid every row, and
            // the panel offers a button that clears tableControl.table.selected.filters.filter. A
            // length of exactly 0 means nothing has been selected yet.
            WriteLiteral(@"
                                        </div>
                                    </div>
                                    <div class=""n-no-result ng-hide p-0"" ng-show=""tableControl.table.selected.count == 0"">
                                        <div class=""alert alert-warning text-center"">
                                            <span class=""n-no-result-icon my-1""><i class=""fad fa-fw fa-telescope fa-2x"" style=""--fa-secondary-color: #f39655;--fa-secondary-opacity: 1;""></i></span>
                                            <div ng-show=""manager.items.selected.length>0"">
                                                <h5 class=""alert-heading"">No results match the filter</h5>
                                                <p class=""small"">Modify the filter and retry operation</p>
                                                <hr />
                                                <p class=""mb-0"">
                                                    <button class=""btn btn-light n-filter-");
            WriteLiteral(@"reset"" ng-click=""tableControl.table.selected.filters.filter=''"" title=""Clear"">
                                                        <span class=""n-filter-reset-icon fa-layers fa-fw"">
                                                            <i class=""fas fa-circle"" data-fa-mask=""fad fa-filter"" data-fa-transform=""shrink-3 right-6 down-3""></i>
                                                            <i class=""fad fa-circle-xmark"" data-fa-transform=""shrink-6 right-6 down-3""></i>
                                                        </span>
                                                        Clear the filter to show {{manager.items.selected.length}} fields
                                                    </button>
                                                </p>
                                            </div>
                                            <div ng-show=""manager.items.selected.length==0"">
                                                <h5 class=""alert-heading"">Empty ");
            WriteLiteral(@"selection</h5>
                                                <p class=""small"">
                                                    <span class=""align-baseline"">Add fields from the 
                                                    <button class=""btn btn-primary btn-xs m-0 align-baseline""");
            // The button switches to the All tab by calling tab with the event and the pane
            // selector. The second value's prefix supplies the space, giving tab($event,
            // '#display-fields-all-tab-m1') for ModalId "m1". This selector must match the All
            // pane's id.
            BeginWriteAttribute("ng-click", "\r\n                                                            ng-click=\"", 25984, "\"", 26111, 4);
            WriteAttributeValue("", 26056, "tab($event,", 26056, 11, true);
            WriteAttributeValue(" ", 26067, "\'#display-fields-all-tab-", 26068, 26, true);
            WriteAttributeValue("", 26093, 
#nullable restore
#line 286 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
                                                                                                                Model.ModalId

#line default
#line hidden
#nullable disable
            , 26093, 16, false);
            WriteAttributeValue("", 26109, "\')", 26109, 2, true);
            EndWriteAttribute();
            // The "default" button and its surrounding text are shown unless manager.viewType is
            // 3; the button calls getDefault in the controller scope.
            WriteLiteral(@">
                                                        <i class=""far fa-clipboard-list""></i>
                                                        All
                                                    </button>
                                                    tab</span><span ng-if=""manager.viewType != 3"" class=""align-baseline"">, or add the
                                                    <button class=""btn btn-primary btn-xs m-0 align-baseline""
                                                                ng-click=""getDefault()"">
                                                        <i class=""fad fa-plus-square""></i>
                                                        default
                                                    </button> 
                                                    fields</span>
                                                </p>
                                            </div>
                                        </div>
                        ");
            WriteLiteral("            </div>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                ");
            
            #line 306 "/home/runner/work/ai2/ai2/WebClientCore/Views/Shared/Modals/DisplayFieldsModal.cshtml"
           // The confirm-and-close footer partial is the last thing written inside modal-content,
           // before the content, dialog and modal elements close.
           Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));

#line default
#line hidden
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled from dependency injection when the page is
        /// activated, before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Url supplies the Url.Action calls behind the SearchField links in both tables.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is typed to the page model and provides the PartialAsync and Raw calls used
        /// throughout the body.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Gallerel.WebClientCore.Models.Modals.DisplayFieldsEditModal> Html { get; private set; }
        /// <summary>
        /// One runner per page instance, reused for both script elements. It initialises and
        /// processes the tag helpers gathered in each execution context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
