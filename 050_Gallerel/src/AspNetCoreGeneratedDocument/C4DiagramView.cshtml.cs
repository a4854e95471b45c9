/*
 * Renders the single-diagram admin page, bound to c4diagramViewController and initialised with the
 * diagram id from ViewBag.C4DiagramId. Two permission flags computed up front decide which dialogs
 * are written. The edit flag unlocks the properties, attachment, split-editor and image-picker
 * modals; either flag unlocks the article editor; and the custom-metadata modal is always written.
 * Each modal is a partial given a small modal model naming its element id, an AngularJS title
 * template and the JSManager object that drives it.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "Views/Admin/C4DiagramView.cshtml"
using Gallerel.Libraries.Core.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "Views/Admin/C4DiagramView.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "Views/Admin/C4DiagramView.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "Views/Admin/C4DiagramView.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable

    /// <summary>
    /// Typed against RepositoryItemViewModel, but the model is only forwarded to the
    /// edit-properties partial; the diagram id comes from ViewBag.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/C4DiagramView.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_C4DiagramView : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryItemViewModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            ViewBag.Title = "Admin - C4 Diagram View";
            ViewBag.HideBreadcrumb = true;
            Layout = "~/Views/Shared/_Layout.cshtml";
            // ViewBag.CanModifyC4 wins when it holds a bool. If it is missing or not a bool, the
            // as-cast yields null and the Page_C4Diagram_Edit check decides. For example,
            // ViewBag.CanModifyC4 = false hides the edit dialogs even for a user holding that
            // permission.
            var canModifyC4 = ViewBag.CanModifyC4 as bool? ?? Html.IsPermitted(PermissionObjectTypes.Page_C4Diagram_Edit, _scopedSettings.Settings);
            // Has no ViewBag override and only widens access to the article editor.
            var canModifyArticles = Html.IsPermitted(PermissionObjectTypes.Page_Repository_Edit, _scopedSettings.Settings);

            WriteLiteral("<div ng-controller=\"c4diagramViewController\"");
            // Assembles ng-init="init('<id>')" from three parts so the id can sit between the
            // literal pieces init(' and ').
            BeginWriteAttribute("ng-init", " ng-init=\"", 591, "\"", 629, 3);
            WriteAttributeValue("", 601, "init(\'", 601, 6, true);
#nullable restore
#line 13 "Views\Admin\C4DiagramView.cshtml"
// The false flag marks this part as a value rather than a literal, so it is written through
// encoding.
WriteAttributeValue("", 607, ViewBag.C4DiagramId, 607, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 627, "\')", 627, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    ");
            // The diagram itself is rendered for every viewer, before any permission-gated
            // dialogs.
            Write(await Html.PartialAsync("Admin/Repository/C4DiagramViewPartial"));
            WriteLiteral("\r\n");
#line 15 "Views/Admin/C4DiagramView.cshtml"
    // All four edit-only dialogs hinge on canModifyC4. Attachments and the split editor share
    // customMetaDataManager, while the image picker uses its cmdImagePicker member.
    if (canModifyC4)
    {
        // The only partial handed the page Model, used for editing the diagram's properties.
        Write(await Html.PartialAsync("Admin/Repository/_C4DiagramEditPropertiesModal", Model));
        // The {{title}} and {{manager.repositoryItem.Name}} placeholders are written as plain text
        // and filled in by AngularJS in the browser.
        Write(await Html.PartialAsync("Modals/CustomMetaDataAttachmentModal", new StandardEditModal()
        {
            ModalId = "CustomMetaDataAttachmentModal",
            Title = "Editing Attachments for '{{title}}' on '{{manager.repositoryItem.Name}}'",
            JSManager = "customMetaDataManager"
        }));
        Write(await Html.PartialAsync("Modals/SplitEditorModal", new StandardEditModal()
        {
            ModalId = "SplitEditorModal",
            Title = "Editing '{{splitEditor.title}}' on '{{manager.repositoryItem.Name}}'",
            JSManager = "customMetaDataManager"
        }));
        // Uses StandardViewModal rather than StandardEditModal, and its id is CmdImagePickerModal
        // rather than the partial's name.
        Write(await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal()
        {
            ModalId = "CmdImagePickerModal",
            Title = "Choose Image",
            JSManager = "customMetaDataManager.cmdImagePicker"
        }));
    }

#line default
#line hidden
#nullable disable

            WriteLiteral("    ");
            // Written for every viewer, unlike the edit dialogs; AriaLabelledBy names the element
            // that labels the dialog.
            Write(await Html.PartialAsync("Modals/C4CustomMetaDataModal", new StandardViewModal()
            {
                ModalId = "C4CustomMetaDataModal",
                AriaLabelledBy = "c4CustomMetaDataModal",
                Title = "Custom Metadata",
                Icon = "<i class=\"far fa-fw fa-tags\"></i>",
                JSManager = "c4CustomMetaDataModalManager"
            }));
            WriteLiteral("\r\n\r\n");
#line 37 "Views/Admin/C4DiagramView.cshtml"
    // Either flag suffices, so a user with canModifyC4 false but canModifyArticles true still gets
    // the article editor.
    if (canModifyC4 || canModifyArticles)
    {
        // The title is entirely the AngularJS expression {{editorTitle}}, so it is resolved in the
        // browser per article.
        Write(await Html.PartialAsync("Admin/Repository/_C4ArticleEditorModal", new StandardEditModal()
        {
            ModalId = "C4ArticleEditorModal",
            AriaLabelledBy = "c4ArticleEditorModal",
            Title = "{{editorTitle}}",
            Icon = "<i class=\"far fa-fw fa-newspaper\"></i>",
            JSManager = "c4ArticleEditorController"
        }));
    }

#line default
#line hidden
#nullable disable

            // Closes the controller div, so every modal above shares its scope.
            WriteLiteral("</div>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
            /// <summary>
            /// The same request-scoped settings used by both permission checks.
            /// </summary>
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
            [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
            public IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryItemViewModel> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
