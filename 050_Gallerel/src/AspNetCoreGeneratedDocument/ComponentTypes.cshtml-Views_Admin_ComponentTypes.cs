/*
 * Builds the Component Types admin page for an AngularJS componentTypesController. Before writing
 * anything it works out two flags: whether the Mapify feature is active, and whether the user may
 * modify C4 objects under the injected scoped settings. Those flags decide which markup goes out.
 * The C4 permission gates the icon picker, the delete and restore confirmations, the bulk modals
 * and the New Type button, and being an administrator as well adds the permanent-delete modal. The
 * table itself comes from ComponentTypesPartial for every user, and all actions run in the
 * controller's scope through names such as selectedType, hardDelete and ctIconPickerManager.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Data.SqlTypes;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.CompilerServices;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Abstractions;
    using global::Microsoft.AspNetCore.Mvc.ActionConstraints;
    using global::Microsoft.AspNetCore.Mvc.Filters;
    using global::Microsoft.AspNetCore.Mvc.ModelBinding;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
#nullable restore
#line (4,2)-(4,21) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Newtonsoft.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line (5,2)-(5,23) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries;

#line default
#line hidden
#nullable disable
#nullable restore
#line (6,2)-(6,26) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable disable
#nullable restore
#line (7,2)-(7,35) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (8,2)-(8,29) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (9,2)-(9,27) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (10,2)-(10,38) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (11,2)-(11,34) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (12,2)-(12,36) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (13,2)-(13,28) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (14,2)-(14,52) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (15,2)-(15,53) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (16,2)-(16,42) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (17,2)-(17,39) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (18,2)-(18,45) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Models.Generic;

#line default
#line hidden
#nullable disable
#nullable restore
#line (19,2)-(19,29) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (20,2)-(20,56) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (21,2)-(21,49) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (22,2)-(22,35) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (23,2)-(23,35) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (24,2)-(24,42) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (25,2)-(25,34) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (26,2)-(26,39) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (27,2)-(27,55) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (28,2)-(28,37) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line (29,2)-(29,51) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line (30,2)-(30,53) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (31,2)-(31,48) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
#nullable restore
#line (32,2)-(32,37) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
#nullable restore
#line (33,2)-(33,38) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
#nullable restore
#line (34,2)-(34,55) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (35,2)-(35,53) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (36,2)-(36,53) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (37,2)-(37,39) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line (39,2)-(39,48) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (40,2)-(40,41) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line (41,2)-(41,43) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (42,2)-(42,56) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (43,2)-(43,48) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line (44,2)-(44,59) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (45,2)-(45,55) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (46,2)-(46,42) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line (47,2)-(47,70) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (48,2)-(48,43) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (72,2)-(72,39) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line (73,2)-(73,44) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Abstractions;
#line default
#line hidden
#line (73,46)-(73,51) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Controllers;

#line default
#line hidden
#nullable disable

    /// <summary>
    /// The Identifier metadata ties this class to /Views/Admin/ComponentTypes.cshtml for view
    /// lookup. CreateNewOnMetadataUpdate makes hot reload build a new type instead of changing this
    /// one.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/ComponentTypes.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_ComponentTypes : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Computes the two flags first, then writes markup in page order. Each C# if decides
        /// whether its block is written at all, so markup a user lacks rights for never reaches the
        /// browser, unlike ng-show, which only hides it.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // ViewBag is shared with the layout that renders after this body, so the title is set
            // before any of the body is written.
            ViewBag.Title = "Admin - Component Types";
            
            #nullable restore
#line (3,2)-(5,1) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
// The body below is wrapped in this shared layout once ExecuteAsync finishes.
Layout = "~/Views/Shared/_Layout.cshtml"; 

#line default
#line hidden
#nullable disable

            
            #nullable restore
#line (6,25)-(6,103) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
// Evaluated once per request; its only use is deciding whether the scope gets hasMapify set below.
var mapifyActive = Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify);

#line default
#line hidden
#nullable disable

            
            #nullable restore
#line (7,30)-(9,1) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
// Computed once from the C4 permission object type and _scopedSettings.Settings, then reused by
// three separate blocks, so all of them agree within a request. It reads _scopedSettings, so that
// property has to be set before ExecuteAsync runs, which RazorInject does.
var canModifyC4 = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.C4, _scopedSettings.Settings); 

#line default
#line hidden
#nullable disable

            // All modals and the table are written inside this element, so their bindings share
            // componentTypesController's scope.
            WriteLiteral("\r\n<div ng-controller=\"componentTypesController\">\r\n");
#nullable restore
#line (11,1)-(13,1) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
// With Mapify active, the hidden element's ng-init sets hasMapify to true when Angular links it.
// Otherwise nothing on this page sets it, and Angular treats the undefined value as false in
// ng-show or ng-if tests.
if (mapifyActive)
{

#line default
#line hidden
#nullable disable

            // d-none keeps the element out of the layout; it exists only to run the ng-init.
            WriteLiteral("        <div ng-init=\"hasMapify = true\" class=\"d-none\"></div>\r\n");
#nullable restore
#line (14,1)-(15,1) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
} 

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line (16,1)-(18,1) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
// Only users who may modify C4 objects get the icon picker. Its JSManager, ctIconPickerManager, is
// the scope object the modal reads, so the name must match the one the controller provides.
if (canModifyC4)
{

#line default
#line hidden
#nullable disable

            Write(
#nullable restore
#line (17,6)-(17,108) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
await Html.PartialAsync("Modals/IconPickerModal", new StandardViewModal { ModalId = "IconPickerComponentType", AriaLabelledBy = "iconPickerComponentType", Title = "Select Icon", JSManager = "ctIconPickerManager" })

#line default
#line hidden
#nullable disable
            );
#nullable restore
#line (18,1)-(26,50) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
}


#line default
#line hidden
#nullable disable
#nullable restore
#line (27,1)-(41,64) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
// A second test of the same flag writes the delete and restore confirmations and the
// bulk-selection modals. Without the permission, none of these elements exist on the page.
if (canModifyC4)
{
    

#line default
#line hidden
#nullable disable

            // Per its text, this delete is a soft delete: the type leaves the pickers, the items
            // that use it keep it, and it can be restored. YesClick runs deleteType() on
            // selectedType with no disabled test, so this modal never holds back the confirmation.
            Write(
#nullable restore
#line (29,5)-(33,81) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModalDelete", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Delete Component Type <strong>{{selectedType.Name}}</strong>? It leaves the pickers; the Repository items and diagram elements that use it keep it and its icon. It can be restored.", YesClick = "deleteType()" })

#line default
#line hidden
#nullable disable
            );
            // Restore reads the same selectedType and runs restoreType(); it carries no extra note
            // and no disabled test.
            Write(
#nullable restore
#line (34,6)-(38,81) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModalRestore", Title = "Confirm intent to Restore", Icon = "<i class=\"fas fa-fw fa-trash-can-arrow-up\"></i>", Text = "Restore Component Type <strong>{{selectedType.Name}}</strong>?", YesClick = "restoreType()" })

#line default
#line hidden
#nullable disable
            );
            // The bulk modals take the type name and two delete notes, the first worded for
            // several types and the second for a single one.
            Write(
#nullable restore
#line (40,5)-(40,186) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Component Type") { DeleteNote = "They leave the pickers; the items that use them keep them. They can be restored.", DeleteNoteSingular = "It leaves the pickers; the items that use it keep it. It can be restored." })

#line default
#line hidden
#nullable disable
            );
#nullable restore
#line (41,5)-(41,170) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
     // Nested inside the C4 check, so the permanent-delete modal needs both that permission and
     // administrator rights; an administrator without the C4 permission does not get it.
     if (Html.IsAdministrator())
    {

#line default
#line hidden
#nullable disable

            // The Text is joined in C# around AngularSafeHtml.Counted, which gets the count
            // expression and the singular and plural words. The same expression,
            // hardDelete.targets.length, is also interpolated just before it, so both must name it
            // identically or the number and the word can disagree. Per its text, the permanent
            // delete refuses a type that a Repository item or a C4 diagram element still uses, and
            // hardDelete.run() reports which.
            Write(
#nullable restore
#line (42,10)-(45,467) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
 await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalHardDeleteComponentTypes", AriaLabelledBy = "confirmModalHardDeleteComponentTypes", Title = "Confirm intent to permanently Delete", Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>", Text = "Permanently delete <strong>{{hardDelete.targets.length}}</strong> deleted " + global::Gallerel.WebClientCore.Extensions.AngularSafeHtml.Counted("hardDelete.targets.length", "Component Type", "Component Types") + "? This cannot be undone. A type that a Repository item or a C4 diagram element still uses is refused; the result says which.", YesClick = "hardDelete.run()" })

#line default
#line hidden
#nullable disable
            );
#nullable restore
#line (46,5)-(46,13) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
    }

#line default
#line hidden
#nullable disable

#nullable restore
#line (47,1)-(47,8) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
}

#line default
#line hidden
#nullable disable

            // The title markup is written for every user; only the toolbar under it depends on the
            // permission.
            WriteLiteral("\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-shapes\"></i> Component Types\r\n            <div class=\"small\">Manage the component type registry for C4 diagrams</div>\r\n        </div>\r\n");
#nullable restore
#line (52,9)-(59,1) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
        // The third use of canModifyC4: without it no toolbar is written, so the title block ends
        // with no buttons.
        if (canModifyC4)
        {

#line default
#line hidden
#nullable disable

            // New Type calls openNewComponentType() on the controller's scope.
            WriteLiteral("            <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n                <button class=\"btn btn-success\" ng-click=\"openNewComponentType()\" title=\"New Type\">\r\n                    <i class=\"far fa-plus\"></i><span class=\"n-btn-label\"> New Type</span>\r\n                </button>\r\n            </div>\r\n");
#nullable restore
#line (59,9)-(60,1) 1 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
        }

#line default
#line hidden
#nullable disable

            // Closes the title block whether or not the toolbar was written.
            WriteLiteral("    </div>\r\n    <hr />\r\n    ");
            // The type table comes from this partial for every user, outside all the permission
            // checks. Users without the C4 permission therefore still see the list, but the page
            // holds no modals for its actions.
            Write(
#nullable restore
#line (62,6)-(62,76) 2 "C:\Gallerel API\Gallerel.WebClientCore\Views\Admin\ComponentTypes.cshtml"
await Html.PartialAsync("Admin/Repository/ComponentTypesPartial")

#line default
#line hidden
#nullable disable
            );
            // Closes the componentTypesController element; markup after it would fall outside that
            // scope.
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Filled from dependency injection before ExecuteAsync runs; the canModifyC4 check reads
        /// its Settings.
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
        /// Html carries the helpers this page calls for the feature, permission and administrator
        /// checks, as well as every PartialAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
