#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Http;
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
    using global::Microsoft.Extensions.Configuration;
    using global::Gallerel.WebClientCore.Models;
    using global::Microsoft.AspNetCore.Authorization;
    using global::Gallerel.WebClientCore.Models.Modals;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Models.Panels;
    using global::Gallerel.WebClientCore.Models.Panels.Footers;
    using global::Gallerel.WebClientCore.Models.Cards;
    using Gallerel.Libraries.Authorization.Policies;
    using WebOptimizer.Taghelpers;
    using Gallerel.Libraries.Model;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore.Extensions;
    #line (1,2)-(1,37) "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\_ViewImports.cshtml"
    using Gallerel.WebClientCore.Helpers;

    #line default
    #line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/IntegrationPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_IntegrationPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryIntegrationViewModel>
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "af29720c8d4d086e7450f24092de4b0f1136977f4c0f2c7ce6a21e8111a044054250", async() => {
                WriteLiteral("\r\n");
#nullable restore
#line 3 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
    WriteLiteral("var integrationModel = " + ViewBag.IntegrationModel + ";");

#line default
#line hidden
#nullable disable
            }
            );
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n<div");
            BeginWriteAttribute("ng-init", " ng-init=\"", 201, "\"", 387, 5);
            WriteAttributeValue("", 211, "init(", 211, 5, true);
