/*
 * Renders the detail page for one end point as HTML, writing literal markup, model values and
 * permission-gated blocks in document order. ExecuteAsync first sets the title and layout. It then
 * opens a div bound to an AngularJS controller, initialised with the end point id, and computes
 * four visibility flags that decide which toolbar buttons, side column and cards appear. Partial
 * views receive small part or card models, and Angular scope paths such as endPoint.Services and
 * c4Usages are passed as strings, so the client controller supplies that data after load. The
 * injected properties at the bottom are set before ExecuteAsync runs, and _scopedSettings provides
 * the settings that every permission check reads.
 */
namespace AspNetCoreGeneratedDocument
{
    using ComponentTypeIconHtml = global::Gallerel.WebClientCore.Helpers.ComponentTypeIconHtml;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Gallerel;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Core;
    using Gallerel.Libraries.Core.BizTalk.Articles;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Types;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Cards;
    using Gallerel.WebClientCore.Models.Parts;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Repository/EndPoint.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Repository_EndPoint : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.Libraries.Model.Config.EndPoint>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole response in one pass: every Write and WriteLiteral appends at the
        /// current position, so moving a block moves it on the page, and each awaited partial
        /// renders inline where it is called.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (6,2)-(6,47) "Views/Repository/EndPoint.cshtml"
  
    // Model is cast to StandardItem to read Name for the title; the card header below uses the
    // same cast.
    ViewBag.Title = ((Gallerel.Libraries.Model.Config.Interfaces.StandardItem)Model).Name;
    // Set on every render of this page, whatever the Mapify checks further down decide.
    ViewBag.SupportMermaid = true;
    // Only a boxed bool true matches the is-true pattern; null, false or a value of any other type
    // falls back to the shared layout.
    Layout = ViewBag.RenderAsPartial is true ? null : "~/Views/Shared/_layout.cshtml";

#line default
#line hidden
#nullable disable

#nullable disable
            // Opens the controller scope that wraps everything up to the final closing div; the
            // ng-init attribute written next calls init with the id, so EndPointId 42 yields
            // ng-init="init(42)".
            WriteLiteral("\r\n<div class=\"container-fluid mt-3\"ng-controller=\"endPointViewController\"");
            // The attribute is assembled from three values: the literal init(, the id, and the
            // closing parenthesis.
            BeginWriteAttribute("ng-init", "ng-init=\"", 371, "\"", 403, 3);
            WriteAttributeValue("", 380, "init(", 380, 5, true);
#nullable restore
#line (9,44)-(9,57) "Views/Repository/EndPoint.cshtml"
WriteAttributeValue("", 385, Model.EndPointId,385,17,false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 402, ")", 402, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t");
#nullable restore
#line (10,7)-(10,42) "Views/Repository/EndPoint.cshtml"
// Receives the whole model and renders first inside the controller div, above the row of cards.
Write(await Html.PartialAsync("Parts/IsDeletedPartView", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (11,2)-(14,20) "Views/Repository/EndPoint.cshtml"
  
    // Each flag is computed once per render from the user's permission on one object type together
    // with the scoped settings; the three eshow permission flags also set the main column width
    // and decide whether the side column exists.
    var eshowTransportTypes = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.TransportsList, _scopedSettings.Settings);
    var eshowServices = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.AESATServicetypeList, _scopedSettings.Settings);
    var eshowC4 = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.C4AspNetCoreBuilder, _scopedSettings.Settings);
    // All four conditions must hold. With a null LogAgent, the lifted comparison null > 0 is
    // false, and because && short-circuits, IsPortType is only reached once the first three pass;
    // a null EndPointType then passes null to it.
    var eshowMermaidTools = Html.IsAdministrator() && Html.IsPartActive(GallerelFeatures.Mapify) && Model.LogAgent?.LogAgentId > 0 && BizTalkEndPointIndex.IsPortType(Model.EndPointType?.EndPointTypeId);

#line default
#line hidden
#nullable disable

#nullable disable
            WriteLiteral("\t<div class=\"row\">\r\n\t\t<div");
            BeginWriteAttribute("class", " class=\"", 1462, "\"", 1541, 2);
            WriteAttributeValue("", 1470, "col-12", 1470, 6, true);
#nullable restore
#line (17,27)-(17,77) "Views/Repository/EndPoint.cshtml"
// Adds col-xl-8 only when the side column below will render, since both use the same three flags;
// with all three false the value is empty and the main column spans the full width.
WriteAttributeValue(" ", 1476, eshowC4 || eshowTransportTypes || eshowServices ? "col-xl-8" : "", 1477, 64, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line (18,5)-(20,9) "Views/Repository/EndPoint.cshtml"
  
						// The article-run partial renders above the main card, only with
						// eshowMermaidTools, and always gets a fresh part model.
						if (eshowMermaidTools)
						{

#line default
#line hidden
#nullable disable

#nullable disable
#nullable restore
#line (21,8)-(21,66) "Views/Repository/EndPoint.cshtml"
Write(await Html.PartialAsync("Parts/_BizTalkArticleRun", new BizTalkArticleRunPart()));

#line default
#line hidden
#nullable disable
#nullable restore
#line (22,5)-(22,7) "Views/Repository/EndPoint.cshtml"
						}

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t    <div class=\"card\">\r\n\t\t        <div class=\"card-header\">\r\n\t\t            <div class=\"float-right\" n-compact-toolbar>\r\n");
#nullable restore
#line (25,5)-(30,7) "Views/Repository/EndPoint.cshtml"
					// The Edit link depends only on the GallerelEditor permission, independent of
					// the tooling flag below, so an editor who is not an administrator still sees
					// it.
					if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.GallerelEditor, _scopedSettings.Settings))
		                {

#line default
#line hidden
#nullable disable

#nullable disable
            WriteLiteral("\t\t                    <a class=\"btn btn-sm btn-success printbtn\"");
            // The href joins the Repository URL from Url.Action, the literal /EndPoint/, the id
            // and /edit; for id 42 the tail is /EndPoint/42/edit.
            BeginWriteAttribute("href", " href=\"", 2080, "\"", 2148, 4);
            WriteAttributeValue("", 2087, Url.Action("", "Repository"), 2087, 29, false);
            WriteAttributeValue("", 2116, "/EndPoint/", 2116, 10, true);
#nullable restore
#line (30,130)-(30,143) "Views/Repository/EndPoint.cshtml"
WriteAttributeValue("", 2126, Model.EndPointId,2126,17,false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2143, "/edit", 2143, 5, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Edit\">\r\n\t\t                        <i class=\"far fa-fw fa-pencil\"></i><span class=\"n-btn-label\"> Edit</span>\r\n\t\t                    </a>\r\n");
#nullable restore
#line (33,4)-(33,6) "Views/Repository/EndPoint.cshtml"
		                }

