namespace AspNetCoreGeneratedDocument {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Html;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Gallerel.WebClientCore.Extensions;
    
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Images.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute()]
    internal sealed class Views_Admin_Images : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden

        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            string assetKind = ViewBag.AssetKind as string ?? "image";
            bool isImageMode = assetKind == "image";
            string kindLabel = isImageMode ? "Image" : "File";
            string kindLabelPlural = isImageMode ? "Images" : "Files";
            string kindIcon = isImageMode ? "fa-images" : "fa-folder-open";
            string pageSubtitle = isImageMode ? "Browse and manage uploaded images" : "Browse and manage uploaded files";

            ViewBag.Title = "Admin - " + kindLabelPlural;
            
            #nullable restore
#line 6 "\Views\Admin\Images.cshtml"
  
    Layout = "~/Views/Shared/_Layout.cshtml";

#line default
#line hidden
#nullable disable
            WriteLiteral("<style>\r\n    .images-overview-footer {\r\n        display: flex;\r\n        flex-wrap: wrap;\r\n        align-items: center;\r\n        justify-content: space-between;\r\n        gap: 0.75rem;\r\n    }\r\n\r\n    .images-overview-summary {\r\n        margin-right: auto;\r\n    }\r\n\r\n    .images-overview-summary .small {\r\n        margin-bottom: 0;\r\n    }\r\n\r\n    .images-overview-control-label {\r\n        margin: 0;\r\n        color: #6c757d;\r\n        font-size: 0.85rem;\r\n        font-weight: 600;\r\n        text-transform: uppercase;\r\n        letter-spacing: 0.04em;\r\n    }\r\n\r\n    .images-overview-control-group {\r\n        display: inline-flex;\r\n        flex-wrap: wrap;\r\n        align-items: center;\r\n        gap: 0.5rem;\r\n    }\r\n\r\n    .images-overview-footer {\r\n        padding: 0.75rem 1rem 1rem;\r\n        border-top: 1px solid #dee2e6;\r\n    }\r\n\r\n    .images-overview-footer-pagination {\r\n        margin-left: auto;\r\n    }\r\n\r\n    .images-overview-footer-pagination .ng-table-pager {\r\n        display: flex;\r\n        flex-wrap: wrap;\r\n        a");
            WriteLiteral("lign-items: center;\r\n        justify-content: flex-end;\r\n        gap: 0.75rem;\r\n        margin-bottom: 0;\r\n    }\r\n\r\n    .images-overview-footer-pagination .ng-table-pagination {\r\n        margin-bottom: 0;\r\n        order: 1;\r\n    }\r\n\r\n    .images-overview-footer-pagination .ng-table-counts {\r\n        order: 2;\r\n        float: none !important;\r\n    }\r\n\r\n    .image-card-tags {\r\n        display: flex;\r\n        flex-wrap: wrap;\r\n        gap: 0.25rem;\r\n    }\r\n\r\n    .image-card-tag {\r\n        display: inline-block;\r\n        max-width: 100%;\r\n        overflow: hidden;\r\n        text-overflow: ellipsis;\r\n        white-space: nowrap;\r\n        vertical-align: top;\r\n    }\r\n\r\n    .image-card-copyright,\r\n    .image-card-copyright:hover,\r\n    .image-card-copyright:focus {\r\n        color: #2F96B4;\r\n    }\r\n\r\n    .image-card .image-card-edit {\r\n        position: absolute;\r\n        top: 0.25rem;\r\n        right: 0.25rem;\r\n        opacity: 0;\r\n        transition: opacity 0.15s;\r\n    }\r\n\r\n    .image-card:hover .image-card-edit,\r\n  ");
            WriteLiteral(@"  .image-card .image-card-edit:focus-within {
        opacity: 1;
    }

    .image-card.image-card-compact .card-body {
        padding: 0.75rem;
    }

    .image-card.image-card-compact .card-img-top {
        width: 120px !important;
        height: 120px !important;
    }

    .image-card.image-card-list {
        flex-direction: row;
        align-items: stretch;
    }

    .image-card.image-card-list .image-card-preview {
        width: 180px;
        min-width: 180px;
        display: flex;
        align-items: center;
        justify-content: center;
        border-right: 1px solid rgba(0, 0, 0, 0.125);
        background: #f8f9fa;
    }

    .image-card.image-card-list .card-img-top {
        width: 140px !important;
        height: 140px !important;
        margin: 1rem !important;
    }

    .image-card.image-card-list .card-body {
        display: flex;
        flex: 1 1 auto;
        flex-direction: column;
        justify-content: center;
        padding: 
");
            WriteLiteral(@"1rem;
    }

    .image-card.image-card-list .card-footer {
        min-width: 170px;
        display: flex;
        flex-direction: column;
        justify-content: space-between;
        gap: 0.75rem;
        border-top: 0;
        border-left: 1px solid rgba(0, 0, 0, 0.125);
        background: #fff;
    }

    .image-card-list-meta {
        display: flex;
        flex-wrap: wrap;
        gap: 0.5rem 1rem;
    }

    .image-card-list-meta-item {
        color: #6c757d;
        font-size: 0.85rem;
    }

    .image-card-list-description {
        color: #495057;
        margin-top: 0.5rem;
        max-width: 60rem;
    }

    ");
            WriteLiteral(@"@media (max-width: 991.98px) {
        .image-card.image-card-list {
            flex-direction: column;
        }

        .image-card.image-card-list .image-card-preview {
            width: 100%;
            min-width: 0;
            border-right: 0;
            border-bottom: 1px solid rgba(0, 0, 0, 0.125);
        }

        .image-card.image-card-list .card-footer {
            min-width: 0;
            border-left: 0;
            border-top: 1px solid rgba(0, 0, 0, 0.125);
            flex-direction: row;
            align-items: center;
        }

        .images-overview-footer-pagination {
            margin-left: 0;
            width: 100%;
        }
    }

    #viewImageModal .modal-dialog {
        max-width: min(94vw, 1200px);
    }

    .view-image-panel {
        position: relative;
        display: block;
        width: 100%;
        margin: 0 auto;
        padding: 0 0.25rem;
        line-height: 0;
        overflow: hidden;
    }

    .view-image-stag");
            WriteLiteral(@"e {
        position: relative;
        display: flex;
        align-items: center;
        justify-content: center;
        width: 100%;
        min-height: 220px;
        max-height: min(62vh, 720px);
        margin: 0 auto;
        padding: 0 3rem;
        overflow: hidden;
    }

    .view-image-stage .view-image-main {
        max-width: 100%;
        max-height: min(62vh, 720px);
        width: auto;
        height: auto;
        object-fit: contain;
        display: block;
        margin: 0 auto;
    }

    .view-file-stage {
        display: flex;
        flex-direction: column;
        align-items: center;
        justify-content: center;
        width: 100%;
        min-height: 220px;
        max-height: min(62vh, 720px);
        margin: 0 auto;
        padding: 0 3rem;
        line-height: 1.25;
    }

    .view-image-nav-btn {
        position: absolute;
        top: 50%;
        transform: translateY(-50%);
        width: 2.25rem;
        height: 2.25rem;
");
            WriteLiteral(@"        border: 0;
        border-radius: 999px;
        background: rgba(55, 53, 52, 0.85);
        color: #edece9;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        cursor: pointer;
        z-index: 3;
        opacity: 0;
        pointer-events: none;
        transition: opacity 0.15s ease-in-out;
    }

    .view-image-panel:hover .view-image-nav-btn,
    .view-image-panel:focus-within .view-image-nav-btn {
        opacity: 1;
        pointer-events: auto;
    }

    .view-image-nav-btn:hover,
    .view-image-nav-btn:focus {
        background: #68a19b;
        color: #edece9;
        outline: 0;
    }

    .view-image-nav-btn.view-image-nav-prev {
        left: 0.1rem;
    }

    .view-image-nav-btn.view-image-nav-next {
        right: 0.1rem;
    }

    #viewImageModal.modal-fullscreen .modal-dialog {
        max-width: 100%;
    }

    #viewImageModal.modal-fullscreen .view-image-stage {
        width: 100%;
    ");
            WriteLiteral(@"    max-width: none;
        height: calc(100vh - 240px);
        max-height: none;
        padding: 0 3.25rem;
        border: 0;
        border-radius: 0;
    }

    #viewImageModal.modal-fullscreen .view-image-stage .view-image-main {
        width: auto;
        height: auto;
        max-width: none;
        max-height: none;
        object-fit: contain;
    }

    #viewImageModal.modal-fullscreen .view-file-stage {
        height: calc(100vh - 240px);
        max-height: none;
        padding: 0 3.25rem;
    }

    ");
            WriteLiteral(@"@media (max-width: 767.98px) {
        #viewImageModal .modal-dialog {
            max-width: 98vw;
        }

        .view-image-stage {
            max-width: 100%;
            min-height: 180px;
            padding: 0 2.35rem;
        }

        .view-file-stage {
            min-height: 180px;
            padding: 0 2.35rem;
        }

        .view-image-nav-btn {
            width: 2rem;
            height: 2rem;
        }

        #viewImageModal.modal-fullscreen .view-image-stage {
            height: calc(100vh - 210px);
            padding: 0 2.35rem;
        }

        #viewImageModal.modal-fullscreen .view-file-stage {
            height: calc(100vh - 210px);
            padding: 0 2.35rem;
        }

        .view-image-nav-btn {
            opacity: 1;
            pointer-events: auto;
        }
    }

