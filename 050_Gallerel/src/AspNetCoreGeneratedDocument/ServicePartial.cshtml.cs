/*
 * Renders the admin page for one service as HTML for an AngularJS client, and most of the
 * behaviour lives in the browser. ExecuteAsync first settles a few server-side flags: one
 * create-or-modify permission, whether BPMs show, and which tab is active. It then writes an outer
 * element whose ng-init starts the client with the service id and the BPM flag. After that come
 * all the hidden dialogs, a card whose General tab holds the main service part and side cards, and
 * a footer panel, each written in order. The permission result and the ViewBag flags are shared by
 * several dialogs and cards, so paired pieces always appear or vanish together.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Permissions = global::Gallerel.Libraries.Model.Config.Permissions;
    using Types = global::Gallerel.Libraries.Model.Config.Types;
    #line default
    using System;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;

    /// <summary>
    /// Records the view path as this page's identifier, which is how view lookup finds it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/ServicePartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_ServicePartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryServiceViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page in document order, awaiting each partial before writing the next,
        /// so the markup keeps the order of the statements below.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            
  
    // Computed once and reused by the Integrations, Transport Contracts, Custom Fields and
    // Contracts cards and by the footer, so all of them act on a single permission decision. The
    // two strings name client-side scope flags that also appear in the ng-show expressions further
    // down.
    var permittedServiceCreateOrModify = Html.IsPermittedCreateOrModify(Permissions.PermissionObjectTypes.Service, "addService", "serviceAvailable");
    
    // With &&, the permission check runs only when the BPM part is active. The result is used
    // twice: it is passed to the client's init call and it gates the BPMs card. That way the
    // client and the server agree on whether BPM data is in play.
    bool showBpms = Html.IsPartActive(GallerelFeatures.BPM) && Html.IsPermitted(Permissions.PermissionObjectTypes.ServiceBpmAdapter, _scopedSettings.Settings);
    
    // This string becomes part of the class attribute on both the General tab link and its pane,
    // so the link and the pane are highlighted together or not at all.
    string showTabGeneral = "";
    string show = "";

    // A dynamic comparison: only a ViewBag value equal to true takes this branch, and any other
    // value makes the General tab active.
    if (ViewBag.ShowTabRelations == true)
    {
        showTabGeneral = "active";
    }
    else
    {
        // General is the only tab on this page, so its link and pane carry "active" in both
        // branches.
        showTabGeneral = "active";
    }

#line default
#line hidden
#nullable disable
            // The outer element's ng-init calls the client's init with two arguments: first the
            // service id (or null), then the BPM flag after a comma and a space.
            WriteLiteral("<div");
            // The attribute is written piece by piece; pieces marked true are written as-is, and
            // computed pieces marked false are HTML-encoded.
            BeginWriteAttribute("ng-init", " ng-init=\"", 684, "\"", 751, 5);
            WriteAttributeValue("", 694, "init(", 694, 5, true);
#nullable restore
#line 23 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
WriteAttributeValue("", 699, Html.JsonIdOrNull(), 699, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 719, ",", 719, 1, true);
            // Passing showBpms here means the client sees the same value that decides whether the
            // BPMs card is rendered.
            WriteAttributeValue(" ", 720, 
#nullable restore
#line 23 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                        Html.JsonTrueFalse(showBpms)

#line default
#line hidden
#nullable disable
            , 721, 29, false);
            WriteAttributeValue("", 750, ")", 750, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    ");
#nullable restore
#line 24 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// The dialogs below are rendered hidden up front and opened from the client. A dialog and a card
// that carry the same JSManager name work through one client manager object.
Write(await Html.PartialAsync("Modals/Repository/EditIntegrationModal", new Gallerel.WebClientCore.Models.Modals.EditRepositoryItemModal { ModalId = "EditIntegrationModal", AriaLabelledBy = "editIntegrationModal", Title = "Edit Integration", Text = "Integration", JSManager = "editIntegrationManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 26 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
Write(await Html.PartialAsync("Modals/Repository/EditSystemModal", new Gallerel.WebClientCore.Models.Modals.EditRepositoryItemModal { ModalId = "EditSystemModal", AriaLabelledBy = "editSystemModal", Title = "Edit System", Text = "System", JSManager = "editSystemManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 28 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// Text in double braces, such as {{service.Name}}, is interpolated by Angular in the browser, not
// on the server.
Write(await Html.PartialAsync("Modals/DuplicateModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal { ModalId = "DuplicateModal", AriaLabelledBy = "duplicateModal", Title = "Duplicate Service: {{service.Name}}?", Icon = "<i class=\"far fa-fw fa-clone\"></i>", Text = "Service", JSManager = "duplicateManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 30 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// The delete text embeds markup. Its warning is hidden until c4Usages holds entries, and then it
// lists the diagrams that will lose this service. Yes calls deleteService().
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to Delete Service: <strong>{{service.Name}}</strong>? <div class=\"alert alert-warning mt-2 mb-0 ng-hide\" ng-show=\"c4Usages.length > 0\" data-testid=\"delete-c4-usages\">It is used in {{c4Usages.length}} C4 diagram(s): <span ng-bind=\"c4UsageNames()\"></span>. Deleting it removes it from those diagrams.</div>", YesClick = "deleteService()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 32 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// Changing direction drops relations with other services. No calls resetDirectionOfService(), so
// declining restores the previous direction on the client.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal { ConfirmModalId = "ConfirmModalChangeDirection", AriaLabelledBy = "confirmModalChangeDirection", Title = "Confirm intent to change Direction", Text = "Are you sure you want to change the Direction of the Service: <strong>{{service.Name}}</strong>?<br/>Relations with other Services is lost.", YesClick = "changeDirectionOfService()", NoClick = "resetDirectionOfService()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 34 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// Changing the system drops relations with services inside that system; No calls
// resetSystemOfService() to put the old system back.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal { ConfirmModalId = "ConfirmModalChangeSystem", AriaLabelledBy = "confirmModalChangeSystem", Title = "Confirm intent to change System", Text = "Are you sure you want to change the System of the Service <strong>{{service.Name}}</strong>? Relations with other Services within this System is lost.", YesClick = "changeSystemOfService()", NoClick = "resetSystemOfService()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 36 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// The restore dialog is paired with the IsDeletedPart rendered further down, which works with the
// client's "service" object.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = "Are you sure you want to restore Service: <strong>{{service.Name}}</strong>?", YesClick = "restoreService()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 38 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// ArtifactRenaming is false here. The same manager name, transportContractsManager, is used by the
// Transport Contracts card.
Write(await Html.PartialAsync("Modals/TransportContractModal", new Gallerel.WebClientCore.Models.Modals.StandardArtifactRenamingEditModal { ModalId = "EditModalTransportContracts", Title = "Transport Contracts", Icon = "<i class=\"far fa-fw fa-microchip\"></i>", JSManager = "transportContractsManager", ArtifactRenaming = false }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n\r\n    ");
#nullable restore
#line 41 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// Shares integrationsManager with the Integrations card in the side column.
Write(await Html.PartialAsync("Modals/IntegrationModal", new Gallerel.WebClientCore.Models.Modals.StandardArtifactRenamingEditModal { ModalId = "EditModalIntegrations", Title = "Assign Integrations to Service: {{service.Name}}", Icon = "<i class=\"far fa-fw fa-puzzle-piece\"></i>", JSManager = "integrationsManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 44 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
    // The same DisableCustomFields flag gates the Custom Fields card, so the dialog and the card
    // are both rendered or both left out.
    if (!ViewBag.DisableCustomFields)
    {

#line 46 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
   Write(await Html.PartialAsync("Modals/CustomFieldModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal { ModalId = "EditModalCustomFields", Title = "Assign Custom Fields to Service: {{service.Name}}", Icon = "<i class=\"far fa-fw fa-paint-roller\"></i>", JSManager = "customFieldsManager" }));

#line 47 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 49 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// The inbound and outbound relation dialogs use one partial twice. ModalId, manager and
// NameIdPrefix are what set the two instances apart on the same page.
Write(await Html.PartialAsync("Modals/ServiceModal", new Gallerel.WebClientCore.Models.Modals.StandardArtifactRenamingEditModal { ModalId = "EditModalServiceRelationsInbound", Title = "Assign Inbound Service Relations", JSManager = "serviceRelationsInboundManager", Icon = "<i class=\"far fa-fw fa-gear\"></i>", ArtifactRenaming = false, NameIdPrefix = "Inbound" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 51 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// Outbound counterpart of the previous dialog, with prefix "Outbound" and its own manager.
Write(await Html.PartialAsync("Modals/ServiceModal", new Gallerel.WebClientCore.Models.Modals.StandardArtifactRenamingEditModal { ModalId = "EditModalServiceRelationsOutbound", Title = "Assign Outbound Service Relations", JSManager = "serviceRelationsOutboundManager", Icon = "<i class=\"far fa-fw fa-gear\"></i>", ArtifactRenaming = false, NameIdPrefix = "Outbound" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 53 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// The attachment dialog, the split editor and the image picker all go through
// customMetaDataManager; their titles read manager.repositoryItem.Name on the client.
Write(await Html.PartialAsync("Modals/CustomMetaDataAttachmentModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal { ModalId = "CustomMetaDataAttachmentModal", Title = "Editing Attachments for '{{title}}' on '{{manager.repositoryItem.Name}}'", Icon = "<i class=\"far fa-fw fa-file\"></i>", JSManager = "customMetaDataManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 54 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
Write(await Html.PartialAsync("Modals/SplitEditorModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal { ModalId = "SplitEditorModal", Title = "Editing '{{splitEditor.title}}' on '{{manager.repositoryItem.Name}}'", JSManager = "customMetaDataManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 56 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// This manager path points into a member of customMetaDataManager rather than a manager of its
// own.
Write(await Html.PartialAsync("Modals/ImagePickerModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal { ModalId = "CmdImagePickerModal", Title = "Choose Image", JSManager = "customMetaDataManager.cmdImagePicker" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    \r\n    ");
#nullable restore
#line 58 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
Write(await Html.PartialAsync("Modals/ResourceModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal { ModalId = "EditModalResources", Title = "Assign Resources to Service: {{service.Name}}", Icon = "<i class=\"far fa-fw fa-lightbulb-on\"></i>", JSManager = "resourcesManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 60 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// Name "service" ties the deleted-state part to the client's service object; DisplayName is the
// label the user sees.
Write(await Html.PartialAsync("Parts/IsDeletedPart", new Gallerel.WebClientCore.Models.Parts.IsDeletedPart { Name = "service", DisplayName = "Service" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 62 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// Rendered with a default model; the icon picker that follows uses its own manager,
// ctIconPickerManager.
Write(await Html.PartialAsync("Modals/_ComponentTypeEditModal", new Gallerel.WebClientCore.Models.Modals.ComponentTypeEditModal()));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 63 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
Write(await Html.PartialAsync("Modals/IconPickerModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal { ModalId = "IconPickerComponentType", AriaLabelledBy = "iconPickerComponentType", Title = "Select Icon", JSManager = "ctIconPickerManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 65 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// InitLoading is true, so the panel starts in its loading state under the apiCalls manager.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel { JSManager = "apiCalls", InitLoading = true }));

#line default
#line hidden
#nullable disable
            // The card starts with ng-hide and appears only once Angular finds either
            // serviceAvailable or addService true. The tab strip's ng-show="true" simply reveals
            // it once Angular runs.
            WriteLiteral("\r\n\r\n    <div class=\"card mb-3 ng-hide\" ng-show=\"serviceAvailable || addService\">\r\n        <div class=\"card-header\">\r\n            <nav>\r\n                <div class=\"nav nav-tabs card-header-tabs ng-hide\" ng-show=\"true\">\r\n                    <a");
            BeginWriteAttribute("class", " class=\"", 8396, "\"", 8437, 3);
            WriteAttributeValue("", 8404, "nav-item", 8404, 8, true);
            WriteAttributeValue(" ", 8412, "nav-link", 8413, 9, true);
#nullable restore
#line 73 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// A non-literal piece, so the class value is encoded. It adds "active", as General is the only
// tab.
WriteAttributeValue(" ", 8421, showTabGeneral, 8422, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-toggle=\"tab\" href=\"#general-tab\"><i class=\"fas fa-fw fa-info\"></i> General</a>\r\n                </div>\r\n            </nav>\r\n        </div>\r\n        <div class=\"card-body\">\r\n            <div class=\"tab-content\">\r\n                <div id=\"general-tab\"");
            BeginWriteAttribute("class", " class=\"", 8693, "\"", 8725, 2);
            WriteAttributeValue("", 8701, "tab-pane", 8701, 8, true);
#nullable restore
#line 79 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// Uses the same value as the tab link, keeping the pane's visibility in step with the link's
// highlight.
WriteAttributeValue(" ", 8709, showTabGeneral, 8710, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <div class=\"row\">\r\n                        <div class=\"col-12 col-md-8\">\r\n                            ");
#nullable restore
#line 82 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                       // The new ViewDataDictionary copies the current view data and adds BaseId
                       // and ShowEditRepositoryItems for the main part only. The page's own
                       // ViewData keeps neither key.
                       Write(await Html.PartialAsync("Parts/ServiceMainPart", Model, new ViewDataDictionary(ViewData) { { "BaseId", "Service" }, { "ShowEditRepositoryItems", true } }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                        <div class=\"col-12 col-md-4 n-card-container mt-3 mt-md-0\">\r\n                            ");
#nullable restore
#line 85 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                       // NgModel names the client collection the card shows;
                       // PermittedCreateOrModify passes along the shared permission result.
                       Write(await Html.PartialAsync("Cards/IntegrationsCard", new Gallerel.WebClientCore.Models.Cards.RepositoryEditCard{ Title = "Integrations", JSManager = "integrationsManager", PermittedCreateOrModify = permittedServiceCreateOrModify, NgModel = "service.Integrations" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                            ");
#nullable restore
#line 87 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                       // NgShow "true" keeps this card visible whatever else is on the scope.
                       Write(await Html.PartialAsync("Cards/TransportContractsCard", new Gallerel.WebClientCore.Models.Cards.RepositoryEditCard{ Title = "Transport Contracts", NgShow = "true", JSManager = "transportContractsManager", PermittedCreateOrModify = permittedServiceCreateOrModify, NgModel = "service.TransportContracts" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 89 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                            if (!ViewBag.DisableCustomFields)
                            {

#line 91 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                           // Reuses customFieldsManager from the Custom Fields dialog, under the
                           // same DisableCustomFields gate.
                           Write(await Html.PartialAsync("Cards/CustomFieldsCard", new Gallerel.WebClientCore.Models.Cards.RepositoryExtentionsEditCard{ Title = "Custom Fields", JSManager = "customFieldsManager", PermittedCreateOrModify = permittedServiceCreateOrModify, NgModel = "service.CustomFields" }));

#line 92 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 94 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                             // A dynamic truthiness check on ViewBag, so the Contracts card
                             // appears only when the controller sets UseContracts.
                             if (ViewBag.UseContracts )
                            {

#line 96 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                           // No JSManager is given, and HideSystem is true, presumably because the
                           // service already belongs to a single system in this view.
                           Write(await Html.PartialAsync("Cards/ContractsCard", new Gallerel.WebClientCore.Models.Cards.RepositoryHasSystemEditCard{ Title = "Contracts", NgModel = "service.Contracts", PermittedCreateOrModify = permittedServiceCreateOrModify, HideSystem= true }));

#line 97 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            ");
#nullable restore
#line 98 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                       // This card gets no permission value. WarnOnMissingMonitorView is switched
                       // on, and it shares resourcesManager with the Resources dialog.
                       Write(await Html.PartialAsync("Cards/ResourcesCard", new Gallerel.WebClientCore.Models.Cards.ResourceEditCard{ Title = "Resources", NgShow = "true", JSManager = "resourcesManager", NgModel = "service.Resources", Icon = "<i class='far fa-fw fa-lightbulb-on'></i>", WarnOnMissingMonitorView = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            \r\n");
#nullable restore
#line 100 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
 // Reuses showBpms, so the card exists exactly when the client was told through init that BPMs are
 // shown.
 if (showBpms)
{

#line 102 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                           // NgModel points at a top-level "bpms" collection on the client, not at
                           // a property of service.
                           Write(await Html.PartialAsync("Cards/BPMsCard", new Gallerel.WebClientCore.Models.Cards.RepositoryEditCard{ Title = "BPMs", NgModel = "bpms", NgShow = "true"}));

#line 103 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("                            ");
#nullable restore
#line 104 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
                       // The documentation card finds its articles through the Service entity type
                       // and the client's serviceId. Edits there require ServiceModify rather than
                       // the combined create-or-modify result.
                       Write(await Html.PartialAsync("Cards/DocumentationCard", new Gallerel.WebClientCore.Models.Cards.DocumentationCard{ EntityType = Types.ArticleLinkEntityType.Service, NgEntityId = "serviceId", EntityDisplayName = "Service", EntityModifyPermission = Permissions.PermissionObjectTypes.ServiceModify }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line 111 "Views/Shared/Admin/Repository/ServicePartial.cshtml"
// The footer checks two more permissions itself, ServiceModify and ServiceAdd, alongside the
// shared result. NgShow and NgMissing are exact opposites, so exactly one of the footer and the
// missing-item state shows. Close goes to the Services action of Repository.
Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestoreAccessPanel", new Gallerel.WebClientCore.Models.Panels.Footers.SaveAndCloseWithDeleteAndRestoreAccessPanel { CloseLink = Url.Action("Services", "Repository"), ModelName = "service", NgIsAdd = "addService", NgShow = "serviceAvailable || addService", NgMissing = "!serviceAvailable && !addService", IsPermitedModify = Html.IsPermitted(Permissions.PermissionObjectTypes.ServiceModify, _scopedSettings.Settings), IsPermitedCreate = Html.IsPermitted(Permissions.PermissionObjectTypes.ServiceAdd, _scopedSettings.Settings), PermittedCreateOrModify = permittedServiceCreateOrModify }));

#line default
#line hidden
#nullable disable
            // Closes the outer element that carries ng-init, which keeps every dialog, card and
            // footer inside the init scope.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998

        /// <summary>
        /// Supplies the scoped settings that every IsPermitted call in ExecuteAsync checks against.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Used only to build the footer's close link.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// A helper typed to the page model; the permission, feature and JSON extension calls above
        /// all go through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryServiceViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