#nullable restore
#line 5 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
WriteAttributeValue("", 216, Html.JsonIdOrNull(), 216, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 236, ",", 236, 1, true);
#nullable restore
#line 5 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
WriteAttributeValue(" ", 237, Html.IfPrintTrueOrFalse(Html.IsPermitted(PermissionObjectTypes.RelationsIntegrationRelation, _scopedSettings.Settings)), 238, 148, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 386, ")", 386, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n    ");
#nullable restore
#line 7 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal
{
    ModalId = "DuplicateModal",
    AriaLabelledBy = "duplicateModal",
    Icon = "<i class=\"far fa-fw fa-clone\"></i>",
    Title = "Duplicate Integration: {{integration.Name}}",
    Text = "Integration",
    JSManager = "duplicateManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 19 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
{
    ConfirmModalId = "ConfirmModalClose",
    AriaLabelledBy = "confirmModalClose",
    Icon = "<i class=\"far fa-fw fa-exclamation-triangle\"></i>",
    Title = "Unsaved Changes",
    Text = "You have unsaved changes that will be lost. Are you sure you want to leave without saving?",
    YesClick = "confirmClose()"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 28 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
{
    ConfirmModalId = "ConfirmModalDelete",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Delete",
    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
    Text = "Are you sure you want to Delete Integration: <strong>{{integration.Name}}</strong>?",
    YesClick = "deleteIntegration()"    
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 37 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
{
    ConfirmModalId = "ConfirmModalRestore",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Restore",
    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
    Text = "Are you sure you want to Restore Integration: <strong>{{integration.Name}}</strong>?",
    YesClick = "restoreIntegration()"    
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 46 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/ServiceModal", new StandardArtifactRenamingEditModal
{
    ModalId = "EditModalServices",
    Icon = "<i class=\"far fa-fw fa-gear\"></i>",
    Title = "Assign Services for Integration: {{integration.Name?integration.Name:integrationId>0?'Edit Integration':'Add Integration'}}",
    JSManager = "serviceManager",
    ArtifactRenaming = false    
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 55 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/ContractModal", new StandardArtifactRenamingEditModal
{
    ModalId = "EditModalContracts",    
    Title = "Assign Contracts to Integration: {{integration.Name}}",
    Icon = "<i class=\"far fa-fw fa-handshake\"></i>",
    JSManager = "contractsManager",    
    ArtifactRenaming = false
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 63 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/LogViewModal", new StandardEditModal
{
    ModalId = "EditLogViews",
    Title = "Assign Log Views to Integration: {{integration.Name}}",
    Icon = "<i class=\"far fa-fw fa-search\"></i>",
    JSManager = "logViewsManager"    
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 70 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/MonitorViewModal", new StandardEditModal
{    
    ModalId = "EditMonitorViews",
    Title = "Assign Monitor Views to Integration: {{integration.Name}}",
    Icon = "<i class=\"far fa-fw fa-display\"></i>",
    JSManager = "monitorViewsManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    \r\n");
#nullable restore
#line 76 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
     if (!ViewBag.DisableCustomFields)
    {
#line default
#line hidden
#nullable disable
#nullable restore
#line 78 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
   Write(await Html.PartialAsync("Modals/CustomFieldModal", new StandardEditModal
{    
    ModalId = "EditModalCustomFields",
    Title = "Assign Custom Fields to Integration: {{integration.Name}}",
    Icon = "<i class=\"far fa-fw fa-paint-roller\"></i>",
    JSManager = "customFieldsManager"    
}));

#line default
#line hidden
#nullable disable
#nullable restore
#line 85 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 86 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/CustomMetaDataAttachmentModal", new StandardEditModal
{
    ModalId = "CustomMetaDataAttachmentModal",
    Title = "Editing Attachments for '{{title}}' on '{{manager.repositoryItem.Name}}'",
    JSManager = "customMetaDataManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 92 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/SplitEditorModal", new StandardEditModal
{
    ModalId = "SplitEditorModal",
    Title = "Editing '{{splitEditor.title}}' on '{{manager.repositoryItem.Name}}'",
    JSManager = "customMetaDataManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 98 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal
{
    ModalId = "CmdImagePickerModal",    
    Title = "Choose Image",
    JSManager = "customMetaDataManager.cmdImagePicker"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 103 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Parts/IsDeletedPart", new IsDeletedPart
{
    Name = "integration",
    DisplayName = "Integration"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 107 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
     if (Html.IsPartActive(GallerelFeatures.Mapify))
    {
#line default
#line hidden
#nullable disable
#nullable restore
#line 109 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
   Write(await Html.PartialAsync("Admin/Repository/_ComponentTypeEditOverlay"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 110 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
   Write(await Html.PartialAsync("Modals/IconPickerModal", new StandardViewModal
       {
        ModalId = "IconPickerComponentType",
        AriaLabelledBy = "iconPickerComponentType",
        Title = "Select Icon",
        JSManager = "ctIconPickerManager"
    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 116 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 117 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel
{
    JSManager = "apiCalls",
    InitLoading = true
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    <div class=\"card mb-3\">\r\n        <div class=\"card-header\">\r\n            <nav>\r\n                <div class=\"nav nav-tabs card-header-tabs\">\r\n                    <a class=\"nav-item nav-link active\" data-toggle=\"tab\" href=\"#general-tab\"><i class=\"fas fa-fw fa-info\"></i> General</a>\r\n");
#nullable restore
#line 127 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                     if (Html.IsPermitted(PermissionObjectTypes.RelationsIntegrationRelation, _scopedSettings.Settings))
                    {
#line default
#line hidden
#nullable disable
            WriteLiteral("                        <a class=\"nav-item nav-link ng-hide\" ng-show=\"integrationAvailable || addIntegration\" data-toggle=\"tab\" href=\"#relations-tab\"><gallerel-icon></gallerel-icon> Relations</a>\r\n");
#nullable restore
#line 129 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </div>\r\n            </nav>\r\n        </div>\r\n        <div class=\"card-body\">\r\n            <div class=\"tab-content\">\r\n                <div id=\"general-tab\" class=\"tab-pane active\">\r\n                    <div class=\"row ng-hide\" ng-show=\"integrationAvailable || addIntegration\">\r\n                        <div class=\"col-12 col-lg-8\">\r\n                            ");
#nullable restore
#line 138 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                       Write(await Html.PartialAsync("Parts/IntegrationMainPart", Model, new ViewDataDictionary(ViewData) { { "BaseId", "Integration" } }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                        <div class=\"col-12 col-lg-4 n-card-container mt-3 mt-lg-0\">\r\n");
#nullable restore
#line 141 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                             if (Html.IsPermitted(PermissionObjectTypes.AdministrationLogViews, _scopedSettings.Settings))
                            {
#line default
#line hidden
#nullable disable
#nullable restore
#line 143 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                           Write(await Html.PartialAsync("Cards/LogViewsCard", new RepositoryEditCard
                           {
                              Title = "Log Views",
                              JSManager = "logViewsManager",
                              NgModel = "integration.LogViews"
                           }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 148 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            ");
#nullable restore
#line 149 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                       Write(await Html.PartialAsync("Cards/MonitorViewsCard", new RepositoryEditCard
                       {
                          Title = "Monitor Views",
                          JSManager = "monitorViewsManager",
                          NgModel = "integration.MonitorViews"                          
                        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                            ");
#nullable restore
#line 155 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                       Write(await Html.PartialAsync("Cards/ServicesCard", new RepositoryHasSystemEditCard
                       {
                          Title = "Services",
                          JSManager = "serviceManager",
                          NgModel = "integration.Services",
                          PermittedCreateOrModify = Html.IsPermittedCreateOrModify(PermissionObjectTypes.LibraryServices, "addIntegration", "integrationAvailable")
                        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 161 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                           if (ViewBag.UseContracts)
                           {
#line default
#line hidden
#nullable disable
#nullable restore
#line 163 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                          Write(await Html.PartialAsync("Cards/ContractsCard", new RepositoryHasSystemEditCard
                          {
                              Title = "Contracts",
                              JSManager = Html.IsPermitted(PermissionObjectTypes.PickersIntegrationContractPicker, _scopedSettings.Settings) ? "contractsManager" : null,
                              NgModel = "integration.Contracts",
                              PermittedCreateOrModify = Html.IsPermittedCreateOrModify(PermissionObjectTypes.LibraryServices, "addIntegration", "integrationAvailable")
                            }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 169 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                           }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 171 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                             if (!ViewBag.DisableCustomFields)
                            {
#line default
#line hidden
#nullable disable
#nullable restore
#line 173 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                           Write(await Html.PartialAsync("Cards/CustomFieldsCard", new RepositoryExtentionsEditCard()
                           {
                             Title = "Custom Fields",
                             JSManager = "customFieldsManager",                              
                             PermittedCreateOrModify = Html.IsPermittedCreateOrModify(PermissionObjectTypes.LibraryCustomFields, "addIntegration", "integrationAvailable"),
                             NgModel = "integration.CustomFields"
                           }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 179 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            ");
#nullable restore
#line 180 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                       Write(await Html.PartialAsync("Cards/DocumentationCard", new DocumentationCard()
                       {
                          EntityType = Gallerel.Libraries.Model.Config.Types.ArticleLinkEntityType.Integration,
                          NgEntityId = "integrationId",
                          EntityDisplayName = "Integration",
                          EntityModifyPermission = PermissionObjectTypes.RelationsIntegrationArticleLinkModify
                        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n                    ");
#nullable restore
#line 187 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
               Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestoreAccessPanel", new SaveAndCloseWithDeleteAndRestoreAccessPanel
               {
                  CloseLink = Url.Action("Integrations", "Repository"),
                  ModelName = "integration",
                  NgIsAdd = "addIntegration",
                  NgShow = "integrationAvailable || addIntegration",
                  NgMissing = "!integrationAvailable && !addIntegration",
                  IsPermitedModify = Model.PermittedCreateOrModify.IsPermittedModify,
                  IsPermitedCreate = Model.PermittedCreateOrModify.IsPermittedCreate,
                  PermittedCreateOrModify = Model.PermittedCreateOrModify,
                  InsideCard = true
                }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div id=\"relations-tab\" class=\"tab-pane\">\r\n                    <div class=\"card\" ng-if=\"integrationAvailable\">\r\n                        <div class=\"card-header\">\r\n                            <nav>\r\n                                <div class=\"nav nav-tabs card-header-tabs ng-hide\" ng-show=\"true\">\r\n");
#nullable restore
#line 201 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                                     if (Html.IsPermitted(PermissionObjectTypes.RelationsIntegrationRelation, _scopedSettings.Settings))
                                    {
#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"nav-item nav-link bg-dark-active active\" data-toggle=\"tab\" href=\"#monitor-views-tab\"><i class=\"far fa-fw fa-display\"></i> Monitor Views ({{unfilteredNumberOfItems.monitorViews}})</a>\r\n");
#nullable restore
#line 203 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </div>\r\n                            </nav>\r\n                        </div>\r\n                        <div class=\"tab-content\">\r\n                            <div id=\"monitor-views-tab\" class=\"tab-pane active\">\r\n                                ");
#nullable restore
#line 209 "C:\DEV\GitHub\Gallerel\src\Gallerel.WebClientCore\Areas\Admin\Views\Shared\Admin\Repository\IntegrationPartial.cshtml"
                           Write(await Html.PartialAsync("Parts/Tables/MonitorViewsRelationTable"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryIntegrationViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