#line default
#line hidden
#nullable disable
#nullable restore
#line (34,5)-(38,7) "Views/Repository/EndPoint.cshtml"
					// Both documentation buttons share this flag and call endPointArticle methods
					// in the Angular scope with the id; each is disabled while
					// endPointArticle.busy is truthy.
					if (eshowMermaidTools)
						{

#line default
#line hidden
#nullable disable

#nullable disable
            WriteLiteral("\t\t                    <button type=\"button\" class=\"btn btn-sm btn-success\"");
            BeginWriteAttribute("ng-click", " ng-click=\"", 2456, "\"", 2509, 3);
            // The first button calls runPort(id), the second calls run(id); only that method name
            // and the testid differ in their markup.
            WriteAttributeValue("", 2467, "endPointArticle.runPort(", 2467, 24, true);
#nullable restore
#line (38,168)-(38,181) "Views/Repository/EndPoint.cshtml"
WriteAttributeValue("", 2491, Model.EndPointId,2491,17,false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2508, ")", 2508, 1, true);
            EndWriteAttribute();
            WriteLiteral(" ng-disabled=\"endPointArticle.busy\" title=\"Generate the Snippet that documents this port: its configuration, shared by every Integration Article whose routes go through it\" data-testid=\"endpoint-document-port\">\r\n\t\t                        <i class=\"far fa-fw fa-block-quote\"></i><span class=\"n-btn-label\"> Document this port</span>\r\n\t\t                    </button>\r\n\t\t                    <button type=\"button\" class=\"btn btn-sm btn-success\"");
            BeginWriteAttribute("ng-click", " ng-click=\"", 2949, "\"", 2998, 3);
            WriteAttributeValue("", 2960, "endPointArticle.run(", 2960, 20, true);
#nullable restore
#line (39,169)-(39,182) "Views/Repository/EndPoint.cshtml"
WriteAttributeValue("", 2980, Model.EndPointId,2980,17,false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2997, ")", 2997, 1, true);
            EndWriteAttribute();
            WriteLiteral(" ng-disabled=\"endPointArticle.busy\" title=\"Define and generate the BizTalk Integration Article of the routes through this End Point, or change the routes of an existing one\" data-testid=\"endpoint-document-in-article\">\r\n\t\t                        <i class=\"far fa-fw fa-file-circle-plus\"></i><span class=\"n-btn-label\"> Document the integration</span>\r\n\t\t                    </button>\r\n");
#nullable restore
#line (41,4)-(41,6) "Views/Repository/EndPoint.cshtml"
						}

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t                ");
#nullable restore
#line (42,23)-(42,98) "Views/Repository/EndPoint.cshtml"
// No condition on this page guards these buttons; they receive the entity kind "EndPoint" and the
// id converted to text.
Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new MapifyMermaidButtonsPart("EndPoint", Model.EndPointId.ToString()) { ButtonClass = "btn-sm" }));

