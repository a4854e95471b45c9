/*
 * Renders the outer entity-view modal and gives the browser controller everything it needs to
 * decide what to show. ExecuteAsync first works out, on the server, the user's permissions,
 * administrator status, licensed features and authentication mode. It folds them into a permission
 * literal for each map type and a small features object, then writes both, with the modal id, into
 * the ng-init call of entityViewModalController. After that it writes the modal frame and renders
 * partials in a fixed order: default header, item header, fields, process diagram, sections,
 * linked-items card, statistics and close footer.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::System.Threading.Tasks;

#line 1 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable restore
#line 2 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable restore
#line 3 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Options;

#line default
#line hidden
[Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityViewModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_EntityViewModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardViewModal>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
#line 1 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
// The null-conditional makes this null when the scoped settings hold no Settings object, and that
// null goes straight into Build below.
var entityViewPermissions = _scopedSettings.Settings?.UserPermissions;

#line default
#line hidden
#nullable restore
#line 2 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
// Worked out once and used only by Build; the _Header partial runs its own administrator check for
// the deleted notice.
var entityViewUserIsAdministrator = Html.IsAdministrator();

#line default
#line hidden
#nullable restore
#line 3 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
// The `as` cast means a missing ViewBag.ActiveParts, or one of another type, reaches
// GetLicensedFeatures as null instead of throwing.
var entityViewFeatures = Gallerel.WebClientCore.Helpers.MapTypePermissionTable.GetLicensedFeatures(ViewBag.ActiveParts as Gallerel.WebClientCore.Helpers.GallerelFeaturesHelper);

#line default
#line hidden
#nullable restore
#line 4 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
// IOptionsSnapshot gives the services settings as they stand for this request, and they are read
// here only to derive the authentication mode.
var entityViewServicesSettingsModel = _servicesSettingsModelSnapshot.Value;

#line default
#line hidden
#nullable restore
#line 5 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
// Combines permissions, administrator flag, licensed features and authentication mode into one
// table. The `is true` pattern counts a missing or non-boolean ViewBag.UseActiveDirectoryGroups as
// false rather than failing a dynamic conversion.
var entityViewMapTypePermissions = Gallerel.WebClientCore.Helpers.MapTypePermissionTable.Build(entityViewPermissions,entityViewUserIsAdministrator,entityViewFeatures,Gallerel.WebClientCore.Helpers.MapTypePermissionTable.GetAuthenticationMode(entityViewServicesSettingsModel, ViewBag.UseActiveDirectoryGroups is true));

#line default
#line hidden
#nullable restore
#line 7 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
// This string is placed unchanged as an argument inside the ng-init expression, so it must be a
// valid Angular expression on its own.
var entityViewMapTypePermissionsJson = Gallerel.WebClientCore.Helpers.MapTypePermissionTable.ToEntityViewLiteral(entityViewMapTypePermissions);

#line default
#line hidden
#pragma warning restore 0168
#nullable restore
#line 8 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
// Builds the object literal by hand with three booleans. For example, Mapify active, contracts off
// and entity-log reading permitted gives {mapify:true,contracts:false,logViews:true}. A missing or
// non-boolean ViewBag.UseContracts counts as false.
var entityViewFeaturesJson = "{mapify:" + (Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify) ? "true" : "false") + ",contracts:" + ((ViewBag.UseContracts is bool useContracts && useContracts) ? "true" : "false") + ",logViews:" + (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.EntityLogsRead, _scopedSettings.Settings) ? "true" : "false") + "}";

#line default
#line hidden
            // The modal's id is the model's ModalId, so two modals on one page need different ids.
            WriteLiteral("<div class=\"modal\"");
            BeginWriteAttribute("id", " id=\"", 2081, "\"", 2100, 1);
#nullable restore
#line 31 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
// The final false marks this as a dynamic value, so ModalId is HTML-encoded when written.
WriteAttributeValue("", 2086, Model.ModalId, 2086, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Binds the browser controller to this element, and ng-init below then calls its init
            // method.
            WriteLiteral(" ng-controller=\"entityViewModalController\"");
            // Assembles the attribute from seven pieces: "init('", ModalId, "',", the permission
            // literal, ",", the features literal and ");". With ModalId "entityView" this gives
            // init('entityView', {…}, {…});, and the argument order must match init's parameters.
            BeginWriteAttribute("ng-init", " ng-init=\"", 2143, "\"", 2198, 7);
            WriteAttributeValue("", 2153, "init(\'", 2153, 6, true);
#nullable restore
#line 32 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
WriteAttributeValue("", 2159, Model.ModalId, 2159, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2175, "\',", 2175, 2, true);
            // The permission literal is the second argument; its " " prefix puts a space after the
            // comma.
            WriteAttributeValue(" ", 2177, 
#nullable restore
#line 32 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
           entityViewMapTypePermissionsJson

#line default
#line hidden
#nullable disable
            , 2178, 7, false);
            WriteAttributeValue("", 2185, ",", 2185, 1, true);
            // The features literal is the third argument, also preceded by a space.
            WriteAttributeValue(" ", 2186, 
#nullable restore
#line 32 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
                                                                                                                                                             entityViewFeaturesJson

#line default
#line hidden
#nullable disable
            , 2187, 9, false);
            // Closes the init call; without it the ng-init expression would not parse.
            WriteAttributeValue("", 2196, ");", 2196, 2, true);
            EndWriteAttribute();
            // Exactly one of the two fullscreen classes applies at any time, depending on
            // modal.isMaximized. The tabindex and dialog role make the element focusable and
            // announce it as a dialog.
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" role=\"dialog\"");
            // Points at an element whose id is ModalId followed by "Label", so "entityView"
            // becomes "entityViewLabel".
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 2323, "\"", 2362, 2);
#nullable restore
#line 33 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
WriteAttributeValue("", 2341, Model.ModalId, 2341, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2357, "Label", 2357, 5, true);
            EndWriteAttribute();
            WriteLiteral(@">
    <div class=""modal-dialog modal-xl"">
        <div class=""modal-content"">
            ");
            // DefaultHeader is the only partial here that is given the model explicitly.
            Write(
#nullable restore
#line 35 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
         await Html.PartialAsync("Modals/Headers/DefaultHeader", Model)

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n");
            // The body carries ng-hide until vm.isOpen is true. The left column takes 8 of 12 grid
            // columns at xl widths only when vm.hasCards() is true, and otherwise spans the full
            // width.
            WriteLiteral("            <div class=\"modal-body ng-hide\" ng-show=\"vm.isOpen\">\r\n                <div class=\"row\">\r\n                    <div class=\"col-12\" ng-class=\"{\'col-xl-8\': vm.hasCards()}\">\r\n                        ");
            Write(
#nullable restore
#line 41 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
                   await Html.PartialAsync("Modals/EntityView/_Header")

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                        ");
            Write(
#nullable restore
#line 42 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
                   await Html.PartialAsync("Modals/EntityView/_Fields")

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                        ");
            // This partial may write nothing at all, because its content depends on a feature
            // check and a permission check.
            Write(
#nullable restore
#line 43 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
                   await Html.PartialAsync("Modals/EntityView/_BpmDiagram")

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                        ");
            Write(
#nullable restore
#line 44 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
                   await Html.PartialAsync("Modals/EntityView/_Sections")

#line default
#line hidden
#nullable disable
            );
            // The card column shows under the same vm.hasCards() condition that narrows the left
            // column, so at xl widths the two columns add up to 8 + 4 = 12.
            WriteLiteral("\r\n                    </div>\r\n                    <div class=\"col-12 col-xl-4 n-card-container ng-hide\" ng-show=\"vm.hasCards()\">\r\n                        ");
            Write(
#nullable restore
#line 47 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
                   await Html.PartialAsync("Modals/EntityView/_LinkedItemsCard")

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n                    </div>\r\n                </div>\r\n");
            WriteLiteral("                ");
            // Statistics sit below the two-column row, full width, inside the body that is hidden
            // until the modal is open.
            Write(
#nullable restore
#line 51 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
           await Html.PartialAsync("Modals/EntityView/_Statistics")

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n            </div>\r\n            ");
            // The footer lies outside the hidden body, so the close control shows even before
            // vm.isOpen is true.
            Write(
#nullable restore
#line 53 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityViewModal.cshtml"
       await Html.PartialAsync("Modals/Footers/CloseFooter")

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected per view; read only to derive the authentication mode passed to Build.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Options.IOptionsSnapshot<global::Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel> _servicesSettingsModelSnapshot { get; private set; } = default!;
        /// <summary>
        /// Supplies the user's settings, which hold the permissions and feed the entity-log read
        /// check.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to StandardViewModal, so Model.ModalId is checked at compile time in this view.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardViewModal> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