</style>
<div ng-controller=""imageManagerController""");
            BeginWriteAttribute("ng-init", " ng-init=\"", 8989, "\"", 9026, 3);
            WriteAttributeValue("", 8999, "initAssetKind(\'", 8999, 15, true);
#nullable restore
#line 71 "\Views\Admin\Images.cshtml"
WriteAttributeValue("", 9014, assetKind, 9014, 10, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 9024, "\')", 9024, 2, true);
            EndWriteAttribute();
            WriteLiteral(" ng-cloak>\r\n\r\n    ");
#nullable restore
#line 72 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
{
    ConfirmModalId = "ConfirmModalDeleteImage",
    AriaLabelledBy = "confirmModalDeleteImage",
    Title = "Confirm Archive",
    Icon = "<i class=\"far fa-fw fa-box-archive\"></i>",
    Text = "Are you sure you want to Archive " + kindLabel + ": <strong>{{selectedImage.Name}}</strong>? The " + kindLabel.ToLower() + " will be hidden but can be found using the Include archived filter.",
    YesClick = "archiveImage()"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 82 "\Views\Admin\Images.cshtml"
 if (Html.IsAdministrator()) {

#line default
#line hidden
#nullable disable
#nullable restore
#line 83 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
{
    ConfirmModalId = "ConfirmModalBatchHardDeleteImage",
    AriaLabelledBy = "confirmModalBatchHardDeleteImage",
    Title = "Confirm Permanent Deletion",
    Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>",
    Text = "Permanently delete <strong>{{hardDelete.targets.length}}</strong> archived " + Gallerel.WebClientCore.Extensions.AngularSafeHtml.Counted("hardDelete.targets.length", kindLabel, kindLabelPlural) + "? This action cannot be undone and the files will be irrecoverably removed.",
    YesClick = "hardDelete.run()"
}));

#line default
#line hidden
#nullable disable
#nullable restore
#line 93 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
    {
        ConfirmModalId = "ConfirmModalHardDeleteImage",
        AriaLabelledBy = "confirmModalHardDeleteImage",
        Title = "Confirm Permanent Deletion",
        Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>",
        Text = "Permanently delete " + kindLabel + ": <strong>{{selectedImage.Name}}</strong>? This action cannot be undone and the " + kindLabel.ToLower() + " file will be irrecoverably removed.",
        YesClick = "hardDeleteImage()"
    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 105 "\Views\Admin\Images.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 107 "\Views\Admin\Images.cshtml"
 if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ImageManagement, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
#nullable restore
#line 108 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
    {
        ConfirmModalId = "ConfirmModalRestoreImage",
        AriaLabelledBy = "confirmModalRestoreImage",
        Title = "Confirm Restore",
        Icon = "<i class=\"far fa-fw fa-box-open\"></i>",
        Text = "Are you sure you want to Restore " + kindLabel + ": <strong>{{selectedImage.Name}}</strong>? The " + kindLabel.ToLower() + " will become active again.",
        YesClick = "restoreImage()"
    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 118 "\Views\Admin\Images.cshtml"
}

#line default
#line hidden
#nullable disable
#nullable restore
#line 120 "\Views\Admin\Images.cshtml"
 if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ImageManagement, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
#nullable restore
#line 121 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", 
        new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedModalsPart(kindLabel, kindLabelPlural)
        {
            // Images and reference files are archived and restored, not soft-deleted.
            DeleteVerb = "Archive",
            DeleteNote = "Archived " + kindLabelPlural.ToLower() + " can be restored.",
            ShowTags = true
        }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 129 "\Views\Admin\Images.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 130 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
{
    ConfirmModalId = "ConfirmModalRenameImage",
    AriaLabelledBy = "confirmModalRenameImage",
    Title = "Confirm Rename",
    Icon = "<i class=\"far fa-fw fa-pen-to-square\"></i>",
    Text = "Renaming <strong>{{edit.originalName}}</strong> will break all existing <code>{ndi}/{{edit.originalName}}</code> references.<br/><br/>Only proceed if you intend to update every reference.",
    YesClick = "confirmRename()",
    NoClick = "cancelRename()"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i");
            BeginWriteAttribute("class", " class=\"", 12971, "\"", 12998, 3);
            WriteAttributeValue("", 12979, "fal", 12979, 3, true);
            WriteAttributeValue(" ", 12982, "fa-fw", 12983, 6, true);
#nullable restore
#line 138 "\Views\Admin\Images.cshtml"
WriteAttributeValue(" ", 12988, kindIcon, 12989, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i> ");
#nullable restore
#line 138 "\Views\Admin\Images.cshtml"
            Write(kindLabelPlural);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <div class=\"small\">");
#nullable restore
#line 139 "\Views\Admin\Images.cshtml"
Write(pageSubtitle);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <div class=\"images-overview-control-group mr-2\"");
            BeginWriteAttribute("aria-label", " aria-label=\"", 13208, "\"", 13250, 4);
#nullable restore
#line 142 "\Views\Admin\Images.cshtml"
WriteAttributeValue("", 13221, kindLabel, 13221, 10, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 13231, "overview", 13232, 9, true);
            WriteAttributeValue(" ", 13240, "view", 13241, 5, true);
            WriteAttributeValue(" ", 13245, "mode", 13246, 5, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <span class=\"images-overview-control-label\">View</span>\r\n                <div class=\"btn-group btn-group-sm\">\r\n                    <button type=\"button\"\r\n                            class=\"btn\"\r\n                            ng-repeat=\"mode in viewModes track by mode.key\"\r\n                            ng-class=\"viewMode === mode.key ? \'btn-primary\' : \'btn-secondary\'\"\r\n                            ng-click=\"setViewMode(mode.key)\"\r\n                            ng-attr-title=\"{{mode.label}} view\">\r\n                        <i class=\"{{mode.icon}}\"></i>\r\n                        <span class=\"d-none d-md-inline\"> {{mode.label}}</span>\r\n                    </button>\r\n                </div>\r\n            </div>\r\n");
#nullable restore
#line 154 "\Views\Admin\Images.cshtml"
             if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ImageUpload, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button class=\"btn btn-success\" ng-click=\"openUploadForm()\"");
            BeginWriteAttribute("title", " title=\"", 14178, "\"", 14207, 3);
            WriteAttributeValue("", 14186, "Upload", 14186, 6, true);
            WriteAttributeValue(" ", 14192, "New", 14193, 4, true);
#nullable restore
#line 155 "\Views\Admin\Images.cshtml"
WriteAttributeValue(" ", 14196, kindLabel, 14197, 10, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"library-upload-new\"><i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Upload New ");
#nullable restore
#line 155 "\Views\Admin\Images.cshtml"
                                                                                                                                                                                                                                                                     Write(kindLabel);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span></button>\r\n");
#nullable restore
#line 156 "\Views\Admin\Images.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n    </div>\r\n    <hr />\r\n\r\n    ");
#nullable restore
#line 160 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
    {
        JSManager = "apiCalls"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"

    <div class=""n-filter-container bg-dark rounded-top"">
        <div class=""n-filter-bar"">
            <div class=""n-filter-grid"">
                <div class=""n-filter-item n-filter-text"">
                    <div class=""input-group"">
                        <div class=""input-group-prepend"">
                            <span class=""input-group-text""><i class=""far fa-magnifying-glass""></i></span>
                        </div>
                        <input type=""text"" class=""form-control"" placeholder=""Search by name, title, description, alt text...""
                               ng-model=""filters.search"" ng-model-options=""{ debounce: 400 }"" ng-change=""loadImages()"" />
                    </div>
                </div>
                <div class=""n-filter-item"" data-testid=""filter-images-tags"">
                    ");
#nullable restore
#line 178 "\Views\Admin\Images.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/Tag", new Gallerel.WebClientCore.Models.Parts.Filters.TagPart
                    {
                        NgModel = "filters",
                        SelectDirector = "selectDirectorArticleTags",
                        IsMultiple = true
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
#nullable restore
#line 186 "\Views\Admin\Images.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart
                    {
                        NgModel = "filters",
                        DisplayName = kindLabelPlural,
                        StateLabel = "archived"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line 195 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
    {
        JSManager = "tableData",
        ShowLoadingNumberOfItemsVariable = "totalImages"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"images.length > 0 || totalImages > 0\">\r\n");
#nullable restore
#line 200 "\Views\Admin\Images.cshtml"
         if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ImageManagement, _scopedSettings.Settings)) {
            var imageSelectedActions = new List<Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction>
                {
                    Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchManageTags("batch.tags")
                };
            imageSelectedActions.AddRange(Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchDeleteRestore("batch", "Archive", "Restore", Html.IsAdministrator() ? "hardDelete" : null, true));

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"d-flex justify-content-end px-3 pt-2\" data-testid=\"images-with-selected\">\r\n                ");
#nullable restore
#line 207 "\Views\Admin\Images.cshtml"
           Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedPart { Actions = imageSelectedActions }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line 209 "\Views\Admin\Images.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"row p-3\" ng-class=\"{\'pt-2\': viewMode === \'list\'}\">\r\n            <div ng-class=\"getImageColumnClasses()\" ng-repeat=\"image in images track by image.SharedAssetId\">\r\n                <div class=\"card h-100 shadow-sm image-card\"\r\n                     ng-class=\"{\r\n                         \'border border-danger opacity-75\': image.IsDeleted,\r\n                         \'image-card-compact\': viewMode === \'compact\',\r\n                         \'image-card-list\': viewMode === \'list\'\r\n                     }\">\r\n                    <div class=\"card-body py-2 px-2 text-center\" ng-if=\"viewMode === \'compact\'\">\r\n                        <h6 class=\"card-title mb-0 text-center\" title=\"{{image.Title || image.Name}}\">{{image.Title || image.Name}}</h6>\r\n                    </div>\r\n                    <div class=\"position-relative image-card-preview\" ng-attr-title=\"{{viewMode === \'compact\' ? getCompactModeTooltip(image) : \'\'}}\">\r\n");
#nullable restore
#line 223 "\Views\Admin\Images.cshtml"
                     if (isImageMode) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <img ng-src=\"/api/SharedAssets/{{image.SharedAssetId}}/Thumbnail?forceOriginal=true&cb={{image._cacheBuster}}\"\r\n                                 alt=\"{{image.AltText || image.Name}}\"\r\n                                 class=\"card-img-top\"\r\n                                 ng-class=\"{\'opacity-50\': image.IsDeleted}\"\r\n                                 style=\"width:150px;height:150px;object-fit:contain;margin:0 auto;display:block;\" />\r\n");
#nullable restore
#line 228 "\Views\Admin\Images.cshtml"
                    }
                    else {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <div class=\"d-flex align-items-center justify-content-center\" ng-class=\"{\'opacity-50\': image.IsDeleted}\" style=\"width:150px;height:150px;margin:0 auto;\">\r\n                                <span ng-bind-html=\"IconHelper.getIcon(getFileTypeIcon(image.ContentType, image.FileName) + \' fa-4x text-muted\')\"></span>\r\n                            </div>\r\n");
#nullable restore
#line 232 "\Views\Admin\Images.cshtml"
                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 233 "\Views\Admin\Images.cshtml"
                       var canEditImages = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ImageManagement, _scopedSettings.Settings) && !Html.IsAdministrationArea();

#line default
#line hidden
#nullable disable
#nullable restore
#line 234 "\Views\Admin\Images.cshtml"
                     if (canEditImages) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <span class=\"image-card-edit\" ng-hide=\"image.IsDeleted\">\r\n                                <button type=\"button\" class=\"btn btn-xxxs btn-secondary\" title=\"Edit\" ng-click=\"editImage(image)\" data-testid=\"image-card-edit-btn\"><i class=\"far fa-pen-to-square\"></i></button>\r\n                            </span>\r\n");
#nullable restore
#line 237 "\Views\Admin\Images.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                    </div>\r\n                    <div class=\"card-body p-2\" ng-if=\"viewMode !== \'compact\'\">\r\n                        <h6 class=\"card-title mb-1 text-truncate\" title=\"{{image.Title || image.Name}}\">{{image.Title || image.Name}}</h6>\r\n                        <small class=\"text-muted d-block text-truncate\" title=\"{{image.Name}}\">{{image.Name}}</small>\r\n                        <div class=\"mt-1 image-card-tags\" ng-show=\"image.Tags.length > 0\">\r\n                            <span class=\"badge badge-info image-card-tag\" ng-repeat=\"tag in image.Tags track by tag.TagId\" title=\"{{tag.Name}}\">{{tag.Name}}</span>\r\n                        </div>\r\n                        <div ng-if=\"viewMode !== \'list\'\">\r\n                            <small class=\"text-muted d-block mt-1\">{{formatFileSize(image.FileSize)}}</small>\r\n                            <small class=\"text-muted d-block\" ng-show=\"image.Width && image.Height\">{{image.Width}} &times; {{image.Height}}</small>\r\n                            <span class=\"badge badge-secondary mt-1\">{{image.ContentType}}</span>\r\n                            <span ng-show=\"image.IsDeleted\" class=\"badge badge");
            WriteLiteral("-danger mt-1 ml-1\">Archived</span>\r\n                            <div class=\"mt-1\" data-testid=\"image-card-dates\">\r\n                                ");
#nullable restore
#line 251 "\Views\Admin\Images.cshtml"
                           Write(await Html.PartialAsync("Admin/Repository/Parts/_C4CreatedChangedBadges", new Gallerel.WebClientCore.Models.Parts.C4CreatedChangedBadgesPart
                                {
                                    CreatedTitle = "assetDateTitle(\'Created\', image.Created, image.CreatedBy)",
                                    CreatedAge = "assetLocalTime(image.Created)",
                                    ChangedTitle = "assetDateTitle(\'Changed\', image.Changed, image.ChangedBy)",
                                    ChangedAge = "assetLocalTime(image.Changed)",
                                    CreatedTestId = "image-card-created",
                                    ChangedTestId = "image-card-changed"
                                }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n                        <div ng-if=\"viewMode === \'list\'\">\r\n                            <div class=\"image-card-list-meta mt-2\">\r\n                                <span class=\"image-card-list-meta-item\">{{formatFileSize(image.FileSize)}}</span>\r\n                                <span class=\"image-card-list-meta-item\" ng-show=\"image.Width && image.Height\">{{image.Width}} &times; {{image.Height}}</span>\r\n                                <span class=\"badge badge-secondary\">{{image.ContentType}}</span>\r\n                                <span ng-show=\"image.IsDeleted\" class=\"badge badge-danger\">Archived</span>\r\n                                <span class=\"image-card-list-meta-item\" data-testid=\"image-card-dates\">\r\n                                    ");
#nullable restore
#line 264 "\Views\Admin\Images.cshtml"
                               Write(await Html.PartialAsync("Admin/Repository/Parts/_C4CreatedChangedBadges", new Gallerel.WebClientCore.Models.Parts.C4CreatedChangedBadgesPart
                                    {
                                        CreatedTitle = "assetDateTitle(\'Created\', image.Created, image.CreatedBy)",
                                        CreatedAge = "assetLocalTime(image.Created)",
                                        ChangedTitle = "assetDateTitle(\'Changed\', image.Changed, image.ChangedBy)",
                                        ChangedAge = "assetLocalTime(image.Changed)",
                                        CreatedTestId = "image-card-created",
                                        ChangedTestId = "image-card-changed"
                                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                </span>
                            </div>
                            <div class=""image-card-list-description"" ng-show=""image.Description"">{{image.Description}}</div>
                        </div>
                    </div>
                    <div class=""card-footer p-1 d-flex align-items-center""
                         ng-class=""{'p-3': viewMode === 'list', 'justify-content-center': viewMode === 'compact', 'justify-content-between': viewMode !== 'compact'}"">
                        <span ng-if=""viewMode !== 'compact'"" ng-show=""image.CopyrightText"" ng-class=""{'mb-2': viewMode === 'list'}"">
                            <a ng-if=""image.CopyrightUrl"" href=""{{image.CopyrightUrl}}"" target=""_blank"" rel=""noopener"" title=""{{image.CopyrightText}}"" class=""image-card-copyright"">
                                <i class=""far fa-fw fa-copyright""></i>
                            </a>
                            <span ng-if=""!image.CopyrightUrl"" title=""{{image.CopyrightText}}"" class=""image-card-copyright"">
         ");
            WriteLiteral("                       <i class=\"far fa-fw fa-copyright\"></i>\r\n                            </span>\r\n                        </span>\r\n                        <span ng-if=\"viewMode !== \'compact\'\" ng-hide=\"image.CopyrightText\"></span>\r\n                        <span>\r\n");
#nullable restore
#line 285 "\Views\Admin\Images.cshtml"
                             if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ImageManagement, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
#nullable restore
#line 287 "\Views\Admin\Images.cshtml"
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedRowPart { Row = "image", RowId = "image.SharedAssetId" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </span>\r\n");
#nullable restore
#line 289 "\Views\Admin\Images.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\" ng-attr-title=\"{{viewMode === \'compact\' ? getCompactModeTooltip(image) : \'\'}}\">Action</button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item dropdown-item-link\" ng-click=\"viewImage(image)\">\r\n                                    <i class=\"far fa-fw fa-eye\"></i> View\r\n                                </a>\r\n");
#nullable restore
#line 294 "\Views\Admin\Images.cshtml"
                                if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ImageManagement, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <a class=\"dropdown-item dropdown-item-link\" ng-hide=\"image.IsDeleted\" ng-click=\"editImage(image)\">\r\n                                        <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                    </a>\r\n");
#nullable restore
#line 297 "\Views\Admin\Images.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <a class=\"dropdown-item dropdown-item-link\" ng-click=\"copyReference(image)\">\r\n                                    <i class=\"far fa-fw fa-copy\"></i> Copy Reference\r\n                                </a>\r\n                                ");
#nullable restore
#line 300 "\Views\Admin\Images.cshtml"
                           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart(isImageMode ? "ImageAsset" : "FileAsset", "image.SharedAssetId")));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 301 "\Views\Admin\Images.cshtml"
                                if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ImageManagement, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
#nullable restore
#line 303 "\Views\Admin\Images.cshtml"
                                   Write(await Html.PartialAsync("Parts/Tables/_RowActions", 
                                        new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("image")
                                        {
                                            DeleteLabel = "Archive",
                                            DeleteModalId = "ConfirmModalDeleteImage",
                                            RestoreModalId = "ConfirmModalRestoreImage",
                                            HardDeleteModalId = Html.IsAdministrator() ? "ConfirmModalHardDeleteImage" : null
                                        }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 311 "\Views\Admin\Images.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            </div>\r\n                        </span>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"images-overview-footer\">\r\n            <div class=\"images-overview-summary\" data-testid=\"images-overview-summary-bottom\">\r\n                ");
#nullable restore
#line 321 "\Views\Admin\Images.cshtml"
           Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart(kindLabel)
                {
                    NgModel = "pagination",
                    Margin = ""
                }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <div class=\"images-overview-footer-pagination\" ng-table-pagination=\"tableParams\" template-url=\"\'custom-ng-table/pager.html\'\"></div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line 326 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart
    {
        NgModel = "tableData",
        DisplayName = kindLabelPlural,
        Id = assetKind + "s",
        NumberOfItems = "totalImages"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    <!-- View Image Modal -->\r\n    <div class=\"modal\" id=\"viewImageModal\" data-backdrop=\"static\" tabindex=\"-1\" aria-labelledby=\"viewImageModalLabel\" ng-class=\"{ \'modal-fullscreen\': imageViewModal.isMaximized, \'modal-no-fullscreen\': !imageViewModal.isMaximized }\">\r\n        <div class=\"modal-dialog modal-xl\" role=\"document\">\r\n            <div class=\"modal-content\">\r\n                <div class=\"modal-header\">\r\n                    <h5 class=\"modal-title\" id=\"viewImageModalLabel\"><i class=\"far fa-fw fa-eye\"></i> {{viewingImage.Title || viewingImage.Name}}</h5>\r\n                    <a class=\"close mr-0 pr-2\" style=\"line-height:2em;font-size:1em\" ng-show=\"!imageViewModal.isMaximized\" ng-click=\"imageViewModal.maximize()\" title=\"Maximize\">\r\n                        <i class=\"fa fa-lg fa-expand\"></i>\r\n                    </a>\r\n                    <a class=\"close mr-0 pr-2\" style=\"line-height:2em;font-size:1em\" ng-show=\"imageViewModal.isMaximized\" ng-click=\"imageViewModal.restore()\" title=\"Restore\">\r\n                        <i class=\"fa fa-lg " +
"fa-compress\"></i>\r\n                    </a>\r\n                    <a class=\"close ml-0 pl-2\" style=\"line-height:1.3em\" ng-click=\"imageViewModal.close()\">\r\n                        <i class=\"fas fa-xmark\"></i>\r\n                    </a>\r\n                </div>\r\n                <div class=\"modal-body image-modal-compact text-center\" id=\"viewImageModalBody\">\r\n                    <div class=\"view-image-panel\">\r\n");
#nullable restore
#line 342 "\Views\Admin\Images.cshtml"
                         if (isImageMode) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <div class=\"view-image-stage\">\r\n                                <img ng-src=\"/api/SharedAssets/{{viewingImage.SharedAssetId}}/File\"\r\n                                     alt=\"{{viewingImage.AltText || viewingImage.Name}}\"\r\n                                     class=\"view-image-main\" />\r\n                            </div>\r\n");
#nullable restore
#line 347 "\Views\Admin\Images.cshtml"
                        }
                        else {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <div class=\"view-file-stage\">\r\n                                <i class=\"{{getFileTypeIcon(viewingImage.ContentType, viewingImage.FileName)}} fa-5x text-muted\"></i>\r\n                                <p class=\"mt-3 mb-0\"><strong>{{viewingImage.FileName}}</strong></p>\r\n                                <a ng-href=\"/api/SharedAssets/{{viewingImage.SharedAssetId}}/File\" target=\"_blank\" rel=\"noopener\" class=\"btn btn-primary btn-sm mt-2\">\r\n                                    <i class=\"far fa-download\"></i> Download\r\n                                </a>\r\n                            </div>\r\n");
#nullable restore
#line 354 "\Views\Admin\Images.cshtml"
                        }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                        <button type=""button""
                                class=""view-image-nav-btn view-image-nav-prev""
                                ng-show=""hasPreviousViewingImage()""
                                ng-click=""viewPreviousImage()""
                                aria-label=""View previous item""
                                title=""Previous"">
                            <i class=""far fa-chevron-left"" aria-hidden=""true""></i>
                        </button>
                        <button type=""button""
                                class=""view-image-nav-btn view-image-nav-next""
                                ng-show=""hasNextViewingImage()""
                                ng-click=""viewNextImage()""
                                aria-label=""View next item""
                                title=""Next"">
                            <i class=""far fa-chevron-right"" aria-hidden=""true""></i>
                        </button>
                    </div>
                   ");
            WriteLiteral(@" <div class=""mt-3 text-left"">
                        <table class=""table table-sm"">
                            <tbody>
                                <tr>
                                    <th style=""width:130px;"">Slug</th>
                                    <td>{{viewingImage.Name}}</td>
                                </tr>
                                <tr ng-show=""viewingImage.AltText"">
                                    <th>Alt Text</th>
                                    <td>{{viewingImage.AltText}}</td>
                                </tr>
                                <tr ng-show=""viewingImage.Tags.length > 0"">
                                    <th>Tags</th>
                                    <td><span class=""badge badge-info mr-1"" ng-repeat=""tag in viewingImage.Tags track by tag.TagId"">{{tag.Name}}</span></td>
                                </tr>
                                <tr ng-show=""viewingImage.Width && viewingImage.Height"">
                           ");
            WriteLiteral(@"         <th>Dimensions</th>
                                    <td>{{viewingImage.Width}} &times; {{viewingImage.Height}} px</td>
                                </tr>
                                <tr>
                                    <th>File Size</th>
                                    <td>{{formatFileSize(viewingImage.FileSize)}}</td>
                                </tr>
                                <tr>
                                    <th>Content Type</th>
                                    <td><span class=""badge badge-secondary"">{{viewingImage.ContentType}}</span></td>
                                </tr>
                                <tr data-testid=""image-view-created"">
                                    <th>Created</th>
                                    <td>
                                        <span ng-attr-title=""{{assetDateTitle('Created', viewingImage.Created, viewingImage.CreatedBy)}}"">{{assetLocalTime(viewingImage.Created)}}</span>
                          ");
            WriteLiteral(@"              <span class=""text-muted"" ng-show=""viewingImage.CreatedBy"">by {{viewingImage.CreatedBy}}</span>
                                    </td>
                                </tr>
                                <tr data-testid=""image-view-changed"">
                                    <th>Changed</th>
                                    <td>
                                        <span ng-attr-title=""{{assetDateTitle('Changed', viewingImage.Changed, viewingImage.ChangedBy)}}"">{{assetLocalTime(viewingImage.Changed)}}</span>
                                        <span class=""text-muted"" ng-show=""viewingImage.ChangedBy"">by {{viewingImage.ChangedBy}}</span>
                                    </td>
                                </tr>
                                <tr ng-show=""viewingImage.CopyrightText"">
                                    <th>Copyright</th>
                                    <td>
                                        <a ng-if=""viewingImage.CopyrightUrl"" href=""{{viewi");
            WriteLiteral(@"ngImage.CopyrightUrl}}"" target=""_blank"" rel=""noopener"">{{viewingImage.CopyrightText}}</a>
                                        <span ng-if=""!viewingImage.CopyrightUrl"">{{viewingImage.CopyrightText}}</span>
                                    </td>
                                </tr>
                            </tbody>
                        </table>
                    </div>
                </div>
                <div class=""modal-footer"">
                    <div class=""btn-group"">
                        <button type=""button"" class=""btn btn-primary"" ng-click=""imageViewModal.close()""><i class=""fas fa-fw fa-xmark""></i> Close</button>
                    </div>
                </div>
            </div>
        </div>
    </div>

    <!-- Upload: the shared image and file picker, opened on its upload form alone (#24303) -->
    ");
#nullable restore
#line 409 "\Views\Admin\Images.cshtml"
Write(await Html.PartialAsync("Modals/ImagePickerModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal
    {
        ModalId = "UploadAssetModal",
        Title = "Upload New " + kindLabel,
        JSManager = "uploadAssetPickerManager"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    <!-- Edit Image Modal -->\r\n    <div class=\"modal\" id=\"editImageModal\" data-backdrop=\"static\" tabindex=\"-1\" aria-labelledby=\"editImageModalLabel\" ng-class=\"{ \'modal-fullscreen\': imageEditModal.isMaximized, \'modal-no-fullscreen\': !imageEditModal.isMaximized }\">\r\n        <div class=\"modal-dialog modal-xl\">\r\n            <div class=\"modal-content\">\r\n                <div class=\"modal-header\">\r\n                    <h5 class=\"modal-title\" id=\"editImageModalLabel\"><i class=\"far fa-fw fa-pen-to-square\"></i> Edit ");
#nullable restore
#line 420 "\Views\Admin\Images.cshtml"
                                                                                                  Write(kindLabel);

#line default
#line hidden
#nullable disable
            WriteLiteral("</h5>\r\n                    <a class=\"close mr-0 pr-2\" style=\"line-height:2em;font-size:1em\" ng-show=\"!imageEditModal.isMaximized\" ng-click=\"imageEditModal.maximize()\" title=\"Maximize\">\r\n                        <i class=\"fa fa-lg fa-expand\"></i>\r\n                    </a>\r\n                    <a class=\"close mr-0 pr-2\" style=\"line-height:2em;font-size:1em\" ng-show=\"imageEditModal.isMaximized\" ng-click=\"imageEditModal.restore()\" title=\"Restore\">\r\n                        <i class=\"fa fa-lg fa-compress\"></i>\r\n                    </a>\r\n                    <button type=\"button\" class=\"close\" data-dismiss=\"modal\" aria-label=\"Close\" ng-click=\"hideEditForm()\">\r\n                        <span aria-hidden=\"true\">&times;</span>\r\n                    </button>\r\n                </div>\r\n                <div class=\"modal-body image-modal-compact\" id=\"editImageModalBody\">\r\n                    <div class=\"row mb-3\" ng-if=\"edit.image\">\r\n                        <div class=\"col-lg-6 mb-3 mb-lg-0\">\r\n                   ");
            WriteLiteral("         <div class=\"card h-100\">\r\n                                <div class=\"card-body text-center\">\r\n                                    <h6 class=\"card-title text-left mb-3\"><i");
            BeginWriteAttribute("class", " class=\"", 37127, "\"", 37178, 2);
            WriteAttributeValue("", 37135, "far", 37135, 3, true);
#nullable restore
#line 444 "\Views\Admin\Images.cshtml"
WriteAttributeValue(" ", 37138, isImageMode ? "fa-image" : "fa-file", 37139, 39, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i> Current ");
#nullable restore
#line 444 "\Views\Admin\Images.cshtml"
                                                                                              Write(kindLabel);

#line default
#line hidden
#nullable disable
            WriteLiteral("</h6>\r\n");
#nullable restore
#line 445 "\Views\Admin\Images.cshtml"
                                     if (isImageMode) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <img ng-src=\"/api/SharedAssets/{{edit.image.SharedAssetId}}/File?cb={{edit.image._cacheBuster}}\"\r\n                                             alt=\"{{edit.image.AltText || edit.image.Name}}\"\r\n                                             style=\"max-height:200px;max-width:100%;\" />\r\n");
#nullable restore
#line 449 "\Views\Admin\Images.cshtml"
                                    }
                                    else {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <div class=\"py-3\">\r\n                                            <span ng-bind-html=\"IconHelper.getIcon(getFileTypeIcon(edit.image.ContentType, edit.image.FileName) + \' fa-4x text-muted\')\"></span>\r\n                                            <p class=\"mt-2 mb-0\"><strong>{{edit.image.FileName}}</strong></p>\r\n                                        </div>\r\n");
#nullable restore
#line 454 "\Views\Admin\Images.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </div>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-lg-6\">\r\n                            <div class=\"card h-100\">\r\n                                <div class=\"card-body py-3 px-3\">\r\n                                    <h6 class=\"card-title mb-2\"><i class=\"far fa-arrow-rotate-left\"></i> Replace ");
#nullable restore
#line 461 "\Views\Admin\Images.cshtml"
                                                                                                             Write(kindLabel);

#line default
#line hidden
#nullable disable
            WriteLiteral(" File</h6>\r\n                                    <p class=\"small text-muted mb-2\">Upload a new file to replace the current ");
#nullable restore
#line 462 "\Views\Admin\Images.cshtml"
                                                                                           Write(assetKind);

#line default
#line hidden
#nullable disable
            WriteLiteral(". All metadata (name, title, tags, etc.) will be preserved.</p>\r\n                                    <div ng-hide=\"edit.replaceFile\">\r\n                                        <button type=\"button\" class=\"btn btn-primary btn-sm\" onclick=\"document.getElementById(\'editReplaceFileInput\').click();\">\r\n                                            <i class=\"far fa-upload\"></i> Choose Replacement File\r\n                                        </button>\r\n");
#nullable restore
#line 466 "\Views\Admin\Images.cshtml"
                                         if (isImageMode) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                            <input type=\"file\" id=\"editReplaceFileInput\" accept=\"image/png,image/jpeg,image/gif,image/webp,image/svg+xml\"\r\n                                                   onchange=\"angular.element(this).scope().onEditReplaceFileSelected(this)\"\r\n                                                   style=\"display:none;\" />\r\n");
#nullable restore
#line 470 "\Views\Admin\Images.cshtml"
                                        }
                                        else {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                            <input type=\"file\" id=\"editReplaceFileInput\"\r\n                                                   onchange=\"angular.element(this).scope().onEditReplaceFileSelected(this)\"\r\n                                                   style=\"display:none;\" />\r\n");
#nullable restore
#line 474 "\Views\Admin\Images.cshtml"
                                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    </div>\r\n                                    <div ng-show=\"edit.replaceFile\">\r\n                                        <div class=\"d-flex align-items-center\">\r\n");
#nullable restore
#line 478 "\Views\Admin\Images.cshtml"
                                             if (isImageMode) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                <img ng-src=\"{{edit.replacePreviewUrl}}\" alt=\"New file preview\" style=\"max-height:80px;max-width:120px;\" class=\"mr-3 border rounded\" />\r\n");
#nullable restore
#line 480 "\Views\Admin\Images.cshtml"
                                            }
                                            else {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                <div class=\"mr-3 text-center\" style=\"width:120px;\">\r\n                                                    <i class=\"far fa-file fa-2x text-muted\"></i>\r\n                                                </div>\r\n");
#nullable restore
#line 484 "\Views\Admin\Images.cshtml"
                                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                            <div>\r\n                                                <strong>{{edit.replaceFile.name}}</strong>\r\n                                                <small class=\"d-block text-muted\">{{formatFileSize(edit.replaceFile.size)}} &middot; {{edit.replaceFile.type}}</small>\r\n                                                <button type=\"button\" class=\"btn btn-primary btn-sm mt-1\" ng-click=\"submitReplaceFile()\" ng-disabled=\"edit.isReplacing\">\r\n                                                    <span class=\"ng-hide\" ng-show=\"edit.isReplacing\"><i class=\"far fa-fw fa-spinner fa-spin\"></i></span><span class=\"ng-hide\" ng-show=\"!edit.isReplacing\"><i class=\"far fa-fw fa-arrow-rotate-left\"></i></span>\r\n                                                    {{edit.isReplacing ? \'Replacing...\' : \'Replace Now\'}}\r\n                                                </button>\r\n                                                <button type=\"button\" class=\"btn btn-secondary btn-sm mt-1 ml-1\" ng-clic");
            WriteLiteral(@"k=""clearReplaceFile()"" ng-disabled=""edit.isReplacing"">Cancel</button>
                                            </div>
                                        </div>
                                    </div>
                                    <div class=""alert alert-danger py-1 px-2 mt-2 mb-0"" ng-show=""edit.replaceError"">
                                        <small><i class=""far fa-circle-exclamation""></i> {{edit.replaceError}}</small>
                                    </div>
                                </div>
                            </div>
                        </div>
                    </div>

                    <!-- Metadata Fields -->
                    <div class=""image-modal-form-grid"">
                        <div class=""form-group"">
                            <label for=""editTitle""><strong>Title</strong><span class=""image-modal-tip"" data-tooltip=""Optional. Max 512 characters. The human-readable display name.""><i class=""far fa-circle-info"" aria-hidden=""true""></i></");
            WriteLiteral(@"span></label>
                            <input type=""text"" class=""form-control"" id=""editTitle"" ng-model=""edit.title""
                                   placeholder=""Display title shown to users""
                                   maxlength=""512""
                                   title=""Optional. Max 512 characters."" />
                            <small class=""form-text text-muted"">Shown in the library and preview. Leave blank to fall back to the slug.</small>
                        </div>
                        <div class=""form-group form-group--full"">
                            <label for=""editName""><strong>Slug</strong> <span class=""text-danger"">*</span><span class=""image-modal-tip"" data-tooltip=""Required. Max 256 characters. Use lowercase letters, numbers, and hyphens.""><i class=""far fa-circle-info"" aria-hidden=""true""></i></span></label>
                            <input type=""text"" class=""form-control"" id=""editName"" ng-model=""edit.name""
                                   ng-class=""{'is-i");
            WriteLiteral(@"nvalid': edit.nameError}""
                                   placeholder=""url-safe-slug""
                                   maxlength=""256""
                                   title=""Required. Max 256 characters. Lowercase letters, numbers, hyphens."" />
                            <div class=""invalid-feedback"" ng-show=""edit.nameError"">{{edit.nameError}}</div>
                            <div class=""alert alert-warning py-1 px-2 mt-1 mb-0"" ng-show=""edit.nameChanged"">
                                <small><i class=""far fa-fw fa-triangle-exclamation""></i> Renaming will break all existing <strong>{{'{ndi}/' + edit.originalName}}</strong> references. Make sure to update them.</small>
                            </div>
                            <small class=""form-text text-muted"">URL-safe identifier used in references and links.</small>
                        </div>
                        <div class=""form-group"">
                            <label for=""editAltText"">Alt Text<span class=""image-modal-ti");
            WriteLiteral(@"p"" data-tooltip=""Optional. Max 512 characters.""><i class=""far fa-circle-info"" aria-hidden=""true""></i></span></label>
                            <input type=""text"" class=""form-control"" id=""editAltText"" ng-model=""edit.altText""
                                   placeholder=""Descriptive text for accessibility""
                                   maxlength=""512""
                                   title=""Optional. Max 512 characters."" />
                            <small class=""form-text text-muted"">Accessibility text for screen readers.</small>
                        </div>
                        <div class=""form-group form-group--full"">
                            <label for=""editDescription"">Description<span class=""image-modal-tip"" data-tooltip=""Optional internal note.""><i class=""far fa-circle-info"" aria-hidden=""true""></i></span></label>
                            <textarea class=""form-control"" id=""editDescription"" ng-model=""edit.description""
                                      rows=""2"" placehol");
            WriteLiteral("der=\"Optional description\"\r\n                                      title=\"Optional internal note.\"></textarea>\r\n                            <small class=\"form-text text-muted\">Internal description visible in the ");
#nullable restore
#line 536 "\Views\Admin\Images.cshtml"
                                                                                                Write(kindLabel);

#line default
#line hidden
#nullable disable
            WriteLiteral(@" Library detail panel.</small>
                        </div>
                        <div class=""form-group"">
                            <label for=""editCopyrightText"">Copyright<span class=""image-modal-tip"" data-tooltip=""Optional. Max 512 characters.""><i class=""far fa-circle-info"" aria-hidden=""true""></i></span></label>
                            <input type=""text"" class=""form-control"" id=""editCopyrightText"" ng-model=""edit.copyrightText""
                                   placeholder=""Optional copyright text""
                                   maxlength=""512""
                                   title=""Optional. Max 512 characters."" />
                        </div>
                        <div class=""form-group"">
                            <label for=""editCopyrightUrl"">Copyright Link<span class=""image-modal-tip"" data-tooltip=""Optional URL. Max 1024 characters.""><i class=""far fa-circle-info"" aria-hidden=""true""></i></span></label>
                            <input type=""url"" class=""form-control"" i");
            WriteLiteral(@"d=""editCopyrightUrl"" ng-model=""edit.copyrightUrl""
                                   placeholder=""Optional copyright URL""
                                   maxlength=""1024""
                                   title=""Optional URL. Max 1024 characters."" />
                        </div>
                        <div class=""form-group form-group--full"" id=""editImageTagsGroup"">
                            ");
#nullable restore
#line 561 "\Views\Admin\Images.cshtml"
                       Write(await Html.PartialAsync("Parts/Tags", new Gallerel.WebClientCore.Models.Parts.TagsPart
                            {
                                DisplayName = kindLabel,
                                NgModel = "edit.uiSelectTags",
                                JSManager = "editSelectDirectorTags",
                                Id = "EditImageTags",
                                AppendToParent = "#editImageTagsGroup"
                            }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                        </div>
                    </div>
                    <!-- Read-only File Info -->
                    <div class=""card bg-light mt-3"" ng-show=""edit.image"">
                        <div class=""card-body py-2 px-3"">
                            <h6 class=""card-title mb-2""><i class=""far fa-circle-info""></i> File Info</h6>
                            <div class=""row"">
                                <div class=""col-6 col-md-3"" ng-show=""edit.image.Width && edit.image.Height"">
                                    <small class=""text-muted d-block"">Dimensions</small>
                                    <span>{{edit.image.Width}} &times; {{edit.image.Height}} px</span>
                                </div>
                                <div class=""col-6 col-md-3"" ng-show=""edit.image.FileSize"">
                                    <small class=""text-muted d-block"">File Size</small>
                                    <span>{{formatFileSize(edit.image.FileSize)}}</span>
          ");
            WriteLiteral(@"                      </div>
                                <div class=""col-6 col-md-3"" ng-show=""edit.image.ContentType"">
                                    <small class=""text-muted d-block"">Content Type</small>
                                    <span class=""badge badge-secondary"">{{edit.image.ContentType}}</span>
                                </div>
                            </div>
                        </div>
                    </div>
                </div>
                <div class=""modal-footer"">
                    <button type=""button"" class=""btn btn-primary"" ng-click=""copyEditReference()"" title=""Copy {ndi}/name reference""
                            ng-disabled=""edit.nameError"">
                        <i class=""far fa-fw fa-copy""></i> Copy Reference
                    </button>
                    <button type=""button"" class=""btn btn-secondary"" data-dismiss=""modal"" ng-click=""hideEditForm()"">Cancel</button>
                    <button type=""button"" class=""btn btn-success"" n");
            WriteLiteral(@"g-click=""submitEdit()""
                            ng-disabled=""!edit.name || edit.nameError || edit.isSubmitting"">
                        <span class=""ng-hide"" ng-show=""edit.isSubmitting""><i class=""far fa-fw fa-spinner fa-spin""></i></span><span class=""ng-hide"" ng-show=""!edit.isSubmitting""><i class=""far fa-fw fa-check""></i></span>
                        {{edit.isSubmitting ? 'Saving...' : 'Save'}}
                    </button>
                </div>
            </div>
        </div>
    </div>

    <!-- Toast notification -->
    <div id=""imageToast"" class=""toast"" role=""alert"" aria-live=""assertive"" aria-atomic=""true""
         data-delay=""2000"" style=""position:fixed;bottom:20px;right:20px;z-index:9999;"">
        <div class=""toast-body bg-success text-white rounded"">
            <i class=""far fa-circle-check""></i> {{toastMessage}}
        </div>
    </div>

</div>
");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
        public Views_Admin_Images()
        {
        }
    }
}
#pragma warning restore 1591