#line default
#line hidden
#nullable disable
            // The print control is a div with an ng-click on printView, so it relies on the
            // controller scope opened above.
            WriteLiteral("\r\n\t\t                <div class=\"btn btn-sm btn-primary printbtn\" ng-click=\"printView()\" title=\"Print\">\r\n\t\t                    <i class=\"far fa-fw fa-print\"></i><span class=\"n-btn-label\"> Print</span>\r\n\t\t                </div>\r\n\t\t            </div>\r\n\t\t            <h5 class=\"my-0\"> <i class=\"far fa-fw fa-right-to-bracket\"></i>  ");
#nullable restore
#line (47,71)-(47,110) "Views/Repository/EndPoint.cshtml"
// The name passes through Html.AngularSafe, as does every model text written on this page.
Write(Html.AngularSafe(((Gallerel.Libraries.Model.Config.Interfaces.StandardItem)Model).Name));

#line default
#line hidden
#nullable disable
            WriteLiteral(" </h5>\r\n\t\t\t\t\t");
#nullable restore
#line (48,6)-(48,57) "Views/Repository/EndPoint.cshtml"
// Cast to IConfigCreatedChangedItem so the helper can read the created and changed details from
// the same model.
Write(Html.CreatedChanged(((Gallerel.Libraries.Model.Config.Interfaces.IConfigCreatedChangedItem)Model)));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t        </div>\r\n\t\t\t\t<div class=\"card-body\" n-hide-if-empty>\r\n\t\t\t\t\t");
#nullable restore
#line (51,6)-(51,181) "Views/Repository/EndPoint.cshtml"
// The panel model gets the end point, true, an empty string and whether Mapify is active.
Write(await Html.PartialAsync("Log/Tabs/RepositoryBaseItemPanel", new RepositoryBaseItemPanelViewModel(Model, true, "", Html.IsPartActive(GallerelFeatures.Mapify))));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t        </div>\r\n\t\t    </div>\r\n");
#nullable restore
#line (54,6)-(54,32) "Views/Repository/EndPoint.cshtml"
		    
			// The C4 Properties card depends only on the Mapify feature, not on any permission.
			if (Html.IsPartActive(GallerelFeatures.Mapify))
			{
				// A null, empty or whitespace component type name shows as "None", while the
				// description and category below fall back to "N/A".
				var componentTypeDisplay = string.IsNullOrWhiteSpace(Model.ComponentTypeName) ? "None" : Model.ComponentTypeName;

#line default
#line hidden
#nullable disable

#nullable disable
            WriteLiteral("\t\t\t\t<div class=\"card my-3\">\r\n\t\t\t\t\t<div class=\"card-header\">\r\n\t\t\t\t\t\t<i class=\"fas fa-fw fa-diagram-nested\"></i> C4 Properties\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div class=\"card-body\">\r\n\t\t\t\t\t\t<div class=\"form-group mb-2\">\r\n\t\t\t\t\t\t\t<label class=\"mb-0\">Component Type</label>\r\n\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t");
#nullable restore
#line (63,9)-(66,9) "Views/Repository/EndPoint.cshtml"
// Html.Raw writes the icon markup without encoding. A null ComponentTypeIconSource becomes the
// zero value before the cast to IconSourceType, and Url.Content("~/") supplies the application
// base path.
Write(Html.Raw(ComponentTypeIconHtml.Build(
									(Gallerel.Libraries.Model.Config.Types.IconSourceType)Model.ComponentTypeIconSource.GetValueOrDefault(),
									Model.ComponentTypeIconReference,
									Url.Content("~/"))));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t\t\t\t");
#nullable restore
#line (67,42)-(67,69) "Views/Repository/EndPoint.cshtml"
Write(Html.AngularSafe(componentTypeDisplay));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t<div class=\"form-group mb-2\">\r\n\t\t\t\t\t\t\t<label class=\"mb-0\">Component Type Description</label>\r\n\t\t\t\t\t\t\t<div>");
#nullable restore
#line (71,15)-(71,96) "Views/Repository/EndPoint.cshtml"
Write(Html.AngularSafe(string.IsNullOrWhiteSpace(Model.ComponentTypeDescription) ? "N/A" : Model.ComponentTypeDescription));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t<div class=\"form-group mb-0\">\r\n\t\t\t\t\t\t\t<label class=\"mb-0\">Category</label>\r\n\t\t\t\t\t\t\t<div>");
#nullable restore
#line (75,15)-(75,82) "Views/Repository/EndPoint.cshtml"
Write(Html.AngularSafe(string.IsNullOrWhiteSpace(Model.ComponentTypeCategory) ? "N/A" : Model.ComponentTypeCategory));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n");
#nullable restore
#line (79,4)-(79,6) "Views/Repository/EndPoint.cshtml"
			}

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t</div>\r\n");
#nullable restore
#line (81,5)-(81,31) "Views/Repository/EndPoint.cshtml"
  
				// Uses the same three flags as the col-xl-8 choice, so either both columns share
				// the xl row or the main column stands alone.
				if (eshowServices || eshowC4 || eshowTransportTypes)
				{

#line default
#line hidden
#nullable disable

#nullable disable
            WriteLiteral("\t\t\t<div class=\"col-12 col-xl-4 n-card-container mb-3\">\r\n");
#nullable restore
#line (84,6)-(87,8) "Views/Repository/EndPoint.cshtml"
			if (eshowServices)
			{

#line default
#line hidden
#nullable disable

#nullable disable
            // The ng-hide class keeps the services card hidden until AngularJS evaluates endPoint
            // as truthy, which happens only once the controller has set it.
            WriteLiteral("\t\t\t\t\t<div class=\"ng-hide\" ng-show=\"endPoint\">\r\n\t\t\t\t\t\t");
#nullable restore
#line (88,7)-(90,37) "Views/Repository/EndPoint.cshtml"
// NgModel names the scope path the card binds to, and EmptyText carries HTML markup rather than
// plain text.
Write(await Html.PartialAsync("Cards/ServicesCard", new RepositoryHasSystemEditCard()
						{
							Title = "Services", NgShow = "true", NgModel = "endPoint.Services", ShowIncludeDeletedCheckbox = false, EmptyText = "<strong>No Service uses this End Point.</strong> A Service uses an End Point when one of its Transport Contracts carries it."
						}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t</div>\r\n");
#nullable restore
#line (91,4)-(91,6) "Views/Repository/EndPoint.cshtml"
			}

#line default
#line hidden
#nullable disable
#nullable restore
#line (92,4)-(94,6) "Views/Repository/EndPoint.cshtml"
			// The documentation card is gated by eshowTransportTypes, the TransportsList
			// permission.
			if (eshowTransportTypes)
			{

#line default
#line hidden
#nullable disable

#nullable disable
#nullable restore
#line (95,6)-(96,88) "Views/Repository/EndPoint.cshtml"
// The card is read-only and keyed by ArticleLinkEntityType.EndPoint, with NgEntityId set to the id
// as a string.
Write(await Html.PartialAsync("Cards/DocumentationCard", new Gallerel.WebClientCore.Models.Cards.DocumentationCard()
					{
						EntityType = Gallerel.Libraries.Model.Config.Types.ArticleLinkEntityType.EndPoint, NgEntityId = Model.EndPointId.ToString(), EntityDisplayName = "End Point", IsReadOnly = true}));

#line default
#line hidden
#nullable disable
#nullable restore
#line (98,4)-(100,6) "Views/Repository/EndPoint.cshtml"
			}

#line default
#line hidden
#nullable disable
#nullable restore
#line (101,4)-(103,6) "Views/Repository/EndPoint.cshtml"
			if (eshowC4)
			{

#line default
#line hidden
#nullable disable

#nullable disable
#nullable restore
#line (104,6)-(104,123) "Views/Repository/EndPoint.cshtml"
// Binds to c4Usages in the controller scope, not to a property of the model.
Write(await Html.PartialAsync("Cards/C4UsageCard", new RepositoryEditCard() { Title = "C4 Diagrams", NgModel = "c4Usages" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (106,4)-(108,6) "Views/Repository/EndPoint.cshtml"
			}

#line default
#line hidden
#nullable disable

#nullable disable
            WriteLiteral("\t\t\t</div>\r\n");
#nullable restore
#line (110,4)-(110,9) "Views/Repository/EndPoint.cshtml"
				}

#line default
#line hidden
#nullable disable

#nullable disable
            WriteLiteral("\t</div>\r\n\r\n");
#nullable restore
#line (114,3)-(115,95) "Views/Repository/EndPoint.cshtml"
	// Statistics render outside the row, below both columns, only with the Statistics permission,
	// and get a newly created part model.
	if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Statistics, _scopedSettings.Settings))
	{

#line default
#line hidden
#nullable disable

#nullable disable
            WriteLiteral("\t\t<div class=\"my-3\">\r\n\t\t\t");
#nullable restore
#line (117,4)-(117,45) "Views/Repository/EndPoint.cshtml"
Write(await Html.PartialAsync("Repository/EndPoints/EndPointStatisticsPartial", new Gallerel.WebClientCore.Models.Parts.EndPointStatisticsPart()));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t</div>\r\n");
#nullable restore
#line (119,3)-(120,3) "Views/Repository/EndPoint.cshtml"
	}

#line default
#line hidden
#nullable disable

#nullable disable
            // Closes the controller div opened at the top, so every ng-click and ng-show above
            // stays inside its scope.
            WriteLiteral("</div>\r\n\r\n");
        }
        #pragma warning restore 1998
#nullable restore
#line (2,7)-(2,21) "Views/_ViewImports.cshtml"
       /// <summary>
       /// Set before ExecuteAsync runs; every IsPermitted call on the page passes its Settings.
       /// </summary>
       [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
#nullable disable

#nullable restore
#line (5,7)-(5,29) "Views/_ViewImports.cshtml"
       [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
#nullable disable

#nullable restore
#line (6,7)-(6,17) "Views/_ViewImports.cshtml"
       /// <summary>
       /// Builds the edit link and supplies the base path for component type icons.
       /// </summary>
       [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public IUrlHelper Url { get; private set; }
#nullable disable

#nullable restore
#line (7,7)-(7,23) "Views/_ViewImports.cshtml"
       [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public IViewComponentHelper Component { get; private set; }
#nullable disable

#nullable restore
#line (8,7)-(8,19) "Views/_ViewImports.cshtml"
       [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public IJsonHelper Json { get; private set; }
#nullable disable

#nullable restore
#line (9,14)-(9,58) "Views/_ViewImports.cshtml"
       /// <summary>
       /// Typed to EndPoint; the permission, feature and text helpers used throughout the page are
       /// called through it.
       /// </summary>
       [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public IHtmlHelper<Gallerel.Libraries.Model.Config.EndPoint> Html { get; private set; }
#nullable disable
    }
}
