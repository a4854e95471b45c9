#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor.TagHelpers;
    #nullable restore
    using Gallerel.Libraries.ProductKeysCore;
    
    #line default
    #line hidden
    using Gallerel.WebClientCore;

    #line default
    #line hidden
    #nullable restore
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable disable
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/ViewRawMessageEditor.cshtml")]
    internal sealed class Views_Shared_Parts_ViewRawMessageEditor : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.ViewRawMessageEditorPart>
    #nullable disable
    {
        #pragma warning disable 1998
public override async System.Threading.Tasks.Task ExecuteAsync()
{
WriteLiteral("\r\n\r\n<div class=\"raw-message-container\" ng-controller=\"viewRawMessageEditorController\"");
        BeginWriteAttribute("ng-init", " ng-init=\"", 154, "\"", 233, 5);
        WriteAttributeValue("", 164, "init(", 164, 5, true);
#nullable restore
WriteAttributeValue("", 169, Model.JSManager, 169, 18, false);

WriteAttributeValue("", 187, ",", 187, 1, true);

#line default
#line hidden
#nullable disable
        WriteAttributeValue(" ", 188, Model.ResolveEncoding ? "true" : "false", 189, 43, false);
        WriteAttributeValue("", 232, ")", 232, 1, true);
        EndWriteAttribute();
        WriteLiteral(@">
    <div class=""w-100 h-100 pb-0 px-2 pt-2"" ng-show=""messageLoading.apiState != messageLoading.enumState.None"">
        ");
#nullable restore
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager="messageLoading", ErrorActionNgClick="reloadWithOriginalSettings()", ErrorActionNgShow="canReloadWithOriginalSettings", ErrorActionText="Reload with the original settings"}));

#line default
#line hidden
#nullable disable
        WriteLiteral("\r\n    </div>\r\n");

        WriteLiteral("\t<div class=\"ng-hide raw-message-container-inner\"\r\n\t\t n-split-pane=\"{ horizontalKey: \'gallerel-raw-message-split-horizontal\', minRest: 0.15, panes: [{ ratioKey: \'gallerel-raw-message-split-ratio\', defaultRatio: 0.3, minRatio: 0.15 }, { ratioKey: \'gallerel-raw-message-event2-ratio\', defaultRatio: 0.3, minRatio: 0.15 }] }\"\r\n\t\t n-split-api=\"split\" n-split-collapsed=\"!manager || manager.event2 == null\" n-split-resize=\"onSplitResize(isFinal)\"\r\n\t\t ng-show=\"messageLoading.apiState == messageLoading.enumState.None\">\r\n\t\t<div class=\"n-split-sized resize-content resize-content-1\" ng-class=\"{\'resize-only-this-content\':manager.event2===null}\">\r\n\t\t\t");
#nullable restore
Write(await Html.PartialAsync("Parts/ViewRawMessageEditorControls", new Gallerel.WebClientCore.Models.Parts.ViewRawMessageEditorControlsPart() { ModalId=Model.ModalId + "_1", EventJSManager=Model.JSManager + ".event", EncodingJSManager="encoding", EditorSettingsJSManager="editorSettings" }));

#line default
#line hidden
#nullable disable
        WriteLiteral("    \r\n\t\t\t<div class=\"position-relative\">\r\n\t\t\t\t<textarea");
        BeginWriteAttribute("id", " \r\n\t\t\t\t\tid=\"", 1940, "\"", 1975, 2);
        WriteAttributeValue("", 1952, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 1952, 16, false);
        WriteAttributeValue("", 1968, "Message", 1968, 7, true);
        EndWriteAttribute();
        WriteLiteral(" \r\n\t\t\t\t\tcols=\"20\" rows=\"10\" \r\n\t\t\t\t\tclass=\"form-control\"></textarea>\r\n\t\t\t\t<div class=\"d-flex justify-content-end position-absolute\" \r\n\t\t\t\t\t style=\"bottom:0.25rem; right:0.25rem; pointer-events:none;\">\r\n\t\t\t\t\tLine: {{editorSettings.selectionY}}, Col: {{editorSettings.selectionX}} \r\n\t\t\t\t\t<span ng-show=\"editorSettings.selectionLength>0\" class=\"text-black-50 ml-2\">\r\n\t\t\t\t\t\tSelection: {{editorSettings.selectionLength}}, Lines: {{editorSettings.selectionLines}}\r\n\t\t\t\t\t</span>\r\n\t\t\t\t</div>\r\n\t\t\t</div>\r\n\t\t</div>\r\n\t\t<div class=\"n-split-sized resize-content resize-content-2 ng-hide\" ng-show=\"manager.event2!=null\">\r\n\t\t\t");
