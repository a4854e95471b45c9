/*
 * Renders the detail page for one component type as server-built HTML that the AngularJS
 * controller componentTypeDetailController then drives in the browser. ExecuteAsync first works
 * out whether the user may change C4 Diagram Sets and whether the user is an administrator, and
 * those flags decide which modals and action buttons are written at all; each button and the modal
 * it opens sit under the same flag. The controller's init receives the value of
 * Html.JsonIdOrNull(), and ng-show expressions over its scope then decide what is visible. Partial
 * views supply the message panel, modals, badges, Mapify/Mermaid buttons and the pager.
 */
namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Gallerel.Libraries.Authorization;
    using global::Gallerel.Libraries.Authorization.Authentication;
    using global::Gallerel.Libraries.Authorization.Policies;
    using global::Gallerel.Libraries.Core;
    using global::Gallerel.Libraries.Model;
    using global::Gallerel.Libraries.Model.Config;
    using global::Gallerel.Libraries.Model.Config.Permissions;
    using global::Gallerel.Libraries.Model.Core;
    using global::Gallerel.Libraries.SecretManagement;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Controllers;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Filters;
    using global::Gallerel.WebClientCore.Helpers;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Modals;
    using global::Gallerel.WebClientCore.Models.Panels;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Models.Parts.Tables;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    
    #line default
    #line hidden
    /// <summary>
    /// Registers the class under "/Views/Repository/ComponentTypeDetail.cshtml", the key the view
    /// engine looks it up by. CreateNewOnMetadataUpdate makes a hot-reload edit produce a new class
    /// rather than patch this one in place. The page is typed RazorPage&lt;dynamic&gt;: it reads no
    /// model, and everything it shows about the type comes from the Angular scope.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Repository/ComponentTypeDetail.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Repository_ComponentTypeDetail : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page from top to bottom into the response. The flags are computed once at the
        /// start and reused, so the permission and administrator checks each run once per request
        /// however many blocks depend on them. Static HTML goes out through WriteLiteral unchanged;
        /// values from C# go through Write, which HTML-encodes strings and passes IHtmlContent,
        /// such as partial-view output, as it is.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line (1,2)-(7,4) "/Views/Repository/ComponentTypeDetail.cshtml"
ViewBag.Title = "Repository - Component Type";
// Everything written below becomes the body of the shared layout rather than a page of its own.
Layout = "~/Views/Shared/_Layout.cshtml";

var isMapifyActive = Html.IsPartActive(GallerelFeatures.Mapify);
// True only when the user holds the C4DiagramSet permission under the current scoped settings. It
// alone decides whether the icon picker, edit modal, delete and restore confirmations and the
// Edit, Delete and Restore buttons are written; without it they are absent from the HTML, not
// merely hidden, so the Angular ng-show conditions never come into play for such a user.
var canModifyC4 = Html.IsPermitted(PermissionObjectTypes.C4DiagramSet, _scopedSettings.Settings);
// Only tested inside canModifyC4 blocks below, so permanent delete needs both: an administrator
// without the C4 Diagram Set permission gets neither the Permanently Delete button nor its
// confirmation modal.
var isAdministrator = Html.IsAdministrator();

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
            WriteLiteral("<div ng-controller=\"componentTypeDetailController\"");
            // ng-init is assembled from three parts, the literal "init(", the value of
            // Html.JsonIdOrNull() and the literal ")", which together form a call to the
            // controller's init with that value as its only argument; the 3 passed here is that
            // number of parts.
            BeginWriteAttribute("ng-init", " ng-init=\"", 614, "\"", 650, 3);
            WriteAttributeValue("", 624, "init(", 624, 5, true);
#nullable restore
#line (13,170)-(13,222) "/Views/Repository/ComponentTypeDetail.cshtml"
// Marked non-literal, so it goes through the same Write handling as other C# output, while the two
// parentheses around it are written verbatim.
WriteAttributeValue("", 629, Html.JsonIdOrNull(), 629, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 649, ")", 649, 1, true);
            EndWriteAttribute();
            // The data-testid values on this page carry no styling or behaviour, so tests can find
            // elements by them without depending on CSS classes or text.
            WriteLiteral(" data-testid=\"componenttype-detail\">\r\n\r\n    ");
