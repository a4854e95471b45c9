/*
 * Renders the HTML for a dialog in which a user can browse, search, filter by tag, upload and
 * choose image or file assets. The markup only refers to the state and actions of an AngularJS
 * controller named imagePickerModalController; the scope handles all behaviour. ExecuteAsync
 * writes the page top to bottom in one pass. Literal chunks go out through WriteLiteral, and
 * attributes that depend on the model are built from parts between BeginWriteAttribute and
 * EndWriteAttribute. The only server values read are Model.ModalId, which prefixes every element
 * id so labels, inputs and the tags container can find each other, and Model.JSManager, which
 * names the client object the dialog registers with.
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
#nullable restore
#line 1 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\_Imports.razor"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\_Imports.razor"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\_Imports.razor"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\_ModalNested.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\_ModalNested.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\_ModalNested.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\_ModalNested.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
    // Links this class to the view path it renders, so the Razor view engine can find the compiled
    // page when "/Views/Shared/Modals/ImagePickerModal.cshtml" is requested as a view or partial.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/ImagePickerModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_ImagePickerModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<StandardViewModal>
    #nullable disable
    {
        #line hidden
        /// <summary>
        /// Writes the whole dialog to the page's output in document order. Every opening tag
        /// written here is closed by the final literal, so inserting or removing markup means
        /// keeping the div nesting from the outer modal down to modal-content balanced. The method
        /// awaits only the two partial renders. Because each is written where its await completes,
        /// the header and tags markup land exactly between the surrounding literals.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"


#line default
#line hidden
#nullable disable

        // Opens the outer modal element. Its id attribute follows as a separate dynamic attribute,
        // so this literal stops before the tag's closing bracket.
        WriteLiteral("\r\n<div class=\"modal\"");
#nullable restore
// Begins the id attribute with one value part. With a single value part, Razor drops the whole
// attribute when the value is null or false, so a null ModalId yields a div with no id rather than
// id="".
BeginWriteAttribute("id", " id=\"", 83, "\"", 102, 1);
#nullable restore
// ModalId is written as a non-literal value, so it is HTML-encoded. The same ModalId also prefixes
// the body, file input and form field ids further down, so all of them change together if it
// changes.
WriteAttributeValue("", 88, 
#nullable restore
#line 2 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
Model.ModalId

#line default
#line hidden
#nullable disable
, 88, 14, false);
#nullable restore
// Closes the id attribute's quote. Each BeginWriteAttribute has to be matched by exactly one
// EndWriteAttribute before any further WriteLiteral, or the next literal would be written inside
// the attribute.
EndWriteAttribute();
        // The dialog starts hidden with inline display:none until client code shows it.
        // ng-controller binds this subtree to imagePickerModalController, so every Angular
        // expression below resolves against that controller's scope.
        WriteLiteral(" style=\"display:none;\"\r\n     ng-controller=\"imagePickerModalController\"");
#nullable restore
// Builds ng-init from six parts: JSManager, ".setModal(init('", ModalId, "',", JSManager and
// "));". For example, JSManager "pickerMgr" and ModalId "imgPicker" give
// pickerMgr.setModal(init('imgPicker',pickerMgr));. The dialog thus registers itself with the
// named manager object when Angular links the element.
BeginWriteAttribute("ng-init", "\r\n     ng-init=\"", 174, "\"", 263, 6);
#nullable restore
// First part: the client-side manager object whose setModal method receives the initialised
// dialog.
WriteAttributeValue("", 190, 
#nullable restore
#line 4 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
Model.JSManager

#line default
#line hidden
#nullable disable
, 190, 18, false);
#nullable restore
// Literal part marked true, so it is written without encoding. The quote it opens around ModalId
// is closed by the literal part two steps later.
WriteAttributeValue("", 208, 
#nullable restore
#line 4 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                  ".setModal(init('"

#line default
#line hidden
#nullable disable
, 208, 16, true);
#nullable restore
// ModalId sits inside single quotes in a JavaScript expression. Values containing a single quote
// would change the expression, so this relies on ModalId being a plain identifier-like string.
WriteAttributeValue("", 224, 
#nullable restore
#line 4 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                Model.ModalId

#line default
#line hidden
#nullable disable
, 224, 16, false);
#nullable restore
// Closes the quoted ModalId argument and separates it from the second argument to init.
WriteAttributeValue("", 240, 
#nullable restore
#line 4 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                "',"

#line default
#line hidden
#nullable disable
, 240, 2, true);
#nullable restore
// JSManager is passed a second time, this time as an argument to init, so the initialiser knows
// which manager it belongs to as well as being registered on it.
WriteAttributeValue("", 242, 
#nullable restore
#line 4 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                   Model.JSManager

#line default
#line hidden
#nullable disable
, 242, 18, false);
#nullable restore
// Closes both init( and setModal( and ends the statement. Removing or editing any one of the six
// parts breaks the parenthesis and quote balance of the expression.
WriteAttributeValue("", 260, 
#nullable restore
#line 4 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                                                 "));"

#line default
#line hidden
#nullable disable
, 260, 3, true);
#nullable restore
// Ends ng-init. Razor joins the six parts with no separators because every prefix argument is
// empty.
EndWriteAttribute();
        // The two ng-class keys are mutually exclusive, because one is modal.isMaximized and the
        // other its negation, so exactly one of the fullscreen classes is always applied. tabindex
        // -1 lets script focus the dialog without putting it in the Tab order.
        WriteLiteral("\r\n     ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\"\r\n     tabindex=\"-1\"");
#nullable restore
// aria-labelledby points at an element whose id equals ModalId itself, which is the outer div's
// own id, not a separate title element. It has one value part, so a null ModalId omits it the same
// way as the id above.
BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 386, "\"", 418, 1);
#nullable restore
WriteAttributeValue("", 404, 
#nullable restore
#line 6 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                               Model.ModalId

#line default
#line hidden
#nullable disable
, 404, 14, false);
#nullable restore
// Ends aria-labelledby. The literal that follows closes the outer div's opening tag and opens the
// modal-dialog and modal-content wrappers.
EndWriteAttribute();
        // modal-xl makes the dialog wide enough for the two-panel browse layout and the 320px
        // detail column further down.
        WriteLiteral(">\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 9 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
       // Renders the shared header partial with the same model instance. Its output is written
       // here, before the body, because the await completes before the next WriteLiteral runs.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
        // Opens the body element. p-0 removes padding so the browse and detail panels can run edge
        // to edge.
        WriteLiteral("\r\n            <div class=\"modal-body p-0\"");
#nullable restore
// Two value parts, ModalId and "Body", joined with no separator. ModalId "imgPicker" gives
// id="imgPickerBody". With more than one part, a null ModalId does not drop the attribute; it just
// leaves "Body".
BeginWriteAttribute("id", " id=\"", 616, "\"", 641, 2);
#nullable restore
WriteAttributeValue("", 621, 
#nullable restore
#line 10 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
Model.ModalId

#line default
#line hidden
#nullable disable
, 621, 16, false);
#nullable restore
// Literal suffix, written unencoded.
WriteAttributeValue("", 637, "Body", 637, 4, true);
#nullable restore
EndWriteAttribute();
        // The upload sub-form and the browse layout are both controlled by upload.visible. This
        // block shows when it is true and the browse layout when it is false, so only one is on
        // screen at a time. The drop zone uses plain DOM ondragover, ondragleave and ondrop
        // handlers, not Angular directives. Each handler reaches the scope through
        // angular.element(this).scope() and passes the native event, which lets the scope handler
        // cancel the browser's default file-open behaviour. The format and 10 MB notes are display
        // text only; nothing in this markup checks them.
        WriteLiteral(">\r\n                <!-- INLINE UPLOAD SUB-FORM -->\r\n                <div ng-show=\"upload.visible\" class=\"p-3\" style=\"min-height: 400px;\">\r\n                    <div class=\"card\">\r\n                        <div class=\"card-header d-flex align-items-center\">\r\n                            <h5 class=\"mb-0 flex-fill\">\r\n                                <i class=\"far fa-upload fa-fw mr-1\"></i>\r\n                                <span ng-show=\"isImageMode\">Upload New Image</span>\r\n                                <span ng-show=\"isFileMode\">Upload New File</span>\r\n                            </h5>\r\n                            <button type=\"button\" class=\"btn btn-sm btn-primary\" ng-click=\"hideUploadForm()\" ng-disabled=\"upload.isSubmitting\">\r\n                                <i class=\"fas fa-times mr-1\"></i> Back to gallery\r\n                            </button>\r\n                        </div>\r\n                        <div class=\"card-body\">\r\n                            <div class=\"row\">\r\n                                <div cl" +
        "ass=\"col-lg-5 mb-3 mb-lg-0\">\r\n                                    <!-- Drop zone -->\r\n                                    <div class=\"border rounded p-4 text-center mb-3\"\r\n                                         ng-class=\"{\'border-primary bg-light\': upload.isDragOver, \'border-dashed\': !upload.isDragOver}\"\r\n                                         ondragover=\"angular.element(this).scope().onUploadDragOver(event)\"\r\n                                         ondragleave=\"angular.element(this).scope().onUploadDragLeave(event)\"\r\n                                         ondrop=\"angular.element(this).scope().onUploadDrop(event)\"\r\n                                         data-testid=\"asset-picker-upload-dropzone\">\r\n                                        <div ng-show=\"!upload.previewUrl && !upload.file\">\r\n                                            <i class=\"far fa-cloud-upload fa-3x text-muted mb-2\"></i>\r\n                                            <p class=\"text-muted mb-1\" ng-show=\"isImageMode\">Drag and drop an ima" +
        "ge here, or</p>\r\n                                            <p class=\"text-muted mb-1\" ng-show=\"isFileMode\">Drag and drop a file here, or</p>\r\n                                            <button type=\"button\" class=\"btn btn-primary btn-sm\" ng-click=\"triggerUploadFileInput()\">\r\n                                                <i class=\"far fa-folder-open mr-1\"></i> Browse\r\n                                            </button>\r\n                                            <p class=\"text-muted small mt-2 mb-0\" ng-show=\"isImageMode\">PNG, JPEG, GIF, WebP, SVG — max 10 MB</p>\r\n                                            <p class=\"text-muted small mt-2 mb-0\" ng-show=\"isFileMode\">Any allowed file type — max 10 MB</p>\r\n                                        </div>\r\n                                        <!-- Image preview (image mode) -->\r\n                                        <div ng-show=\"isImageMode && upload.previewUrl\">\r\n                                            <img ng-src=\"{{upload.previewUrl}}\" style=\"max");
        // The empty-state prompt shows only when there is neither a preview URL nor a file. The
        // image preview shows when isImageMode and upload.previewUrl are both set, and the
        // dimensions span appears only once upload.detectedWidth is truthy.
        WriteLiteral("-width: 100%; max-height: 200px; object-fit: contain;\" alt=\"Upload preview\" />\r\n                                            <p class=\"small text-muted mt-2 mb-0\">\r\n                                                <span ng-show=\"upload.detectedWidth\">{{upload.detectedWidth}} × {{upload.detectedHeight}}px — </span>\r\n                                                {{formatFileSize(upload.detectedSize)}}\r\n                                            </p>\r\n                                            <button type=\"button\" class=\"btn btn-secondary btn-sm mt-1\" ng-click=\"triggerUploadFileInput()\">\r\n                                                <i class=\"far fa-sync mr-1\"></i> Change file\r\n                                            </button>\r\n                                        </div>\r\n                                        <!-- File info (file mode) -->\r\n                                        <div ng-show=\"isFileMode && upload.file\">\r\n                                            <i class=\"far {{getFileTypeIcon(");
        // In file mode the drop zone shows an icon chosen by getFileTypeIcon from
        // upload.detectedType, plus the name, type label and formatted size, instead of a picture.
        // The literal stops at the file input so its id can be added dynamically.
        WriteLiteral("upload.detectedType)}} fa-3x text-muted mb-2\"></i>\r\n                                            <p class=\"small text-muted mt-2 mb-0\">\r\n                                                {{upload.file.name}} — {{getFileTypeLabel(upload.detectedType)}} ({{formatFileSize(upload.detectedSize)}})\r\n                                            </p>\r\n                                            <button type=\"button\" class=\"btn btn-secondary btn-sm mt-1\" ng-click=\"triggerUploadFileInput()\">\r\n                                                <i class=\"far fa-sync mr-1\"></i> Change file\r\n                                            </button>\r\n                                        </div>\r\n                                    </div>\r\n                                    <input type=\"file\"");
#nullable restore
// Two-part id: ModalId plus "UploadFileInput", for example "imgPickerUploadFileInput". The suffix
// keeps the input distinct from the other ids built from the same ModalId, and distinct ModalIds
// keep several pickers on one page apart.
BeginWriteAttribute("id", " id=\"", 5517, "\"", 5553, 2);
#nullable restore
// Non-literal, HTML-encoded prefix shared with every other element id in this dialog.
WriteAttributeValue("", 5522, 
#nullable restore
#line 65 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                Model.ModalId

#line default
#line hidden
#nullable disable
, 5522, 16, false);
#nullable restore
// Fixed suffix that identifies the hidden file input.
WriteAttributeValue("", 5538, "UploadFileInput", 5538, 15, true);
#nullable restore
// Ends the file input's id. The input itself stays hidden with d-none; the Browse and Change file
// buttons call triggerUploadFileInput instead.
EndWriteAttribute();
        // In image mode, accept limits the browser dialog to five image MIME types. In file mode
        // the expression yields undefined, and AngularJS then leaves the attribute off entirely,
        // so any file type can be picked. onchange passes the input element itself to
        // onUploadFileSelected, which gives the scope access to its files list.
        WriteLiteral(" class=\"d-none\"\r\n                                           ng-attr-accept=\"{{isImageMode ? \'image/png,image/jpeg,image/gif,image/webp,image/svg+xml\' : undefined}}\"\r\n                                           onchange=\"angular.element(this).scope().onUploadFileSelected(this)\" />\r\n                                    <div ng-show=\"upload.dropZoneError\" class=\"alert alert-danger\" role=\"alert\">\r\n                                        <i class=\"far fa-exclamation-triangle mr-1\"></i> {{upload.dropZoneError}}\r\n                                    </div>\r\n                                </div>\r\n                                <div class=\"col-lg-7\">\r\n                                    <div class=\"image-picker-upload-grid\">\r\n                                        <div class=\"form-group\">\r\n                                            <label");
#nullable restore
// The label's for value is built from the same two parts as the title input's id just below,
// ModalId plus "UploadTitle". Changing one without the other breaks the label's association with
// the input.
BeginWriteAttribute("for", " for=\"", 6396, "\"", 6429, 2);
#nullable restore
// Same ModalId prefix as the matching input.
WriteAttributeValue("", 6402, 
#nullable restore
#line 73 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                         Model.ModalId

#line default
#line hidden
#nullable disable
, 6402, 16, false);
#nullable restore
// Suffix identifying the title field.
WriteAttributeValue("", 6418, "UploadTitle", 6418, 11, true);
#nullable restore
// Ends the label's for attribute.
EndWriteAttribute();
        // Title is marked required and capped at 256 characters by maxlength. The tooltip text
        // states the same limit.
        WriteLiteral(">Title <span class=\"text-danger\">*</span><span class=\"image-picker-tip\" data-tooltip=\"Required. Max 256 characters. The human-readable display name.\"><i class=\"far fa-info-circle\" aria-hidden=\"true\"></i></span></label>\r\n                                            <input type=\"text\" class=\"form-control\"");
#nullable restore
// Input id matching the label above, for example "imgPickerUploadTitle".
BeginWriteAttribute("id", " id=\"", 6733, "\"", 6765, 2);
#nullable restore
WriteAttributeValue("", 6738, 
#nullable restore
#line 74 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                   Model.ModalId

#line default
#line hidden
#nullable disable
, 6738, 16, false);
#nullable restore
// Must stay equal to the label's "UploadTitle" suffix.
WriteAttributeValue("", 6754, "UploadTitle", 6754, 11, true);
#nullable restore
// Ends the title input's id.
EndWriteAttribute();
        // The title binds to upload.title and is disabled while upload.isSubmitting, so the form
        // cannot be edited mid-upload. The required attribute is not what gates the submit button;
        // that button checks only the file, upload.nameError and the submitting flag.
        WriteLiteral("\r\n                                                   ng-model=\"upload.title\" placeholder=\"Human-readable title\"\r\n                                                   ng-disabled=\"upload.isSubmitting\"\r\n                                                   maxlength=\"256\"\r\n                                                   required\r\n                                                   title=\"Required. Max 256 characters.\"\r\n                                                   data-testid=\"asset-picker-upload-title\" />\r\n                                            <small class=\"form-text text-muted\">The title displayed in the library and picker. Shown instead of the slug when available.</small>\r\n                                        </div>\r\n                                        <div class=\"form-group form-group--full\">\r\n                                            <label");
#nullable restore
// Label for the slug input. The id suffix is "UploadName" because the value binds to upload.name.
BeginWriteAttribute("for", " for=\"", 7638, "\"", 7670, 2);
#nullable restore
WriteAttributeValue("", 7644, 
#nullable restore
#line 83 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                         Model.ModalId

#line default
#line hidden
#nullable disable
, 7644, 16, false);
#nullable restore
// Suffix that must match the slug input's id.
WriteAttributeValue("", 7660, "UploadName", 7660, 10, true);
#nullable restore
// Ends the slug label's for attribute.
EndWriteAttribute();
        // Slug is optional and also capped at 256 characters.
        WriteLiteral(">Slug <span class=\"text-muted font-weight-normal\">(auto-generated if blank)</span><span class=\"image-picker-tip\" data-tooltip=\"Optional. Max 256 characters. Auto-generated from title if left blank.\"><i class=\"far fa-info-circle\" aria-hidden=\"true\"></i></span></label>\r\n                                            <input type=\"text\" class=\"form-control\"");
#nullable restore
// Slug input id, for example "imgPickerUploadName".
BeginWriteAttribute("id", " id=\"", 8023, "\"", 8054, 2);
#nullable restore
WriteAttributeValue("", 8028, 
#nullable restore
#line 84 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                  Model.ModalId

#line default
#line hidden
#nullable disable
, 8028, 16, false);
#nullable restore
// Same "UploadName" suffix as its label.
WriteAttributeValue("", 8044, "UploadName", 8044, 10, true);
#nullable restore
// Ends the slug input's id.
EndWriteAttribute();
        // The placeholder switches with the mode. Any text in upload.nameError appears under the
        // field and also disables the Upload button. The help text interpolates {{upload.name}}
        // live as the user types; the single-brace part before it is plain text because Angular
        // interpolates only double braces. The alt text group that follows uses ng-show, so it
        // stays in the DOM in file mode and is only hidden.
        WriteLiteral("\r\n                                                   ng-model=\"upload.name\" ng-attr-placeholder=\"{{isImageMode ? \'my-image-name\' : \'my-file-name\'}}\"\r\n                                                   ng-disabled=\"upload.isSubmitting\"\r\n                                                   maxlength=\"256\"\r\n                                                   title=\"Optional. Max 256 characters. Auto-generated from title if left blank. Lowercase letters, numbers, and hyphens only.\"\r\n                                                   data-testid=\"asset-picker-upload-name\" />\r\n                                            <div ng-show=\"upload.nameError\" class=\"text-danger small mt-1\">{{upload.nameError}}</div>\r\n                                            <small class=\"form-text text-muted\">URL-safe identifier for references like <code>{ndi}/{{upload.name}}</code>. Leave blank to auto-generate from the title.</small>\r\n                                        </div>\r\n                                        <div class=\"form" +
        "-group\" ng-show=\"isImageMode\">\r\n                                            <label");
#nullable restore
// Label for the alt text input, suffix "UploadAltText".
BeginWriteAttribute("for", " for=\"", 9161, "\"", 9196, 2);
#nullable restore
WriteAttributeValue("", 9167, 
#nullable restore
#line 91 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                         Model.ModalId

#line default
#line hidden
#nullable disable
, 9167, 16, false);
#nullable restore
// Suffix shared with the alt text input's id.
WriteAttributeValue("", 9183, "UploadAltText", 9183, 13, true);
#nullable restore
// Ends the alt text label's for attribute.
EndWriteAttribute();
        // Alt text is optional with a 512-character limit, as the tooltip states.
        WriteLiteral(">Alt Text <span class=\"text-muted font-weight-normal\">(optional)</span><span class=\"image-picker-tip\" data-tooltip=\"Optional. Max 512 characters. Accessibility text.\"><i class=\"far fa-info-circle\" aria-hidden=\"true\"></i></span></label>\r\n                                            <input type=\"text\" class=\"form-control\"");
#nullable restore
// Alt text input id, for example "imgPickerUploadAltText".
BeginWriteAttribute("id", " id=\"", 9517, "\"", 9551, 2);
#nullable restore
WriteAttributeValue("", 9522, 
#nullable restore
#line 92 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                 Model.ModalId

#line default
#line hidden
#nullable disable
, 9522, 16, false);
#nullable restore
// Must match the label's suffix.
WriteAttributeValue("", 9538, "UploadAltText", 9538, 13, true);
#nullable restore
// Ends the alt text input's id.
EndWriteAttribute();
        // Binds to upload.altText with maxlength 512. It is disabled while an upload is
        // submitting, like every other upload field.
        WriteLiteral("\r\n                                                   ng-model=\"upload.altText\" placeholder=\"Accessibility description\"\r\n                                                   ng-disabled=\"upload.isSubmitting\"\r\n                                                   maxlength=\"512\"\r\n                                                   title=\"Optional. Max 512 characters.\" />\r\n                                            <small class=\"form-text text-muted\">Alternative text for screen readers. Describe the image content for users who cannot see it.</small>\r\n                                        </div>\r\n                                        <div class=\"form-group form-group--full\">\r\n                                            <label");
#nullable restore
// Label for the description textarea, suffix "UploadDescription".
BeginWriteAttribute("for", " for=\"", 10282, "\"", 10321, 2);
#nullable restore
WriteAttributeValue("", 10288, 
#nullable restore
#line 100 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                         Model.ModalId

#line default
#line hidden
#nullable disable
, 10288, 16, false);
#nullable restore
// Suffix matching the textarea id.
WriteAttributeValue("", 10304, "UploadDescription", 10304, 17, true);
#nullable restore
// Ends the description label's for attribute.
EndWriteAttribute();
        // Unlike the text inputs, the description textarea has no maxlength, so its length is not
        // limited in the browser.
        WriteLiteral(">Description <span class=\"text-muted font-weight-normal\">(optional)</span><span class=\"image-picker-tip\" data-tooltip=\"Optional internal note.\"><i class=\"far fa-info-circle\" aria-hidden=\"true\"></i></span></label>\r\n                                            <textarea class=\"form-control\"");
#nullable restore
// Textarea id, for example "imgPickerUploadDescription".
BeginWriteAttribute("id", " id=\"", 10610, "\"", 10648, 2);
#nullable restore
WriteAttributeValue("", 10615, 
#nullable restore
#line 101 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                 Model.ModalId

#line default
#line hidden
#nullable disable
, 10615, 16, false);
#nullable restore
// Same suffix as its label.
WriteAttributeValue("", 10631, "UploadDescription", 10631, 17, true);
#nullable restore
// Ends the textarea's id.
EndWriteAttribute();
        // Binds to upload.description. The two help lines are alternatives chosen by isImageMode
        // and isFileMode, which name the Image or File Library panel.
        WriteLiteral(" rows=\"2\"\r\n                                                      ng-model=\"upload.description\" placeholder=\"Description\"\r\n                                                      ng-disabled=\"upload.isSubmitting\"\r\n                                                      title=\"Optional internal note.\"></textarea>\r\n                                            <small class=\"form-text text-muted\" ng-show=\"isImageMode\">Internal description visible in the Image Library detail panel.</small>\r\n                                            <small class=\"form-text text-muted\" ng-show=\"isFileMode\">Internal description visible in the File Library detail panel.</small>\r\n                                        </div>\r\n                                        <div class=\"form-group\">\r\n                                            <label");
#nullable restore
BeginWriteAttribute("for", " for=\"", 11471, "\"", 11508, 2);
#nullable restore
WriteAttributeValue("", 11477, 
#nullable restore
#line 108 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                         Model.ModalId

#line default
#line hidden
#nullable disable
, 11477, 16, false);
#nullable restore
WriteAttributeValue("", 11493, "UploadCopyright", 11493, 15, true);
#nullable restore
EndWriteAttribute();
        WriteLiteral(">Copyright <span class=\"text-muted font-weight-normal\">(optional)</span><span class=\"image-picker-tip\" data-tooltip=\"Optional. Max 512 characters.\"><i class=\"far fa-info-circle\" aria-hidden=\"true\"></i></span></label>\r\n                                            <input type=\"text\" class=\"form-control\"");
#nullable restore
BeginWriteAttribute("id", " id=\"", 11810, "\"", 11846, 2);
#nullable restore
WriteAttributeValue("", 11815, 
#nullable restore
#line 109 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                  Model.ModalId

#line default
#line hidden
#nullable disable
, 11815, 16, false);
#nullable restore
// Must match the label's suffix.
WriteAttributeValue("", 11831, "UploadCopyright", 11831, 15, true);
#nullable restore
EndWriteAttribute();
        WriteLiteral("\r\n                                                   ng-model=\"upload.copyrightText\" placeholder=\"Optional copyright text\"\r\n                                                   ng-disabled=\"upload.isSubmitting\"\r\n                                                   maxlength=\"512\"\r\n                                                   title=\"Optional. Max 512 characters.\" />\r\n                                        </div>\r\n                                        <div class=\"form-group\">\r\n                                            <label");
#nullable restore
BeginWriteAttribute("for", " for=\"", 12382, "\"", 12422, 2);
#nullable restore
WriteAttributeValue("", 12388, 
#nullable restore
#line 116 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                         Model.ModalId

#line default
#line hidden
#nullable disable
, 12388, 16, false);
#nullable restore
// Suffix matching the URL input.
WriteAttributeValue("", 12404, "UploadCopyrightUrl", 12404, 18, true);
#nullable restore
EndWriteAttribute();
        // The URL field allows up to 1024 characters, the largest limit in this form.
        WriteLiteral(">Copyright Link <span class=\"text-muted font-weight-normal\">(optional)</span><span class=\"image-picker-tip\" data-tooltip=\"Optional URL. Max 1024 characters.\"><i class=\"far fa-info-circle\" aria-hidden=\"true\"></i></span></label>\r\n                                            <input type=\"url\" class=\"form-control\"");
#nullable restore
// URL input id, for example "imgPickerUploadCopyrightUrl".
BeginWriteAttribute("id", " id=\"", 12733, "\"", 12772, 2);
#nullable restore
WriteAttributeValue("", 12738, 
#nullable restore
#line 117 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                Model.ModalId

#line default
#line hidden
#nullable disable
, 12738, 16, false);
#nullable restore
// Same suffix as its label.
WriteAttributeValue("", 12754, "UploadCopyrightUrl", 12754, 18, true);
#nullable restore
// Ends the URL input's id.
EndWriteAttribute();
        WriteLiteral("\r\n                                                   ng-model=\"upload.copyrightUrl\" placeholder=\"Optional copyright URL\"\r\n                                                   ng-disabled=\"upload.isSubmitting\"\r\n                                                   maxlength=\"1024\"\r\n                                                   title=\"Optional URL. Max 1024 characters.\" />\r\n                                        </div>\r\n                                        <div class=\"form-group form-group--full\"");
#nullable restore
// Gives the tags form group its own id, ModalId plus "UploadTagsGroup". The tags partial below is
// told to attach to this exact element through a selector.
BeginWriteAttribute("id", " id=\"", 13276, "\"", 13312, 2);
#nullable restore
// Same ModalId prefix that the AppendToParent selector is built from.
WriteAttributeValue("", 13281, 
#nullable restore
#line 121 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                    Model.ModalId

#line default
#line hidden
#nullable disable
, 13281, 16, false);
#nullable restore
// This suffix must match the "UploadTagsGroup" text in AppendToParent; otherwise the selector
// "#...UploadTagsGroup" finds nothing.
WriteAttributeValue("", 13297, "UploadTagsGroup", 13297, 15, true);
#nullable restore
// Ends the tags group's id.
EndWriteAttribute();
        // Opens the space where the tags partial's output is placed, inside the group element it
        // references.
        WriteLiteral(">\r\n                                            ");
#nullable restore
#line 122 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                       // Builds a new TagsPart for each render and awaits the
                                       // shared tags partial. Chosen tags bind to upload.tags
                                       // through the client object uploadSelectDirectorTags. With
                                       // ModalId "imgPicker", Id becomes "imgPickerUploadTags" and
                                       // AppendToParent "#imgPickerUploadTagsGroup", which is the
                                       // id of the wrapper written just above.
                                       Write(await Html.PartialAsync("Parts/Tags", new TagsPart()
                        {
                            DisplayName = "Asset",
                            NgModel = "upload.tags",
                            JSManager = "uploadSelectDirectorTags",
                            Id = Model.ModalId + "UploadTags",
                            AppendToParent = "#" + Model.ModalId + "UploadTagsGroup"
                        }));

#line default
#line hidden
#nullable disable
        // Upload is enabled only when a file is chosen, upload.nameError is empty and no
        // submission is running. While submitting, the spinner label replaces the normal label,
        // because both spans test the same flag.
        WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n                            <div class=\"mt-3 d-flex justify-content-end\">\r\n                                <button type=\"button\" class=\"btn btn-success mr-2\"\r\n                                        data-testid=\"asset-picker-upload-submit\"\r\n                                        ng-disabled=\"!upload.file || upload.nameError || upload.isSubmitting\"\r\n                                        ng-click=\"submitUpload()\">\r\n                                    <span ng-show=\"upload.isSubmitting\">\r\n                                        <span class=\"spinner-border spinner-border-sm mr-1\" role=\"status\" aria-hidden=\"true\"></span>\r\n                                        Uploading…\r\n                                    </span>\r\n                                    <span ng-show=\"!upload.isSubmitting\">\r\n                                        <i class=\"far ");
        // Cancel calls hideUploadForm like the header's back button, and both are disabled during
        // submission. The main layout that follows shows only when upload.visible is false, so it
        // and the upload form replace each other. Its max-height of calc(100vh - 200px) keeps the
        // scrolling grid inside the viewport.
        WriteLiteral(@"fa-upload mr-1""></i> Upload
                                    </span>
                                </button>
                                <button type=""button"" class=""btn btn-secondary"" ng-click=""hideUploadForm()"" ng-disabled=""upload.isSubmitting"">
                                    Cancel
                                </button>
                            </div>
                        </div>
                    </div>
                </div>

                <!-- MAIN TWO-PANEL LAYOUT -->
                <div ng-show=""!upload.visible"" class=""d-flex"" style=""min-height: 400px; max-height: calc(100vh - 200px);"">
                    <!-- LEFT PANEL: Search, Filters, Asset Grid -->
                    <div class=""image-picker-browse flex-fill d-flex flex-column"" style=""overflow: hidden; min-width: 0;"">
                        <!-- Search & Filter Bar -->
                        <div class=""p-3 border-bottom"">
                            <div class=""d-flex align-items-center"">
        ");
        // ng-change fires only on user input. The clear button therefore sets filters.search to ''
        // and then calls onSearchChange itself, or clearing would not reload the results. The
        // clear button exists only while there is search text, because of ng-if.
        WriteLiteral(@"                        <div class=""input-group flex-fill mr-2"">
                                    <div class=""input-group-prepend"">
                                        <span class=""input-group-text""><i class=""far fa-search""></i></span>
                                    </div>
                                    <input type=""text"" class=""form-control""
                                           ng-attr-placeholder=""{{isImageMode ? 'Search images by name, title, description, alt text...' : 'Search files by name, title, description...'}}""
                                           ng-model=""filters.search""
                                           ng-change=""onSearchChange()""
                                           data-testid=""asset-picker-search"" />
                                    <div class=""input-group-append"" ng-if=""filters.search"">
                                        <button class=""btn btn-secondary"" ng-click=""filters.search = ''; onSearchChange();"">
                                            <i class=""far fa-times""></i>
        ");
        // Upload New opens the upload sub-form. The tag filter is a multi-select on
        // filters.selectedTags, and both on-select and on-remove call onTagFilterChanged, so
        // adding or removing a tag refilters the list.
        WriteLiteral(@"                                </button>
                                    </div>
                                </div>
                                <button type=""button"" class=""btn btn-success btn-sm text-nowrap""
                                        ng-click=""showUploadForm()""
                                        data-testid=""asset-picker-upload-btn"">
                                    <i class=""far fa-plus mr-1""></i> Upload New
                                </button>
                            </div>
                            <!-- Tag Filters -->
                            <div class=""mt-2"">
                                <ui-select multiple ng-model=""filters.selectedTags"" theme=""bootstrap"" spinner-enabled=""true"" spinner-class=""far fa-spin fa-code-commit ui-select-spin"" on-select=""onTagFilterChanged()"" on-remove=""onTagFilterChanged()"">
                                    <ui-select-match placeholder=""Filter by tag..."" ");
        // Tag choices come from selectDirectorArticleTags.values, keyed by ArticleTagId. Typing
        // triggers load($select) after a 200 ms delay, and scrolling to the end calls loadMore for
        // the next batch. The highlightHtmlSafe filter marks the typed text in each name.
        WriteLiteral(@"allow-clear=""true"">{{$item.Name}}</ui-select-match>
                                    <ui-select-choices repeat=""item in selectDirectorArticleTags.values track by item.ArticleTagId"" refresh=""selectDirectorArticleTags.load($select)"" refresh-delay=""200"" data-when-scrolled=""selectDirectorArticleTags.loadMore()"">
                                        <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.ArticleTagId}}</sup></div>
                                        <div>
                                            <span ng-bind-html=""item.Name | highlightHtmlSafe: $select.search"" ng-attr-title=""{{item.Description}}"" class=""ui-select-longwords""></span>
                                        </div>
                                    </ui-select-choices>
                                    <ui-select-no-choice class=""d-none"">
                                        Could not find any Tags <span ng-show=""$select.search!=''"">like</span> <span cl");
        // The no-choice message carries d-none, so it stays hidden even when nothing matches. The
        // loading block and the empty block use ng-if on isLoading and images.length, so at most
        // one of them exists at a time.
        WriteLiteral(@"ass=""ui-select-highlight"">{{$select.search}}</span>
                                    </ui-select-no-choice>
                                </ui-select>
                            </div>
                        </div>

                        <!-- Loading State -->
                        <div class=""text-center p-5"" ng-if=""isLoading"">
                            <div class=""spinner-border text-muted"" role=""status"" style=""width:2rem; height:2rem;"">
                                <span class=""sr-only"">Loading...</span>
                            </div>
                            <p class=""text-muted mt-2"" ng-show=""isImageMode"">Loading images...</p>
                            <p class=""text-muted mt-2"" ng-show=""isFileMode"">Loading files...</p>
                        </div>

                        <!-- Empty State -->
                        <div class=""text-center p-5"" ng-if=""!isLoading && images.length === 0"">
                            <i ng-class=""isImageMode ? 'far fa-images fa-3");
        // The messages are picked by two tests. Filters count as active when there is search text
        // or at least one selected tag. For example, search '' with selectedTags [] in image mode
        // shows "No images in the library yet." and the first-upload button. These length checks
        // expect filters.selectedTags to be an array. Angular expressions turn a missing array's
        // length into undefined, and then neither pair of messages matches.
        WriteLiteral(@"x text-muted mb-3' : 'far fa-folder-open fa-3x text-muted mb-3'""></i>
                            <p class=""text-muted"" ng-if=""(filters.search || filters.selectedTags.length > 0) && isImageMode"">No images match your search criteria.</p>
                            <p class=""text-muted"" ng-if=""(filters.search || filters.selectedTags.length > 0) && isFileMode"">No files match your search criteria.</p>
                            <p class=""text-muted"" ng-if=""!filters.search && filters.selectedTags.length === 0 && isImageMode"">No images in the library yet.</p>
                            <p class=""text-muted"" ng-if=""!filters.search && filters.selectedTags.length === 0 && isFileMode"">No files in the library yet.</p>
                                <button type=""button"" class=""btn btn-primary btn-sm mt-2""
                                    ng-if=""!filters.search && filters.selectedTags.length === 0""
                                    ng-click=""showUploadForm()"">
                                <i class=""fa");
        // Thumbnails repeat over images tracked by SharedAssetId. AngularJS's ngRepeat throws a
        // duplicates error if two items share an id, so the list has to be unique by that key.
        // isSelected drives the highlight classes, and a click calls selectImage.
        WriteLiteral(@"r fa-upload mr-1""></i>
                                <span ng-show=""isImageMode"">Upload your first image</span>
                                <span ng-show=""isFileMode"">Upload your first file</span>
                            </button>
                        </div>

                        <!-- Asset Grid (Image Mode: thumbnails) -->
                        <div class=""p-3"" style=""overflow-y: auto; flex: 1;"" ng-if=""!isLoading && images.length > 0 && isImageMode"">
                            <div class=""d-flex flex-wrap"">
                                <div ng-repeat=""image in images track by image.SharedAssetId""
                                     class=""text-center p-1 m-1 rounded cursor-pointer image-picker-item""
                                     ng-class=""{'border border-primary bg-light image-picker-item-selected': isSelected(image)}""
                                     ng-click=""selectImage(image)""
                                     style=""width: 100px; height: 120px; cursor: p");
        WriteLiteral(@"ointer; overflow: hidden;""
                                     title=""{{image.Title || image.Name}}""
                                     data-testid=""asset-picker-thumb-{{image.SharedAssetId}}"">
                                    <img ng-src=""{{getImageUrl(image)}}""
                                         alt=""{{image.AltText || image.Name}}""
                                         style=""width: 90px; height: 90px; object-fit: contain;"" />
                                    <div class=""small text-truncate mt-1"" style=""font-size: 0.7em;"">
                                        {{image.Title || image.Name}}
                                        <i class=""far fa-copyright text-muted"" title=""{{image.CopyrightText}}"" ng-show=""image.CopyrightText""></i>
                                    </div>
                                </div>
                            </div>
                            <!-- Pagination -->
                            <div class=""d-flex justify-content-center align-item");
        // Previous and Next show only when pageCount() is above 1. Previous is disabled on page 1
        // and Next whenever hasNextPage() is false. The count pluralises by totalImages: 1 gives
        // "1 image", 47 on page 2 of 5 gives "Page 2 of 5 · 47 images", and file mode says "file"
        // or "files".
        WriteLiteral(@"s-center mt-3"">
                                <button type=""button"" class=""btn btn-sm btn-secondary mr-2"" ng-if=""pageCount() > 1""
                                        ng-disabled=""filters.page <= 1""
                                        ng-click=""goToPage(filters.page - 1)"">
                                    <i class=""far fa-chevron-left""></i> Previous
                                </button>
                                <span class=""text-muted small""><span ng-if=""pageCount() > 1"">Page {{filters.page}} of {{pageCount()}} · </span>{{totalImages}} {{isFileMode ? (totalImages === 1 ? 'file' : 'files') : (totalImages === 1 ? 'image' : 'images')}}</span>
                                <button type=""button"" class=""btn btn-sm btn-secondary ml-2"" ng-if=""pageCount() > 1""
                                        ng-disabled=""!hasNextPage()""
                                        ng-click=""goToPage(filters.page + 1)"">
                                    Next <i class=""far fa-chevron-right""></i>
");
        // File mode renders the same images array as a list instead of thumbnails. ng-if makes the
        // two grids mutually exclusive, so only one set of rows is built.
        WriteLiteral(@"                                </button>
                            </div>
                        </div>

                        <!-- Asset Grid (File Mode: rows with file-type icons) -->
                        <div class=""p-3"" style=""overflow-y: auto; flex: 1;"" ng-if=""!isLoading && images.length > 0 && isFileMode"">
                            <div class=""list-group list-group-flush"">
                                <a ng-repeat=""image in images track by image.SharedAssetId""
                                   class=""list-group-item list-group-item-action d-flex align-items-center px-2 py-2 cursor-pointer""
                                   ng-class=""{'bg-light border-primary': isSelected(image)}""
                                   ng-click=""selectImage(image)""
                                   data-testid=""asset-picker-file-{{image.SharedAssetId}}"">
                                    <i class=""far {{getFileTypeIcon(image.ContentType)}} fa-lg text-muted mr-3"" style=""width: 24px; text-align: ");
        WriteLiteral(@"center;""></i>
                                    <div class=""flex-fill"" style=""min-width: 0;"">
                                        <div class=""text-truncate font-weight-bold"" style=""font-size: 0.9em;"">{{image.Title || image.Name}}</div>
                                        <div class=""text-muted small text-truncate"">{{image.FileName || image.Name}} — {{formatFileSize(image.FileSize)}}</div>
                                    </div>
                                    <i class=""far fa-copyright text-muted ml-2"" title=""{{image.CopyrightText}}"" ng-show=""image.CopyrightText""></i>
                                </a>
                            </div>
                            <!-- Pagination -->
                            <div class=""d-flex justify-content-center align-items-center mt-3"">
                                <button type=""button"" class=""btn btn-sm btn-secondary mr-2"" ng-if=""pageCount() > 1""
                                        ng-disabled=""filters.page <= 1""
                ");
        // This pagination block repeats the image-mode one expression for expression, so a change
        // to paging has to be made in both.
        WriteLiteral(@"                        ng-click=""goToPage(filters.page - 1)"">
                                    <i class=""far fa-chevron-left""></i> Previous
                                </button>
                                <span class=""text-muted small""><span ng-if=""pageCount() > 1"">Page {{filters.page}} of {{pageCount()}} · </span>{{totalImages}} {{isFileMode ? (totalImages === 1 ? 'file' : 'files') : (totalImages === 1 ? 'image' : 'images')}}</span>
                                <button type=""button"" class=""btn btn-sm btn-secondary ml-2"" ng-if=""pageCount() > 1""
                                        ng-disabled=""!hasNextPage()""
                                        ng-click=""goToPage(filters.page + 1)"">
                                    Next <i class=""far fa-chevron-right""></i>
                                </button>
                            </div>
                        </div>
                    </div>

                    <!-- RIGHT PANEL: Preview & Metadata -->
                    ");
        // The detail column has a fixed width of 320px and scrolls on its own. When nothing is
        // selected it shows a centred prompt, and ng-if removes the detail block entirely until
        // selectedImage is set.
        WriteLiteral("<div class=\"border-left bg-white d-flex flex-column\" style=\"width: 320px; min-width: 320px; overflow-y: auto;\">\r\n                        <!-- No selection state -->\r\n                        <div class=\"text-center p-5 text-muted\" ng-if=\"!selectedImage\" style=\"flex: 1; display: flex; align-items: center; justify-content: center;\">\r\n                            <div>\r\n                                <i class=\"far fa-hand-pointer fa-3x mb-3\"></i>\r\n                                <p ng-show=\"isImageMode\">Select an image to see details</p>\r\n                                <p ng-show=\"isFileMode\">Select a file to see details</p>\r\n                            </div>\r\n                        </div>\r\n\r\n                        <!-- Asset selected -->\r\n                        <div ng-if=\"selectedImage\" class=\"p-3\" style=\"flex: 1;\">\r\n                            <!-- Large preview (image mode) -->\r\n                            <div class=\"text-center mb-3\" ng-show=\"isImageMode\">\r\n                                <img ng-src=\"");
        // The large preview uses the same getImageUrl as the thumbnails. The file-mode icon takes
        // its type from ContentType, where the upload form used detectedType.
        WriteLiteral(@"{{getImageUrl(selectedImage)}}""
                                     alt=""{{selectedImage.AltText || selectedImage.Name}}""
                                     style=""max-width: 100%; max-height: 300px; object-fit: contain;""
                                     data-testid=""asset-picker-preview"" />
                            </div>

                            <!-- File icon preview (file mode) -->
                            <div class=""text-center mb-3"" ng-show=""isFileMode"" data-testid=""asset-picker-file-preview"">
                                <i class=""far {{getFileTypeIcon(selectedImage.ContentType)}} fa-5x text-muted mb-2""></i>
                                <div class=""small text-muted"">{{selectedImage.FileName || selectedImage.Name}}</div>
                            </div>

                            <!-- Metadata -->
                            <table class=""table table-sm table-borderless mb-3"" style=""font-size: 0.85em;"" data-testid=""asset-picker-metadata"">
                       ");
        // The Title row always shows Title, falling back to Name. The Slug row appears only when
        // Title is set, because otherwise the Title row already shows the Name.
        WriteLiteral(@"         <tbody>
                                    <tr>
                                        <td class=""text-muted font-weight-bold"" style=""width: 80px;"">Title</td>
                                        <td class=""text-break font-weight-bold"">{{selectedImage.Title || selectedImage.Name}}</td>
                                    </tr>
                                    <tr ng-if=""selectedImage.Title"">
                                        <td class=""text-muted font-weight-bold"">Slug</td>
                                        <td class=""text-break text-muted small font-family-monospace"">{{selectedImage.Name}}</td>
                                    </tr>
                                    <tr ng-show=""isImageMode"">
                                        <td class=""text-muted font-weight-bold"">Alt Text</td>
                                        <td class=""text-break"">{{selectedImage.AltText || '—'}}</td>
                                    </tr>
                                    <");
        WriteLiteral(@"tr ng-if=""selectedImage.Description"">
                                        <td class=""text-muted font-weight-bold"">Description</td>
                                        <td class=""text-break"">{{selectedImage.Description}}</td>
                                    </tr>
                                    <tr ng-show=""isFileMode"">
                                        <td class=""text-muted font-weight-bold"">Type</td>
                                        <td class=""text-break"">{{selectedImage.ContentType}}</td>
                                    </tr>
                                    <tr ng-show=""selectedImage.CopyrightText"">
                                        <td class=""text-muted font-weight-bold"">Copyright</td>
                                        <td>
                                            <a ng-if=""selectedImage.CopyrightUrl"" href=""{{selectedImage.CopyrightUrl}}"" target=""_blank"" rel=""noopener"">{{selectedImage.CopyrightText}}</a>
                                       ");
        // The Size row needs image mode and a truthy Width, so a width of 0 or none hides it. File
        // size always shows, formatted by formatFileSize.
        WriteLiteral(@"     <span ng-if=""!selectedImage.CopyrightUrl"">{{selectedImage.CopyrightText}}</span>
                                        </td>
                                    </tr>
                                    <tr ng-if=""isImageMode && selectedImage.Width"">
                                        <td class=""text-muted font-weight-bold"">Size</td>
                                        <td>{{selectedImage.Width}} × {{selectedImage.Height}}px</td>
                                    </tr>
                                    <tr>
                                        <td class=""text-muted font-weight-bold"">File size</td>
                                        <td>{{formatFileSize(selectedImage.FileSize)}}</td>
                                    </tr>
                                </tbody>
                            </table>

                            <!-- Alt Text Override (image mode) -->
                            <div class=""form-group"" ng-show=""isImageMode"">
                        ");
        // Label for the alt text override. Its for value, ModalId plus "AltTextOverride", must
        // match the input below.
        WriteLiteral("        <label");
#nullable restore
// Two-part for attribute built like the upload form's labels.
BeginWriteAttribute("for", " for=\"", 32415, "\"", 32452, 2);
#nullable restore
WriteAttributeValue("", 32421, 
#nullable restore
#line 272 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                         Model.ModalId

#line default
#line hidden
#nullable disable
, 32421, 16, false);
#nullable restore
// Suffix shared with the override input's id.
WriteAttributeValue("", 32437, "AltTextOverride", 32437, 15, true);
#nullable restore
// Ends the override label's for attribute.
EndWriteAttribute();
        // The override input's id follows as a dynamic attribute, so the literal stops mid-tag.
        WriteLiteral(" class=\"small font-weight-bold\">Alt Text Override</label>\r\n                                <input type=\"text\" class=\"form-control form-control-sm\"");
#nullable restore
// Override input id, for example "imgPickerAltTextOverride".
BeginWriteAttribute("id", " id=\"", 32599, "\"", 32635, 2);
#nullable restore
WriteAttributeValue("", 32604, 
#nullable restore
#line 273 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                        Model.ModalId

#line default
#line hidden
#nullable disable
, 32604, 16, false);
#nullable restore
// Must match the label's suffix.
WriteAttributeValue("", 32620, "AltTextOverride", 32620, 15, true);
#nullable restore
// Ends the override input's id.
EndWriteAttribute();
        // The override binds to insertForm.altTextOverride, separate from the upload model, so
        // typing here does not change the upload form. The group is hidden in file mode, where the
        // display text field below takes its place.
        WriteLiteral("\r\n                                       ng-model=\"insertForm.altTextOverride\"\r\n                                       placeholder=\"Override alt text for insertion\"\r\n                                       data-testid=\"asset-picker-alt-override\" />\r\n                                <small class=\"form-text text-muted\">Leave blank to use the original alt text.</small>\r\n                            </div>\r\n\r\n                            <!-- Display Text Override (file mode) -->\r\n                            <div class=\"form-group\" ng-show=\"isFileMode\">\r\n                                <label");
#nullable restore
// Label for the display text field, suffix "DisplayTextOverride".
BeginWriteAttribute("for", " for=\"", 33227, "\"", 33268, 2);
#nullable restore
WriteAttributeValue("", 33233, 
#nullable restore
#line 281 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                         Model.ModalId

#line default
#line hidden
#nullable disable
, 33233, 16, false);
#nullable restore
// Suffix matching the display text input.
WriteAttributeValue("", 33249, "DisplayTextOverride", 33249, 19, true);
#nullable restore
// Ends the display text label's for attribute.
EndWriteAttribute();
        // The display text input's id follows as a dynamic attribute.
        WriteLiteral(" class=\"small font-weight-bold\">Display Text</label>\r\n                                <input type=\"text\" class=\"form-control form-control-sm\"");
#nullable restore
// Display text input id, for example "imgPickerDisplayTextOverride".
BeginWriteAttribute("id", " id=\"", 33410, "\"", 33450, 2);
#nullable restore
WriteAttributeValue("", 33415, 
#nullable restore
#line 282 "C:\Program Files (x86)\Gallerel\SoftwareAsAService\WebClientCore\Views\Shared\Modals\ImagePickerModal.cshtml"
                                                                                          Model.ModalId

#line default
#line hidden
#nullable disable
, 33415, 16, false);
#nullable restore
// Same suffix as its label.
WriteAttributeValue("", 33431, "DisplayTextOverride", 33431, 19, true);
#nullable restore
// Ends the display text input's id.
EndWriteAttribute();
        // Binds to insertForm.displayTextOverride. The size selector needs both showSizeSelector
        // and image mode. "s for s in sizeOptions" uses each entry as both its label and its
        // value, so insertForm.selectedSize holds the entry itself.
        WriteLiteral("\r\n                                       ng-model=\"insertForm.displayTextOverride\"\r\n                                       placeholder=\"Link text for the file\"\r\n                                       data-testid=\"asset-picker-display-text\" />\r\n                                <small class=\"form-text text-muted\">Text shown as the link label when the file is inserted.</small>\r\n                            </div>\r\n\r\n                            <!-- Size Selector (image mode only) -->\r\n                            <div class=\"form-group\" ng-show=\"showSizeSelector && isImageMode\" data-testid=\"asset-picker-size-selector\">\r\n                                <label class=\"small font-weight-bold\">Size</label>\r\n                                <select class=\"form-control form-control-sm\"\r\n                                        ng-model=\"insertForm.selectedSize\"\r\n                                        ng-options=\"s for s in sizeOptions\"\r\n                                        data-testid=\"asset-picker-size-select\">\r\n      ");
        // The footer hides while the upload form is open, so Insert cannot fire mid-upload. Insert
        // is disabled until selectedImage is set, and its label reads Insert or Select by mode.
        // Cancel calls cancelModal and is never disabled.
        WriteLiteral(@"                          </select>
                            </div>
                        </div>
                    </div>
                </div>
            </div>
            <!-- Custom Footer with Insert / Cancel -->
            <div class=""modal-footer"" ng-show=""!upload.visible"">
                <div class=""btn-group"">
                    <button type=""button"" class=""btn btn-success""
                            ng-disabled=""!selectedImage""
                            ng-click=""insertImage()""
                            data-testid=""asset-picker-insert-btn"">
                        <i class=""fas fa-fw fa-check""></i>
                        <span ng-show=""isImageMode"">Insert</span>
                        <span ng-show=""isFileMode"">Select</span>
                    </button>
                    <button type=""button"" class=""btn btn-primary""
                            ng-click=""cancelModal()"">
                        <i class=""fas fa-fw fa-times""></i> Cancel
                    </b");
        // Closes the footer, modal-content, modal-dialog and the outer modal div opened at the
        // start of ExecuteAsync.
        WriteLiteral("utton>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Set by the Razor page activator because of RazorInject before ExecuteAsync runs. The
        /// private setter means only that activation assigns it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// Activator-supplied helper for model expressions. Like the other injected properties, it
        /// is filled before rendering starts.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// URL helper injected for the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IUrlHelper Url { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// View component helper injected for the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IViewComponentHelper Component { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// JSON helper injected for the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IJsonHelper Json { get; private set; }
        #nullable disable
        #nullable restore
        /// <summary>
        /// HTML helper typed to StandardViewModal. ExecuteAsync uses it for both PartialAsync
        /// calls, so it must be set before rendering; the activator guarantees that.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IHtmlHelper<StandardViewModal> Html { get; private set; }
        #nullable disable
    }
}
#pragma warning restore 1591