#nullable restore
Write(await Html.PartialAsync("Parts/ViewRawMessageEditorControls", new Gallerel.WebClientCore.Models.Parts.ViewRawMessageEditorControlsPart() { ModalId=Model.ModalId + "_2", EventJSManager=Model.JSManager + ".event2", EncodingJSManager="encoding2", EditorSettingsJSManager="editorSettings2" }));

#line default
#line hidden
#nullable disable
        WriteLiteral("\r\n\t\t\t<div class=\"position-relative\">\r\n\t\t\t\t<textarea");
        BeginWriteAttribute("id", " \r\n\t\t\t\t\tid=\"", 2958, "\"", 2994, 2);
        WriteAttributeValue("", 2970, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 2970, 16, false);
        WriteAttributeValue("", 2986, "Message2", 2986, 8, true);
        EndWriteAttribute();
        WriteLiteral(" \r\n\t\t\t\t\tcols=\"20\" rows=\"10\" \r\n\t\t\t\t\tclass=\"form-control\"></textarea>\r\n\t\t\t\t<div class=\"d-flex justify-content-end position-absolute\" \r\n\t\t\t\t\t style=\"bottom:0.25rem; right:0.25rem; pointer-events:none;\">\r\n\t\t\t\t\tLine: {{editorSettings2.selectionY}}, Col: {{editorSettings2.selectionX}} \r\n\t\t\t\t\t<span ng-show=\"editorSettings2.selectionLength>0\" class=\"text-black-50 ml-2\">\r\n\t\t\t\t\t\tSelection: {{editorSettings2.selectionLength}}, Lines: {{editorSettings2.selectionLines}}\r\n\t\t\t\t\t</span>\r\n\t\t\t\t</div>\r\n\t\t\t</div>\r\n\t\t</div>\r\n\t\t<div class=\"n-split-rest resize-content resize-content-3 ng-hide\" ng-show=\"manager.event2!=null\"\r\n\t\t\t\tng-class=\"{\'pre-wrap\':diffSettings.lineWrapping}\">\r\n\t\t\t<div class=\"resize-control-panel\">\r\n\t\t\t\t<div class=\"resize-control-panel-category\">\r\n\t\t\t\t\t");
#nullable restore
Write(await Html.PartialAsync("Parts/_SplitOrientationButton", new Gallerel.WebClientCore.Models.Parts.SplitOrientationButtonPart() { Style=Gallerel.WebClientCore.Models.Parts.SplitOrientationButtonStyle.Link, CssClass="mr-2" }));

#line default
#line hidden
#nullable disable
        WriteLiteral("\r\n\t\t\t\t</div>\r\n\t\t\t\t<div class=\"resize-control-panel-category\">\r\n\t\t\t\t\t");
#nullable restore
Write(await Html.PartialAsync("Parts/Checkboxes/WordWrapCheckboxPart", new Gallerel.WebClientCore.Models.Parts.Checkboxes.WordWrapCheckboxPart() { NgModel="diffSettings.lineWrapping", Id=$"{Model.ModalId}LineWrapping", HideLabelText=true }));