#nullable restore
#line (15,6)-(15,81) "/Views/Repository/ComponentTypeDetail.cshtml"
// Message panel wired to the apiCalls manager in the Angular scope and created with InitLoading
// set to true. It sits outside the block that stays hidden until componentTypeAvailable is true,
// so it can be seen while that block is still hidden.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "apiCalls", InitLoading = true }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n");
#nullable restore
#line (17,1)-(25,6) "/Views/Repository/ComponentTypeDetail.cshtml"
// Modals for changing the type, written only for users with C4 Diagram Set permission. Each modal
// opened by a data-target has its button in the header toolbar under the same flag, so no button
// ever points at a modal that is missing from the page.
if (canModifyC4)
{
    

#line default
#line hidden
#nullable disable
#nullable restore
#line (19,5)-(19,84) "/Views/Repository/ComponentTypeDetail.cshtml"
    // Icon picker with the id IconPickerComponentType, driven by ctIconPickerManager in the
    // Angular scope; no button in this page's markup targets it directly.
    Write(await Html.PartialAsync("Modals/IconPickerModal", new StandardViewModal { ModalId = "IconPickerComponentType", AriaLabelledBy = "iconPickerComponentType", Title = "Select Icon", JSManager = "ctIconPickerManager" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (20,5)-(20,81) "/Views/Repository/ComponentTypeDetail.cshtml"
    // Edit form with default ComponentTypeEditModal settings. The Edit button has no data-target
    // and calls editType($event) instead, so showing this form is left to the controller.
    Write(await Html.PartialAsync("Modals/_ComponentTypeEditModal", new ComponentTypeEditModal()));

#line default
#line hidden
#nullable disable
#nullable restore
#line (21,5)-(21,434) "/Views/Repository/ComponentTypeDetail.cshtml"
    // Delete confirmation. Its id ConfirmModalDelete is the data-target of the Delete button;
    // {{componentType.Name}} in Text is an Angular interpolation, so the browser fills in the name
    // from the scope, and Yes calls deleteType().
    Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModalDelete", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Delete Component Type <strong>{{componentType.Name}}</strong>? It leaves the pickers; the Repository items and diagram elements that use it keep it and its icon. It can be restored.", YesClick = "deleteType()" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (22,5)-(22,393) "/Views/Repository/ComponentTypeDetail.cshtml"
    // Restore confirmation, opened by the Restore button through #ConfirmModalRestore; Yes calls
    // restoreType().
    Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModalRestore", Title = "Confirm intent to Restore", Icon = "<i class=\"fas fa-fw fa-trash-can-arrow-up\"></i>", Text = "Restore Component Type <strong>{{componentType.Name}}</strong>?", YesClick = "restoreType()" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (23,9)-(23,22) "/Views/Repository/ComponentTypeDetail.cshtml"
    // Permanent delete is offered only to administrators, and only inside the C4 permission block.
    if (isAdministrator)
    {
        

#line default
#line hidden
#nullable disable
#nullable restore
#line (25,6)-(25,658) "/Views/Repository/ComponentTypeDetail.cshtml"
        // Unlike delete and restore, this modal is not reached through a data-target: the button
        // calls hardDelete.confirm with the current type in a one-element list, and Yes here calls
        // hardDelete.run().
        Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalHardDeleteComponentType", AriaLabelledBy = "confirmModalHardDeleteComponentType", Title = "Confirm intent to permanently Delete", Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>", Text = "Permanently delete Component Type <strong>{{componentType.Name}}</strong>? This cannot be undone. It is refused while a Repository item or a C4 diagram element still uses the type.", YesClick = "hardDelete.run()" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (26,5)-(26,9) "/Views/Repository/ComponentTypeDetail.cshtml"
    }
}

#line default
#line hidden
#nullable disable

            // The content starts with the ng-hide class, so it is hidden from the first paint;
            // ng-show removes that class only once componentTypeAvailable is truthy, which keeps
            // raw {{…}} placeholders off the screen until the controller has the type.
            WriteLiteral("\r\n    <div class=\"ng-hide\" ng-show=\"componentTypeAvailable\">\r\n");
            WriteLiteral("        <div class=\"card mb-3\" data-testid=\"componenttype-header-card\">\r\n            <div class=\"card-header break-word\">\r\n                <div class=\"float-right\" n-compact-toolbar>\r\n");
#nullable restore
#line (31,21)-(49,21) "/Views/Repository/ComponentTypeDetail.cshtml"
                // Toolbar buttons under the same flag as the modals above, so the Delete and
                // Restore buttons exist exactly when their target modals do.
                if (canModifyC4)
                {

#line default
#line hidden
#nullable disable

            // Edit is shown to every permitted user; Delete also needs the type to be neither
            // deleted nor built-in. Example: a built-in type that is not deleted shows Edit only,
            // and a deleted custom type shows Edit and Restore but no Delete.
            WriteLiteral("                        <button class=\"btn btn-sm btn-success\" ng-click=\"editType($event)\" data-testid=\"componenttype-edit-btn\" title=\"Edit\">\r\n                            <i class=\"far fa-fw fa-pen-to-square\"></i><span class=\"n-btn-label\"> Edit</span>\r\n                        </button>\r\n                        <button class=\"btn btn-sm btn-danger ng-hide\" ng-show=\"!componentType.IsDeleted && !componentType.IsBuiltIn\" data-toggle=\"modal\" data-target=\"#ConfirmModalDelete\" data-testid=\"componenttype-delete-btn\" title=\"Delete\">\r\n                            <i");
            BeginWriteAttribute("class", " class=\"", 4099, "\"", 4133, 1);
            WriteAttributeValue("", 4107, "far fa-fw fa-trash-can", 4107, 26, false);
            EndWriteAttribute();
            // Restore appears only for a deleted type, the exact opposite of the IsDeleted test on
            // Delete, so for a type that is not built-in one of the two buttons is always shown.
            WriteLiteral("></i><span class=\"n-btn-label\"> Delete</span>\r\n                        </button>\r\n                        <button class=\"btn btn-sm btn-success ng-hide\" ng-show=\"componentType.IsDeleted\" data-toggle=\"modal\" data-target=\"#ConfirmModalRestore\" data-testid=\"componenttype-restore-btn\" title=\"Restore\">\r\n                            <i");
            BeginWriteAttribute("class", " class=\"", 4464, "\"", 4499, 1);
            WriteAttributeValue("", 4472, "fas fa-fw fa-trash-can-arrow-up", 4472, 27, false);
            EndWriteAttribute();
            WriteLiteral("></i><span class=\"n-btn-label\"> Restore</span>\r\n                        </button>\r\n");
#nullable restore
#line (47,30)-(54,33) "/Views/Repository/ComponentTypeDetail.cshtml"
                        // Nested inside the canModifyC4 block, so this button needs both flags,
                        // matching its modal.
                        if (isAdministrator)
                        {

#line default
#line hidden
#nullable disable

            // Visibility is left to canPermanentlyDelete() in the controller; the click hands the
            // current type to hardDelete.confirm as a one-element array.
            WriteLiteral("                            <button class=\"btn btn-sm btn-danger ng-hide\" ng-show=\"canPermanentlyDelete()\" ng-click=\"hardDelete.confirm([componentType])\" data-testid=\"componenttype-harddelete-btn\" title=\"Permanently Delete: only a deleted type that nothing uses any more\">\r\n                                <i");
            BeginWriteAttribute("class", " class=\"", 4964, "\"", 5002, 1);
            WriteAttributeValue("", 4972, "far fa-fw fa-trash-xmark", 4972, 30, false);
            EndWriteAttribute();
            WriteLiteral("></i><span class=\"n-btn-label\"> Permanently Delete</span>\r\n                            </button>\r\n");
#nullable restore
#line (54,34)-(54,41) "/Views/Repository/ComponentTypeDetail.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line (54,48)-(54,55) "/Views/Repository/ComponentTypeDetail.cshtml"
                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                    ");
#nullable restore
#line (55,21)-(55,156) "/Views/Repository/ComponentTypeDetail.cshtml"
               // Mapify and Mermaid buttons for the "ComponentType" kind, written for every viewer
               // whatever their permission. The id is passed as the text componentType.TypeId, an
               // Angular expression the browser evaluates against the scope, not a value known on
               // the server.
               Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new MapifyMermaidButtonsPart("ComponentType", "componentType.TypeId"){ ButtonClass = "btn-sm", MermaidButtonClass = "n-mermaid-button" }));

#line default
#line hidden
#nullable disable

            // At most one of three icon forms is rendered, chosen by ng-if on icon.type. For 'fa'
            // the first "fas" in faClass is replaced by "far" before IconHelper.getIcon renders
            // it, e.g. "fas fa-server" becomes "far fa-server", and (faClass || '') stops a
            // missing class from throwing. For 'img', ng-src waits for interpolation so the
            // browser never requests the literal "{{icon.url}}".
            WriteLiteral("\r\n                </div>\r\n                <h5 class=\"my-0 d-flex align-items-center\" data-testid=\"componenttype-detail-name\">\r\n                    <span class=\"mr-2\">\r\n                        <span ng-if=\"icon.type === \'fa\'\" ng-bind-html=\"IconHelper.getIcon((icon.faClass || \'\').replace(\'fas\',\'far\'))\"></span>\r\n                        <img ng-if=\"icon.type === \'img\'\" ng-src=\"{{icon.url}}\" class=\"n-componenttype-icon\"");
            // Written with no values, which gives the icon image an empty alt attribute.
            BeginWriteAttribute("alt", " alt=\"", 5819, "\"", 5825, 0);
            EndWriteAttribute();
            // The question-mark fallback also covers an unset icon, since !icon is tested first.
            // The Built-in and Deleted badges are independent, so a deleted built-in type shows
            // both.
            WriteLiteral(" />\r\n                        <span ng-if=\"!icon || icon.type === 'fallback'\" title=\"No icon assigned\"><i class=\"far fa-question text-muted\"></i></span>\r\n                    </span>\r\n                    <span>{{componentType.Name}}</span>\r\n                    <span class=\"badge badge-info ml-2 ng-hide\" ng-show=\"componentType.IsBuiltIn\" title=\"Built-in type (cannot be deleted)\"><i class=\"far fa-lock\"></i> Built-in</span>\r\n                    <span class=\"badge badge-danger ml-2 ng-hide\" ng-show=\"componentType.IsDeleted\" title=\"This Component Type is deleted: it is not offered in the pickers\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                </h5>\r\n                <div class=\"small mt-1\" data-testid=\"componenttype-detail-category\"><span title=\"Category\"><i class=\"far fa-fw fa-tag\"></i></span> {{categoryName}}</div>\r\n                <div class=\"small text-muted mt-1 ng-hide\" ng-show=\"componentType.Description\" data-testid=\"componenttype-detail-description\">{{componentType.Description}}</div>\r");
            WriteLiteral("\n                <div class=\"extra-buttons-container\">\r\n                    ");
#nullable restore
#line (64,21)-(64,321) "/Views/Repository/ComponentTypeDetail.cshtml"
               // Created and changed badges; the four properties are names of scope functions,
               // passed as text and evaluated in the browser, not on the server.
               Write(await Html.PartialAsync("Admin/Repository/Parts/_C4CreatedChangedBadges", new C4CreatedChangedBadgesPart { CreatedTitle = "getTypeCreatedTitle()", CreatedAge = "getTypeCreatedAge()", ChangedTitle = "getTypeChangedTitle()", ChangedAge = "getTypeChangedAge()" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n\r\n");
            // Usage card. The count badge waits for usageLoaded, and the empty message needs
            // usageLoaded together with an empty usage, so neither shows a misleading 0 while the
            // data is loading; the table shows as soon as usage has entries. The badge counts
            // usage, whereas the table rows repeat usageRows, a separate scope list.
            WriteLiteral("        <div class=\"card mb-3\" data-testid=\"componenttype-usage-card\">\r\n            <div class=\"card-header\">\r\n                <i class=\"far fa-fw fa-diagram-project\"></i> Used in C4 diagrams\r\n                <span class=\"badge badge-secondary ml-1 ng-hide\" ng-show=\"usageLoaded\" data-testid=\"componenttype-usage-count\">{{usage.length}}</span>\r\n                <div class=\"small text-muted mt-1\">The nodes and boundaries that show this type, and the ones that store it behind the type of their Repository item. Diagrams of C4 Diagram Sets you may not read are not listed.</div>\r\n            </div>\r\n            <div class=\"card-body p-0\">\r\n                <div class=\"p-3 text-muted ng-hide\" ng-show=\"usageLoaded && usage.length === 0\" data-testid=\"componenttype-usage-empty\">\r\n                    No C4 diagram you may read uses this type.\r\n                </div>\r\n                <div class=\"table-responsive ng-hide\" ng-show=\"usage.length > 0\">\r\n                    <table class=\"table table-sm table-hover mb-0\" data-tes");
            // Rows are tracked by ElementKind and ElementId joined into one key, so an id that
            // occurs under two kinds still gives two rows; ng-repeat raises an error if two rows
            // produce the same key. A state badge appears for any DiagramState other than 1.
            WriteLiteral("tid=\"componenttype-usage-table\">\r\n                        <thead>\r\n                            <tr>\r\n                                <th>Diagram</th>\r\n                                <th class=\"d-none d-md-table-cell\">Diagram Set</th>\r\n                                <th>Element</th>\r\n                                <th class=\"d-none d-sm-table-cell\">Kind</th>\r\n                                <th>Type</th>\r\n                                <th class=\"text-right\"></th>\r\n                            </tr>\r\n                        </thead>\r\n                        <tbody>\r\n                            <tr ng-repeat=\"row in usageRows track by (row.ElementKind + row.ElementId)\" data-testid=\"componenttype-usage-row\">\r\n                                <td class=\"align-middle\">\r\n                                    <a ng-href=\"{{diagramUrl(row)}}\">{{row.DiagramName}}</a>\r\n                                    <span class=\"badge badge-sm ml-1 ng-hide\" ng-show=\"row.DiagramState !== 1\" ng-class=\"getDiagramStateBadgeClass(row.D");
            // isOverridden(row) picks exactly one of Resolved and Overridden, since the two
            // ng-show tests are negations of each other.
            WriteLiteral("iagramState)\">{{getDiagramStateName(row.DiagramState)}}</span>\r\n                                </td>\r\n                                <td class=\"d-none d-md-table-cell align-middle\"><a ng-href=\"{{diagramSetUrl(row)}}\">{{row.DiagramSetName}}</a></td>\r\n                                <td class=\"align-middle\">{{row.ElementName}}</td>\r\n                                <td class=\"d-none d-sm-table-cell align-middle\">{{row.ElementKind}}</td>\r\n                                <td class=\"align-middle\">\r\n                                    <span class=\"badge badge-success ng-hide\" ng-show=\"!isOverridden(row)\" title=\"The diagram shows this type on the element\">Resolved</span>\r\n                                    <span class=\"badge badge-warning ng-hide\" ng-show=\"isOverridden(row)\" title=\"The element stores this type, but shows the type of its Repository item\">Overridden</span>\r\n                                </td>\r\n                                <td class=\"text-right align-middle\">\r\n                                   ");
            // data-boundary="window" lets the Bootstrap dropdown position itself against the
            // window instead of the table-responsive wrapper, whose overflow would otherwise clip
            // the menu near the table's edge.
            WriteLiteral(" <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                                    <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                        ");
#nullable restore
#line (137,41)-(137,181) "/Views/Repository/ComponentTypeDetail.cshtml"
                                   // Mapify/Mermaid entries for the row's diagram, passing the
                                   // text row.C4DiagramId so each repeated row evaluates it
                                   // against its own row.
                                   Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new MapifyMermaidDropdownMenuPart("C4Diagram", "row.C4DiagramId")));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                                    </div>\r\n                                </td>\r\n                            </tr>\r\n                        </tbody>\r\n                    </table>\r\n                </div>\r\n                <div class=\"px-3 pb-2\">\r\n                    ");
#nullable restore
#line (148,21)-(148,121) "/Views/Repository/ComponentTypeDetail.cshtml"
               // Pager under the usage table; it sits outside the block that hides the table, so
               // it is written and present even when there are no rows.
               Write(await Html.PartialAsync("Parts/Tables/_SimplePager", new SimplePagerPart { TestId = "componenttype-usage-pager" }));

#line default
#line hidden
#nullable disable

            // Closes the card body, the usage card, the componentTypeAvailable block and the
            // controller element opened at the top.
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the Settings passed to Html.IsPermitted for the C4 Diagram Set check at the
        /// start of ExecuteAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Builds URLs from the request's routing data; nothing in this page calls it, because the
        /// row links come from the scope's diagramUrl and diagramSetUrl functions.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// Serializes .NET values to JSON with the application's serializer settings.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Untyped HTML helper, matching the page's dynamic model; IsPartActive, IsPermitted,
        /// IsAdministrator, JsonIdOrNull and every PartialAsync call on this page go through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
