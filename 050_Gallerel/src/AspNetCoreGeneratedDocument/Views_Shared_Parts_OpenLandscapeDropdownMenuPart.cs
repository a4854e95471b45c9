/*
 * Renders, only for users allowed to view landscapes, a "Show Landscape" entry with a submenu for
 * a dropdown, followed by a divider. The permission check reads the injected scoped settings; if
 * it fails, only two blank lines are written. The submenu's loading state, empty message, list of
 * integrations and open chevron are all driven on the client by openLandscapeDropdownMenuManager,
 * and each integration becomes a link to its landscape page.
 */
namespace AspNetCoreGeneratedDocument
{
    using global::Gallerel.WebClientCore.Extensions;
    using global::Microsoft.AspNetCore.Mvc;
    using scg = global::System.Collections.Generic;
    
    
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/OpenLandscapeDropdownMenuPart.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute()]
    internal sealed class Views_Shared_Parts_OpenLandscapeDropdownMenuPart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.Base.BasePart>
    {

        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("\r\n");

WriteLiteral("\r\n");

#nullable restore
#line (3,1)-(3,71) 5 "Z:\source\ServiceControl\src\Gallerel.WebClientCore\Views\Shared\Parts\OpenLandscapeDropdownMenuPart.cshtml"
// The check wraps the whole menu entry and the divider, so a user without permission gets neither
// and no empty gap appears in the menu.
if (Html.IsPermittedViewLandscape(_scopedSettings.Settings))
{

#line default
#line hidden
#nullable disable
WriteLiteral(@"    <a class=""dropdown-item dropdown-item-link dropdown-toggle-submenu""
       aria-expanded=""false""");
// The ng-click value is assembled from three parts: for example NgModel "vm.item" gives
// integrationsListToggled($event,vm.item). NgModel is inserted into an Angular expression, so it
// has to be a valid expression on the client scope.
BeginWriteAttribute("ng-click", "\r\n       ng-click=\"", 430, "\"", 530, 3);
WriteAttributeValue("", 449, "openLandscapeDropdownMenuManager.integrationsListToggled($event,", 449, 64, true);
#nullable restore
#line (7,128)-(7,144) 5 "Z:\source\ServiceControl\src\Gallerel.WebClientCore\Views\Shared\Parts\OpenLandscapeDropdownMenuPart.cshtml"
WriteAttributeValue("", 513, Model.NgModel, 513, 16, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 529, ")", 529, 1, true);
EndWriteAttribute();
// The submenu shows one of three states: a loading line while loading; the empty message when
// loading has finished and the list is non-null with length 0; and otherwise the links. While the
// list is still null and not loading, none of them shows.
WriteLiteral(">\r\n        <i class=\"far fa-fw fa-map\"></i> Show Landscape \r\n        <span ng-hide=\"openLandscapeDropdownMenuManager.opened\"><i class=\"fas fa-xs fa-chevron-right\" ></i></span>\r\n        <span ng-show=\"openLandscapeDropdownMenuManager.opened\"><i class=\"fas fa-xs fa-chevron-down\" ></i></span>\r\n    </a>\r\n    <div class=\"dropdown-menu dropdown-submenu\" data-what=\"integration-landscape\">\r\n        <div class=\"dropdown-item\" ng-show=\"openLandscapeDropdownMenuManager.integrationsListLoading\">\r\n            <i class=\"far fa-fw fa-spin fa-code-commit\"></i> Loading Integrations...\r\n        </div>\r\n        <div class=\"dropdown-item\"\r\n             ng-show=\"!openLandscapeDropdownMenuManager.integrationsListLoading && openLandscapeDropdownMenuManager.integrationsList != null && openLandscapeDropdownMenuManager.integrationsList.length==0\">\r\n            <i class=\"far fa-fw fa-triangle-exclamation\"></i> No integrations found.\r\n        </div>\r\n        <div class=\"position-relative\" style=\"max-height:600px; overflow-y: auto;\">\r\n            <a class=\"dropdown-item\"\r\n               ng-show=\"!openLandscapeDropdownMenuManager.integrationsListLoading && openLandscapeDropdownMenuManager.integrationsList != null && openLandscapeDropdownMenuManager.integrationsList.length>0\"\r\n               ng-repeat=\"integration in openLandscapeDropdownMenuManager.integrationsList\"");
// The href is the Url.Action path followed by client placeholders; for path
// "/Repository/IntegrationLandscape", IntegrationId 7, key "mt" and id 3 it becomes
// "/Repository/IntegrationLandscape/7?search=mt:3".
BeginWriteAttribute("href", "\r\n               href=\"", 1889, "\"", 2103, 2);
WriteAttributeValue("", 1912, Url.Action("IntegrationLandscape", "Repository"), 1912, 49, false);
WriteAttributeValue("", 1961, "/{{integration.IntegrationId}}?search={{openLandscapeDropdownMenuManager.searchParam.key}}:{{openLandscapeDropdownMenuManager.searchParam.id}}", 1961, 142, true);
EndWriteAttribute();
// Long names are cut with an ellipsis at 400px, and the title attribute keeps the full name
// visible on hover.
WriteLiteral(">\r\n                <i class=\"far fa-fw fa-puzzle-piece\" style=\"vertical-align:middle;\"></i>\r\n                <span style=\"display: inline-block; max-width: 400px; overflow-x: hidden; text-overflow: ellipsis; vertical-align: middle;\" title=\"{{integration.Name}}\">\r\n                    {{integration.Name}}\r\n                </span>\r\n            </a>\r\n        </div>\r\n    </div>\r\n");

WriteLiteral("    <div class=\"dropdown-divider\"></div>\r\n");

#nullable restore
#line (28,1)-(28,6) 5 "Z:\source\ServiceControl\src\Gallerel.WebClientCore\Views\Shared\Parts\OpenLandscapeDropdownMenuPart.cshtml"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// _scopedSettings supplies the Settings passed to the permission check above.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.Base.BasePart> Html { get; private set; }
    }
}
#pragma warning restore 1591
