#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/RepositoryCustomValuesModal.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_RepositoryCustomValuesModal : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardEditModal>
    {
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new Microsoft.AspNetCore.Html.HtmlString("needs-validation card card-body"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-class", new Microsoft.AspNetCore.Html.HtmlString("{'was-validated':!pristine}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            string formId = Model?.ModalId + "Form";
            string valueId = Model?.ModalId + "Value";
            string descriptionId = Model?.ModalId + "Description";
            string webSiteId = Model?.ModalId + "WebSite";
            string fileId = Model?.ModalId + "File";
            string formValueId = formId + "." + valueId;
            WriteLiteral("<!-- MODAL CUSTOM VALUE -->\r\n");
            if (Model != null)
            {
                WriteLiteral("    <div class=\"modal\"");
                BeginWriteAttribute("id", " id=\"", 523, "\"", 542, 1);
                WriteAttributeValue("", 528, Model.ModalId, 528, 14, false);
                EndWriteAttribute();
                WriteLiteral(" ng-controller=\"customValuesModalController\"");
                BeginWriteAttribute("ng-init", " ng-init=\"", 587, "\"", 721, 13);
                WriteAttributeValue("", 597, Model.JSManager, 597, 18, false);
                WriteAttributeValue("", 615, ".modalInit('", 615, 12, true);
                WriteAttributeValue("", 627, formId, 627, 7, false);
                WriteAttributeValue("", 634, "',", 634, 2, true);
                WriteAttributeValue(" ", 636, "'", 637, 2, true);
                WriteAttributeValue("", 638, valueId, 638, 8, false);
                WriteAttributeValue("", 646, "');", 646, 3, true);
                WriteAttributeValue("", 649, Model.JSManager, 649, 18, false);
                WriteAttributeValue("", 667, ".setModal(init('", 667, 16, true);
                WriteAttributeValue("", 683, Model.ModalId, 683, 16, false);
                WriteAttributeValue("", 699, "',", 699, 2, true);
                WriteAttributeValue("", 701, Model.JSManager, 701, 18, false);
                WriteAttributeValue("", 719, "))", 719, 2, true);
                EndWriteAttribute();
                WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" role=\"dialog\"");
                BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 846, "\"", 878, 1);
                WriteAttributeValue("", 864, Model.ModalId, 864, 14, false);
                EndWriteAttribute();
                WriteLiteral(" >\r\n        <div class=\"modal-dialog modal-xl\">\r\n            <div class=\"modal-content\">\r\n                ");
            Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));
                WriteLiteral("\r\n                <div class=\"modal-body\">\r\n                    <div class=\"row col-spacing vertical-hr-right\">\r\n                        <div class=\"col-12 col-lg-6 col-xl-4\">\r\n                            ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "9a014fd7dd34b8ff7d5e4d71253e11868c7b5d1583e972ec883af285375e12889599", async() => {
                    WriteLiteral("\r\n                                <div class=\"form-group\" ng-if=\"manager.valueType.CustomFieldTypeId==2\">\r\n                                    <label");
                    BeginWriteAttribute("for", " for=\"", 1530, "\"", 1543, 1);
                    WriteAttributeValue("", 1536, fileId, 1536, 7, false);
                    EndWriteAttribute();
                    WriteLiteral(">File *</label>\r\n                                    <div ngf-drop-available=\"dropSupported=true\">\r\n                                        <div ng-if=\"dropSupported || hasFlash\">\r\n                                            <div>\r\n                                                <button class=\"btn btn-success w-100\" ngf-select=\"onFileSelect($files)\">\r\n                                                    <i class=\"fa fa-magnifying-glass\"></i> Browse\r\n                                                </button>\r\n                                                <div>\r\n                                                    <div style=\"padding-left:0; margin-top:10px;\" ngf-drop ngf-change=\"onFileSelect($files, $event, $rejectedFiles)\" ngf-drag-over-class=\"dragOverClass($event)\" ng-show=\"dropSupported\" ng-multiple=\"false\" class=\"file-drop-box\">\r\n                                                        <div class=\"small text-black-50\">or drop your file here</div>\r\n                                                    </div>\r\n ");
                    WriteLiteral("                                                   <div ng-show=\"!dropSupported\">HTML5 Drop File is not supported!</div>\r\n                                                </div>\r\n                                            </div>\r\n                                            <div class=\"small text-black-50\">File to upload.</div>\r\n                                            <div class=\"mt-2\">\r\n                                                <b>File information:</b><br />\r\n                                                <div ng-if=\"value.Size > 0 && !manualContentType\">\r\n                                                    <span class=\"small\">\r\n                                                        Size: {{value.Size | formatUnit:{unit:\"B\",numberOfDecimals:1} }}<br />\r\n                                                        Type: {{value.ContentType}}\r\n                                                    </span>\r\n                                                </div>\r\n                                              ");
                    WriteLiteral("  <div ng-if=\"value.Size > 0 && manualContentType\">\r\n                                                    <span class=\"small\">\r\n                                                        Size: <span ng-show=\"value.Size >= 1048576\">{{value.Size/1048576 | number:1}} MB</span><span ng-show=\"value.Size >= 1024 && value.Size < 1048576\">{{value.Size/1024 | number:1}} KB</span><span ng-show=\"value.Size < 1024\">{{value.Size}} B</span><br />\r\n                                                        Type:\r\n                                                    </span>\r\n                                                    <ui-select ng-model=\"value.ContentType\" theme=\"bootstrap\" name=\"SetManualContentType\" input-id=\"SetManualContentType\" ng-required=\"true\">\r\n                                                        <ui-select-match placeholder=\"Select a content type for the file\">{{$select.selected.label}}</ui-select-match>\r\n                                                        <ui-select-choices repeat=\"option.value as option i");
                    WriteLiteral("n manualContentTypes | filter: {label: $select.search}\">{{option.label}}</ui-select-choices>\r\n                                                    </ui-select>\r\n                                                    <div class=\"small text-black-50\">Could not resolve content type, please select manually</div>\r\n                                                </div>\r\n                                                <span ng-if=\"(value.ContentType == null || value.ContentType == '') && value.Size === 0\">\r\n                                                    No file selected!\r\n                                                </span>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n                                    <div ng-if=\"!dropSupported && !hasFlash\">\r\n                                        To upload you need Flash or a HTML5 compatible browser\r\n                                    </div>\r\n                               ");
                    WriteLiteral(" </div>\r\n                                <div class=\"form-group\">\r\n                                    <label");
                    BeginWriteAttribute("for", " for=\"", 5749, "\"", 5763, 1);
                    WriteAttributeValue("", 5755, valueId, 5755, 8, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                                        <span ng-show=\"manager.valueType == null || manager.valueType.CustomFieldTypeId==1\">Value</span>\r\n                                        <span ng-show=\"manager.valueType.CustomFieldTypeId==2\">Filename</span> *\r\n                                    </label>\r\n                                    <input type=\"text\"");
                    BeginWriteAttribute("id", " id=\"", 6119, "\"", 6132, 1);
                    WriteAttributeValue("", 6124, valueId, 6124, 8, false);
                    EndWriteAttribute();
                    BeginWriteAttribute("name", " name=\"", 6133, "\"", 6148, 1);
                    WriteAttributeValue("", 6140, valueId, 6140, 8, false);
                    EndWriteAttribute();
                    WriteLiteral(" ng-model=\"value.Value\" class=\"form-control\" n-unique=\"isUnique(value)\" required ng-focus />\r\n                                    <div class=\"invalid-feedback\"");
                    BeginWriteAttribute("ng-show", " ng-show=\"", 6308, "\"", 6376, 6);
                    WriteAttributeValue("", 6318, formValueId, 6318, 14, false);
                    WriteAttributeValue("", 6332, ".$error.required", 6332, 16, true);
                    WriteAttributeValue(" ", 6348, "&&", 6349, 3, true);
                    WriteAttributeValue(" ", 6351, "!", 6352, 2, true);
                    WriteAttributeValue("", 6353, formValueId, 6353, 14, false);
                    WriteAttributeValue("", 6367, ".$focused", 6367, 9, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                                        <span ng-show=\"manager.valueType == null || manager.valueType.CustomFieldTypeId == 1\">Value</span><span ng-show=\"manager.valueType.CustomFieldTypeId == 2\">Filename</span> is required\r\n                                    </div>\r\n                                    <div class=\"invalid-feedback\"");
                    BeginWriteAttribute("ng-show", " ng-show=\"", 6713, "\"", 6826, 1);
                    WriteAttributeValue("", 6723, new Microsoft.AspNetCore.Mvc.Razor.HelperResult(async(__razor_attribute_value_writer) => {
                        PushWriter(__razor_attribute_value_writer);
                        WriteLiteral(string.Format("!{0}.{1}.$error.required && {0}.{1}.$error.unique", formId, valueId));
                        PopWriter();
                    }), 6723, 103, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                                        <span ng-show=\"manager.valueType == null || manager.valueType.CustomFieldTypeId == 1\">Value must be unique.</span>\r\n                                        <span ng-show=\"manager.valueType.CustomFieldTypeId == 2\">Filename is already in use on another file.</span>\r\n                                    </div>\r\n                                    <div class=\"small text-black-50\"><span ng-show=\"manager.valueType == null || manager.valueType.CustomFieldTypeId == 1\">Value</span><span ng-show=\"manager.valueType.CustomFieldTypeId == 2\">Filename</span> of the Value</div>\r\n                                </div>\r\n                                <div class=\"form-group\">\r\n                                    <label");
                    BeginWriteAttribute("for", " for=\"", 7579, "\"", 7599, 1);
                    WriteAttributeValue("", 7585, descriptionId, 7585, 14, false);
                    EndWriteAttribute();
                    WriteLiteral(">Description</label>\r\n                                    <textarea cols=\"20\" rows=\"2\"");
                    BeginWriteAttribute("id", " id=\"", 7686, "\"", 7705, 1);
                    WriteAttributeValue("", 7691, descriptionId, 7691, 14, false);
                    EndWriteAttribute();
                    BeginWriteAttribute("name", " name=\"", 7706, "\"", 7727, 1);
                    WriteAttributeValue("", 7713, descriptionId, 7713, 14, false);
                    EndWriteAttribute();
                    WriteLiteral(" ng-model=\"value.Description\" class=\"form-control\"></textarea>\r\n                                    <div class=\"small text-black-50\">Description of the Value</div>\r\n                                </div>\r\n                                <div class=\"form-group ng-hide\" ng-show=\"manager.valueType == null || manager.valueType.CustomFieldTypeId == 1\">\r\n                                    <div>\r\n                                        <label");
                    BeginWriteAttribute("for", " for=\"", 8168, "\"", 8184, 1);
                    WriteAttributeValue("", 8174, webSiteId, 8174, 10, false);
                    EndWriteAttribute();
                    WriteLiteral(">Link</label>\r\n                                        <input type=\"text\"");
                    BeginWriteAttribute("id", " id=\"", 8258, "\"", 8275, 1);
                    WriteAttributeValue("", 8263, webSiteId, 8263, 12, false);
                    EndWriteAttribute();
                    BeginWriteAttribute("name", " name=\"", 8276, "\"", 8295, 1);
                    WriteAttributeValue("", 8283, webSiteId, 8283, 12, false);
                    EndWriteAttribute();
                    WriteLiteral(" ng-model=\"value.WebSite\" class=\"form-control\" n-maxlength=\"1024\" n-maxlength-text=\"Link length should be max 1024 characters\" />\r\n                                        <div class=\"small text-black-50\">Could be an address or phone number where to find more information about the Value</div>\r\n                                    </div>\r\n                                </div>\r\n                                <div class=\"d-flex flex-wrap justify-content-end n-flex-gap-2\">\r\n                                    <button ng-show=\"!isEditing\" class=\"btn btn-success ng-hide\" ng-click=\"addClick()\"");
                    BeginWriteAttribute("ng-disabled", " \r\n\t\t\t\t\t\t\t\t\t\t\tng-disabled=\"", 8889, "\"", 9077, 18);
                    WriteAttributeValue("", 8916, "pristine", 8916, 8, true);
                    WriteAttributeValue(" ", 8924, "||", 8925, 3, true);
                    WriteAttributeValue(" ", 8927, formId, 8928, 9, false);
                    WriteAttributeValue("", 8937, ".$invalid", 8937, 9, true);
                    WriteAttributeValue(" ", 8946, "||", 8947, 3, true);
                    WriteAttributeValue(" ", 8949, "(", 8950, 2, true);
                    WriteAttributeValue("\r\n\t\t\t\t\t\t\t\t\t\t\t\t", 8951, "manager.valueType.CustomFieldTypeId", 8965, 49, true);
                    WriteAttributeValue(" ", 9000, "==", 9001, 3, true);
                    WriteAttributeValue(" ", 9003, "2", 9004, 2, true);
                    WriteAttributeValue(" ", 9005, "&&", 9006, 3, true);
                    WriteAttributeValue(" ", 9008, "(value.ContentType", 9009, 19, true);
                    WriteAttributeValue(" ", 9027, "==", 9028, 3, true);
                    WriteAttributeValue(" ", 9030, "null", 9031, 5, true);
                    WriteAttributeValue(" ", 9035, "||", 9036, 3, true);
                    WriteAttributeValue(" ", 9038, "value.ContentType", 9039, 18, true);
                    WriteAttributeValue(" ", 9056, "==", 9057, 3, true);
                    WriteAttributeValue(" ", 9059, "'')", 9060, 4, true);
                    WriteAttributeValue("\r\n\t\t\t\t\t\t\t\t\t\t\t", 9063, ")", 9076, 14, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-plus\"></i> Add\r\n\t\t\t\t\t\t\t\t\t</button>\r\n                                    <button ng-show=\"isEditing\" class=\"btn btn-primary ng-hide\" ng-click=\"cancelUpdateClick()\">\r\n\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-xmark\"></i> Cancel\r\n\t\t\t\t\t\t\t\t\t</button>\r\n                                    <button ng-show=\"isEditing\" class=\"btn btn-success ng-hide\" ng-click=\"updateClick()\"");
                    BeginWriteAttribute("ng-disabled", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-disabled=\"", 9472, "\"", 9659, 18);
                    WriteAttributeValue("", 9498, "pristine", 9498, 8, true);
                    WriteAttributeValue(" ", 9506, "||", 9507, 3, true);
                    WriteAttributeValue(" ", 9509, formId, 9510, 9, false);
                    WriteAttributeValue("", 9519, ".$invalid", 9519, 9, true);
                    WriteAttributeValue(" ", 9528, "||", 9529, 3, true);
                    WriteAttributeValue(" ", 9531, "(", 9532, 2, true);
                    WriteAttributeValue("\r\n\t\t\t\t\t\t\t\t\t\t\t\t", 9533, "manager.valueType.CustomFieldTypeId", 9547, 49, true);
                    WriteAttributeValue(" ", 9582, "==", 9583, 3, true);
                    WriteAttributeValue(" ", 9585, "2", 9586, 2, true);
                    WriteAttributeValue(" ", 9587, "&&", 9588, 3, true);
                    WriteAttributeValue(" ", 9590, "(value.ContentType", 9591, 19, true);
                    WriteAttributeValue(" ", 9609, "==", 9610, 3, true);
                    WriteAttributeValue(" ", 9612, "null", 9613, 5, true);
                    WriteAttributeValue(" ", 9617, "||", 9618, 3, true);
                    WriteAttributeValue(" ", 9620, "value.ContentType", 9621, 18, true);
                    WriteAttributeValue(" ", 9638, "==", 9639, 3, true);
                    WriteAttributeValue(" ", 9641, "'')", 9642, 4, true);
                    WriteAttributeValue("\r\n\t\t\t\t\t\t\t\t\t\t\t", 9645, ")", 9658, 14, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-check\"></i> Update\r\n\t\t\t\t\t\t\t\t\t</button>\r\n                                </div>\r\n                                <div class=\"clearfix\"></div>\r\n                                <div class=\"small text-black-50\" style=\"margin-top:5px;\">\r\n                                    <i>Fields marked with * are mandatory</i>\r\n                                </div>\r\n                            ");
                });
                __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
                __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
                BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "name", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                AddHtmlAttributeValue("", 1265, formId, 1265, 9, false);
                EndAddHtmlAttributeValues(__tagHelperExecutionContext);
                BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "id", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                AddHtmlAttributeValue("", 1280, formId, 1280, 9, false);
                EndAddHtmlAttributeValues(__tagHelperExecutionContext);
                __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
                BeginWriteTagHelperAttribute();
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
                __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n                        </div>\r\n                        <div class=\"col-12 col-lg-6 col-xl-8\">\r\n                            <div ng-class=\"{'bg-secondary':valueIndex==$index,'border-bottom':$index<(manager.items.selected.length-1)}\" class=\"p-2\" \r\n\t\t\t\t\t\t\t\t ng-repeat=\"customValue in manager.items.selected\">\r\n\t\t\t\t\t\t\t\t<div class=\"btn btn-danger btn-xs float-right mt-1 ml-1\" ng-if=\"customValue.IsDeleted\" ng-click=\"hardRemoveClick($index)\">\r\n\t\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-trash-can\"></i> Delete Permanently\r\n\t\t\t\t\t\t\t\t</div>\r\n                                <div class=\"btn-group float-right mt-1\">\r\n\t\t\t\t\t\t\t\t\t<div class=\"btn btn-primary btn-xs\" ng-click=\"editClick($index)\"><i class=\"far fa-fw fa-pen-to-square\"></i> Edit</div>\r\n\t\t\t\t\t\t\t\t\t<div class=\"btn btn-danger btn-xs\" ng-if=\"!customValue.IsDeleted\" ng-click=\"removeClick($index)\"><i class=\"far fa-fw fa-trash-can\"></i></div>\r\n\t\t\t\t\t\t\t\t\t<div class=\"btn btn-success btn-xs\" ng-if=\"customValue.IsDeleted\" ng-click=\"removeClick($index)\"><i class=\"far fa-fw fa-trash-arrow-up");
                WriteLiteral("\"></i> Restore</div>\r\n                                </div>\r\n\r\n                                <div class=\"item-wordwrap item-delete\">\r\n                                    <span class=\"badge badge-danger\" ng-show=\"customValue.IsDeleted\" title=\"This Value is deleted\"><i class=\"far fa-trash-can\"></i> Deleted</span>\r\n                                    <span ng-if=\"customValue.ValueType.CustomFieldTypeId!=2\"><span><i class=\"far fa-fw fa-tag\" title=\"Value\"></i></span> {{customValue.Value}}</span>\r\n                                    <span ng-if=\"customValue.ValueType.CustomFieldTypeId==2\">\r\n                                        <i class=\"far fa-fw fa-file-lines\" title=\"File\" ng-show=\"!isImage(customValue.ContentType)\"></i>\r\n                                        <i class=\"fal fa-fw fa-file-image\" title=\"Image\" ng-show=\"isImage(customValue.ContentType)\"></i>\r\n                                        <a");
                BeginWriteAttribute("href", " href=\"", 12020, "\"", 12092, 2);
                WriteAttributeValue("", 12027, Url.Action("File", "CustomValues"), 12027, 35, false);
                WriteAttributeValue("", 12062, "/{{customValue.CustomValueId}}", 12062, 30, true);
                EndWriteAttribute();
                WriteLiteral(" target=\"_blank\">{{customValue.Value}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                                    </span>\r\n                                    <div ng-if=\"customValue.ValueType.CustomFieldTypeId==2\"");
                BeginWriteAttribute("ng-thumb", " ng-thumb=\"", 12334, "\"", 12472, 13);
                WriteAttributeValue("", 12345, "{", 12345, 1, true);
                WriteAttributeValue(" ", 12346, "url:", 12347, 5, true);
                WriteAttributeValue(" ", 12351, "'", 12352, 2, true);
                WriteAttributeValue("", 12353, Url.Action("File", "CustomValues"), 12353, 35, false);
                WriteAttributeValue("", 12388, "/'", 12388, 2, true);
                WriteAttributeValue(" ", 12390, "+", 12391, 2, true);
                WriteAttributeValue(" ", 12392, "customValue.CustomValueId,", 12393, 27, true);
                WriteAttributeValue(" ", 12419, "contentType:", 12420, 13, true);
                WriteAttributeValue(" ", 12432, "customValue.ContentType", 12433, 24, true);
                WriteAttributeValue(" ", 12456, ",", 12457, 2, true);
                WriteAttributeValue(" ", 12458, "height:", 12459, 8, true);
                WriteAttributeValue(" ", 12466, "150", 12467, 4, true);
                WriteAttributeValue(" ", 12470, "}", 12471, 2, true);
                EndWriteAttribute();
                WriteLiteral(" class=\"custom-value-thumb\">\r\n                                        <a");
                BeginWriteAttribute("href", " href=\"", 12545, "\"", 12617, 2);
                WriteAttributeValue("", 12552, Url.Action("File", "CustomValues"), 12552, 35, false);
                WriteAttributeValue("", 12587, "/{{customValue.CustomValueId}}", 12587, 30, true);
                EndWriteAttribute();
                WriteLiteral(" target=\"_blank\">\r\n                                            <img />\r\n                                        </a>\r\n                                    </div>\r\n                                    <div class=\"small\"><span><i class=\"fal fa-fw fa-quote-right\" title=\"Description\"></i></span> {{customValue.Description}} <span ng-if=\"!(customValue.Description != null && customValue.Description != '')\" class=\"text-black-20\">N/A</span></div>\r\n                                    <div class=\"small\" ng-if=\"customValue.ValueType.CustomFieldTypeId!=2\">\r\n                                        <i class=\"fal fa-fw fa-link\"></i>\r\n                                        <a ng-if=\"customValue.WebSite != null && customValue.WebSite != ''\" href=\"{{customValue.WebSite}}\" target=\"_blank\">{{customValue.WebSite}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                                        <span ng-if=\"!(customValue.WebSite != null && customValue.WebSite != '')\" class=\"text-black-20\">N/A</span>\r\n       ");
                WriteLiteral("                             </div>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
                if (Model.SaveAndClose)
                {
                    Write(await Html.PartialAsync("Modals/Footers/SaveAndCloseFooter"));
                }
                else
                {
                    Write(await Html.PartialAsync("Modals/Footers/ConfirmAndCloseFooter"));
                }
                WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n");
            }
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardEditModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