#line default
#line hidden
#nullable disable
        WriteLiteral(@"
				</div>
				<div class=""resize-control-panel-category"">
					<div class=""custom-control custom-radio custom-control-narrow"" 
							title=""Characters - Calculate the diff over each character. Can not be used on large messages (>10kb)."">
						<input type=""radio"" class=""custom-control-input"" 
								ng-disabled=""diffSettings.hideDiffChars""");
        BeginWriteAttribute("id", "\r\n\t\t\t\t\t\t\t\tid=\"", 4687, "\"", 4726, 2);
        WriteAttributeValue("", 4701, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 4701, 16, false);
        WriteAttributeValue("", 4717, "DiffType1", 4717, 9, true);
        EndWriteAttribute();
        BeginWriteAttribute("name", " \r\n\t\t\t\t\t\t\t\tname=\"", 4727, "\"", 4768, 2);
        WriteAttributeValue("", 4744, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 4744, 16, false);
        WriteAttributeValue("", 4760, "DiffType", 4760, 8, true);
        EndWriteAttribute();
        WriteLiteral(@"
								value=""diffChars""
								ng-model=""diffSettings.diffType"">
						<label class=""custom-control-label""");
        BeginWriteAttribute("for", " for=\"", 4882, "\"", 4913, 2);
        WriteAttributeValue("", 4888, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 4888, 16, false);
        WriteAttributeValue("", 4904, "DiffType1", 4904, 9, true);
        EndWriteAttribute();
        WriteLiteral(">\r\n\t\t\t\t\t\t\t<span style=\"margin-left:2px;\"><i class=\"far fa-fw fa-text-width\"></i></span>\r\n\t\t\t\t\t\t</label>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div class=\"custom-control custom-radio custom-control-narrow\" \r\n\t\t\t\t\t\t\ttitle=\"Words - Calculate the diff over each word. Can not be used on large messages (>40kb).\">\r\n\t\t\t\t\t\t<input type=\"radio\" class=\"custom-control-input\" \r\n\t\t\t\t\t\t\t\tng-disabled=\"diffSettings.hideDiffWords\"");
        BeginWriteAttribute("id", "\r\n\t\t\t\t\t\t\t\tid=\"", 5310, "\"", 5349, 2);
        WriteAttributeValue("", 5324, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 5324, 16, false);
        WriteAttributeValue("", 5340, "DiffType2", 5340, 9, true);
        EndWriteAttribute();
        BeginWriteAttribute("name", " \r\n\t\t\t\t\t\t\t\tname=\"", 5350, "\"", 5391, 2);
        WriteAttributeValue("", 5367, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 5367, 16, false);
        WriteAttributeValue("", 5383, "DiffType", 5383, 8, true);
        EndWriteAttribute();
        WriteLiteral(@"
								value=""diffWords""
								ng-model=""diffSettings.diffType"">
						<label class=""custom-control-label""");
        BeginWriteAttribute("for", " for=\"", 5505, "\"", 5536, 2);
        WriteAttributeValue("", 5511, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 5511, 16, false);
        WriteAttributeValue("", 5527, "DiffType2", 5527, 9, true);
        EndWriteAttribute();
        WriteLiteral(@">
							<span style=""margin-left:2px;"">
								<span class=""fa-layers fa-fw"">
									<i class=""far fa-value-absolute""></i>
									<i class=""fas fa-square text-white"" data-fa-transform=""shrink-6""></i>
									<i class=""far fa-text"" data-fa-transform=""shrink-6""></i>
								</span>
							</span>
						</label>
					</div>
					<div class=""custom-control custom-radio custom-control-narrow"" 
							title=""Lines - Calculate the diff over each line"">
						<input type=""radio"" class=""custom-control-input""");
        BeginWriteAttribute("id", " \r\n\t\t\t\t\t\t\t\tid=\"", 6060, "\"", 6100, 2);
        WriteAttributeValue("", 6075, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 6075, 16, false);
        WriteAttributeValue("", 6091, "DiffType3", 6091, 9, true);
        EndWriteAttribute();
        BeginWriteAttribute("name", " \r\n\t\t\t\t\t\t\t\tname=\"", 6101, "\"", 6142, 2);
        WriteAttributeValue("", 6118, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 6118, 16, false);
        WriteAttributeValue("", 6134, "DiffType", 6134, 8, true);
        EndWriteAttribute();
        WriteLiteral(@"
								value=""diffLines""
								ng-model=""diffSettings.diffType"">
						<label class=""custom-control-label""");
        BeginWriteAttribute("for", " for=\"", 6256, "\"", 6287, 2);
        WriteAttributeValue("", 6262, 
#nullable restore
Model.ModalId

#line default
#line hidden
#nullable disable
        , 6262, 16, false);
        WriteAttributeValue("", 6278, "DiffType3", 6278, 9, true);
        EndWriteAttribute();
        WriteLiteral(">\r\n\t\t\t\t\t\t\t<span style=\"margin-left:2px;\"><i class=\"far fa-fw fa-line-height\"></i></span>\r\n\t\t\t\t\t\t</label>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n\t\t\t</div>\r\n\t\t\t<pre class=\"overflow-auto p-2 m-0 w-100 h-100 resize-content-preview\"\r\n\t\t\t\t\tstyle=\"font-size:16px;\"\r\n\t\t\t\t\tng-bind-html=\"diff\"></pre>\r\n\t\t</div>\r\n\t</div>\r\n</div>\r\n");
    }
        #pragma warning restore 1998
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.ViewRawMessageEditorPart> Html { get; private set; }
    }
}
