/*
 * Renders the overview tab of an integration page from a FullIntegrationViewModel. It writes a
 * page header, optional reports and tickets cards, and a machine card with action buttons, then
 * one card per service that lists its contracts, message types, endpoints and systems as artifact
 * pills. ExecuteAsync writes everything in document order, and the injected _scopedSettings
 * supplies the link templates and decides which optional blocks appear. Each service card also
 * emits a script that adds that service's resource status list to window.resourceList, and a final
 * script sets that variable to an empty array if no card set it.
 */
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.Extensions.Configuration;
    using Gallerel.Libraries.Model;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models;

    // Page class tied to the view path given in the identifier metadata; its Model is a
    // FullIntegrationViewModel.
    [RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml")]
    [CreateNewOnMetadataUpdate]
    #nullable restore
    internal sealed class Views_Shared_Repository_Integrations_Tabs_IntegrationOverviewTab : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.FullIntegrationViewModel>
    #nullable disable
    {
        /// <summary>
        /// Execution context of the tag helper element being rendered; Begin replaces it and End
        /// restores the outer one around each script element.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the scope manager, null until the property below is first read.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first read, bound to this page's writing-scope methods, and reused for every
        /// later read.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Holds the script tag helper of the most recent script element; each service loop pass
        /// replaces it.
        /// </summary>
        private WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole tab in one pass; because view components and partials are awaited in
        /// place, output order follows code order, so moving a Write moves its markup.
        /// </summary>
        public override async Task ExecuteAsync()
        {
#nullable restore
#line 1 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
  
	// The header starts as the constant name, may gain an exceptions icon link below, and is then
	// passed to the page header component.
	var header = Constants.HeaderName;
	var color = Environments.MapFromSystemToColor(Model.SystemConfiguration);
	// A missing links object, or a null, empty or whitespace href, all become null, so the check
	// below adds the icon only for a usable href; for example, an href of three spaces adds no
	// icon.
	var linkHtml = string.IsNullOrWhiteSpace(Model.RepositoryLinks?.ConfigurationExceptionsHref) ? null : (Model.RepositoryLinks?.ConfigurationExceptionsHref);

	if (!string.IsNullOrWhiteSpace(linkHtml)) {
		// The href is placed into the header HTML by interpolation, and that header string is
		// later handed to the NewPageHeader component.
		header += $@" <a href=""{linkHtml}"" target=""_blank"" class=""link-primary"" role=""button""><span class=""btn k-icon-24 k-i-eye lg-icon-dim"" style=""vertical-align:top;padding-top:6px;position:relative"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" title=""Show Exceptions""></span> </a>";
	}

	// The template may contain the %ENVIRONMENT% token; only a non-blank template is expanded,
	// with every occurrence replaced by the environment's ToArticleName result, while a null or
	// blank template stays as it is and its card is skipped.
	var reportsLink = this._scopedSettings.Links.Reports;

	if (!string.IsNullOrWhiteSpace(reportsLink))
		reportsLink = reportsLink.Replace("%ENVIRONMENT%", Model.SystemConfiguration.Machine.Environment.ToArticleName());

	// The tickets template is expanded the same way, with the same environment value.
	var ticketsLink = this._scopedSettings.Links.Tickets;

	if (!string.IsNullOrWhiteSpace(ticketsLink))
		ticketsLink = ticketsLink.Replace("%ENVIRONMENT%", Model.SystemConfiguration.Machine.Environment.ToArticleName());

#line default
#line hidden
#nullable disable

#nullable restore
#line 25 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
// Passes an anonymous object to the NewPageHeader view component; its property names must match
// that component's parameters.
Write(await Component.InvokeAsync("NewPageHeader", new
{  
	PageTitle = header, 
	TitleSize = TitleSize.H2 }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n");
#nullable restore
#line 30 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
 // The reports card needs both the ReportLinks setting and a non-blank expanded link.
 if (this._scopedSettings.PageContent.Overview.Show.ReportLinks && !string.IsNullOrWhiteSpace(reportsLink))
{

#line default
#line hidden
#nullable disable

            WriteLiteral("\t<div id=\"reportsLink\" class=\"row pt-2 pb-3 g-0 h-12\">\r\n\t\t<div class=\"col mx-auto\">\r\n\t\t\t<div class=\"card mx-auto\">\r\n\t\t\t\t<div class=\"row g-0\">\r\n\t\t\t\t\t<div class=\"col-md-auto\" style=\"background-color: ");
#nullable restore
#line 36 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
                                                // The environment color from MapFromSystemToColor
                                                // fills the background of the icon column.
                                                Write(color);

#line default
#line hidden
#nullable disable

            WriteLiteral("\">\r\n\t\t\t\t\t\t<img src=\"img/icons/");
#nullable restore
#line 37 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
                                 // The platform type picks the icon folder and is also written as
                                 // the image title.
                                 Write(Core.PlatformType);

#line default
#line hidden
#nullable disable

            WriteLiteral("/logo-small.png\" class=\"card-img-right\" alt=\"PowerBI icon\"");
            // BeginWriteAttribute and EndWriteAttribute must stay paired around the attribute
            // value written between them.
            BeginWriteAttribute("title", " title=\"", 1777, "\"", 1807, 1);
#nullable restore
#line 37 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
WriteAttributeValue("", 1785, Core.PlatformType, 1785, 22, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div class=\"col\">\r\n\t\t\t\t\t\t<div class=\"card-body\">\r\n\t\t\t\t\t\t\t<h2 class=\"card-title\"><a");
            // The link target is the expanded reports template; the stretched-link class makes the
            // whole card clickable.
            BeginWriteAttribute("href", " href=\"", 1971, "\"", 1988, 1);
#nullable restore
#line 41 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
WriteAttributeValue("", 1978, reportsLink, 1978, 10, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"stretched-link\">Reports</a></h2>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n\t\t\t</div>\r\n\t\t</div>\r\n\t</div>\r\n");
#nullable restore
#line 49 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
}

#line default
#line hidden
#nullable disable

            WriteLiteral(" \r\n");
#nullable restore
#line 51 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
 // The tickets card follows the same two-part rule as the reports card, using the TicketLinks
 // setting.
 if (this._scopedSettings.PageContent.Overview.Show.TicketLinks && !string.IsNullOrWhiteSpace(ticketsLink))
{
	// A plain substring test on the whole URL: a link containing dev.azure.com gets the Azure icon
	// and label, and any other non-blank link gets the alternative icon and label.
	var markup = ticketsLink.Contains("dev.azure.com")
		? $"<a target=\"_blank\" href=\"{ticketsLink}\"><span class=\"pt-2 pb-1\"><i class=\"azure-color fab fa-azure\"></i></span><br/><span>Tickets in Azure</span></a>"
		: $"<a target=\"_blank\" href=\"{ticketsLink}\"><span class=\"pt-2 pb-1\"><i class=\"jira-color fab fa-jira\"></i></span><br/><span>Tickets in Jira</span></a>";

#line default
#line hidden
#nullable disable

            WriteLiteral(@"	<div id=""ticketLinks"" class=""row pt-2 pb-3 g-0 h-12"">
		<div class=""col mx-auto"">
			<div class=""card mx-auto"">
				<div class=""row g-0"">
					<div class=""col"">
						<div class=""card-body"">
							<h2 class=""card-title"">Related workitems/tickets:</h2>
										");
#nullable restore
#line 62 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
                   // Html.Raw keeps the anchor markup from being HTML-encoded.
                   Write(Html.Raw(markup));

#line default
#line hidden
#nullable disable

            WriteLiteral(" <span> For specific Deployment, Release or Pipeline</span>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n\t\t\t</div>\r\n\t\t</div>\r\n\t</div>\r\n");
#nullable restore
#line 70 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
}

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n\r\n");
            WriteLiteral(@"<div class=""row p-0 g-0"">
	<div class=""col p-2"">

		<div class=""card"" style=""background-color: #f2f2f2;height:100%;height:100%;position:relative;"">
			<div class=""row pt-2 m-0"">
				<div class=""col d-flex justify-content-between"">
					<h2 class=""card-title ps-2"">
					");
#nullable restore
#line 112 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
               // MachineFullNameWithStatusText returns markup, which Html.Raw writes without
               // encoding.
               Write(Html.Raw(Model.SystemConfiguration.MachineFullNameWithStatusText()));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line 113 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
					 // Internal users always pass, and external users pass only when
					 // PublicRepositoryLinks is on; for example, an external user with the flag
					 // off gives (false && true) || !true, which is false, so no buttons render.
					 if ((this._scopedSettings.PageContent.Overview.Show.PublicRepositoryLinks && Current.IsExternal) || !Current.IsExternal)
					{
						// Each button has its own setting, so either, both or neither may render.
						if (this._scopedSettings.EnableView.Button.ConnectedOverview)
						{
							// The href is relative and built from the machine name and domain; the
							// LinkButton is then rendered by _LinkButtonPartial.
							var buttonConnReport = new LinkButton
							{
								Name = "buttonConnectionReport",
								Style = "btn my-btn-info",
								Href = $"Views_ANN/ConnectedInfo/{Model.MachineName}/{Model.SystemConfiguration.Domain}",
								Icon = "k-icon k-i-link-arrow",
								Text = "Connected Views",
								Tooltip = "Show all configured Messaging Objects valid for this machine/domain (connected)."
							};

#line default
#line hidden
#nullable disable

#nullable restore
#line 127 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
							Write(await Html.PartialAsync("_LinkButtonPartial", buttonConnReport));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line 128 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
						}

						if (this._scopedSettings.EnableView.Button.CreateViews)
						{
							// The create link depends only on the machine name.
							var buttonCreateViews = new LinkButton
							{
								Name = "buttonCreateViews",
								Style = "btn my-btn-warning",
								Href = $"Views/Create/{Model.MachineName}",
								Icon = "k-icon k-i-dual-book",
								Text = "Create",
								Tooltip = "Create Views for a specific Machine."
							};

#line default
#line hidden
#nullable disable

#nullable restore
#line 142 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
							Write(await Html.PartialAsync("_LinkButtonPartial", buttonCreateViews));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line 143 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
						}
					}

#line default
#line hidden
#nullable disable

            // The Artifacts button starts hidden; the script at the end of the page shows it once
            // the document is ready.
            WriteLiteral(@"				</div>
			</div>
			<div class=""row pt-2 m-0"">
				<div class=""col d-flex justify-content-between"">
				<h2 class=""card-title ps-2"">
					<button class=""btn my-btn-primary btn-block btn-icon"" id=""btnShowConfiguration"" style=""display:none"" type=""button"" onclick=""redirectToPage('Artifacts')"" data-bs-toggle=""tooltip"" data-bs-placement=""bottom"" title=""Complete list of Resources"">Artifacts</button>
				   </h2>
				</div>
			</div>
		</div>
	</div>
</div>
");
#nullable restore
     // A null Services collection yields no service cards; services are sorted by
     // ArtifactRenamingOrNameAsString, and the same key sorts every nested list below.
     foreach (var s in (Model.SystemConfiguration.Services ?? Enumerable.Empty<Gallerel.Libraries.Model.Config.Service>()).OrderBy(s => s.ArtifactRenamingOrNameAsString()))
     {

#line default
#line hidden
#nullable disable

            WriteLiteral(@"		<div class=""row  mb-2 ms-2 me-2"">
			<div class=""col"">
				<div class=""card h-100"">
					<div class=""card-body"">
");
            WriteLiteral("							");
            // ArtifactPill receives each artifact under the parameter name resource.
            Write(await Component.InvokeAsync("ArtifactPill", new { resource = s }));
            WriteLiteral("\r\n");
            WriteLiteral("							");
            // Begin opens a tag helper scope for this script element; the lambda writes the body
            // only when content is requested, and End must follow the Write of Output so the outer
            // context comes back.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "resourceListScript", async () => {
                WriteLiteral("\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t(function() {\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tvar list = ");
                // Inlines this service's resource status list as JSON, so each service card adds
                // its own list.
                WriteLiteral(Html.ResourceStatusCodeJson(s.Resources));
                // Appends to any list an earlier card already set; after three cards,
                // window.resourceList holds all their entries in card order.
                WriteLiteral(";\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tif (window.resourceList) {\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\twindow.resourceList = window.resourceList.concat(list);\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t} else {\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\twindow.resourceList = list;\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t}\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t})();\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t");
            });
            // A new ScriptTagHelper is created and added to each new execution context, one per
            // service.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the tag helper left the content unchanged, the original script body is rendered
            // into the output before it is written.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");

            // A null Contracts list counts as empty; the lambda parameter here names a contract,
            // not the outer service.
            foreach (var contract in (s.Contracts ?? Enumerable.Empty<Gallerel.Libraries.Model.Config.Contract>()).OrderBy(s => s.ArtifactRenamingOrNameAsString()))
            {
                // Searches all services of the configuration for one whose ServiceId equals the
                // contract's service id; the match is only used as a presence test.
                var serviceWithCorrectContract = Model.SystemConfiguration.Services.FirstOrDefault(s => {
                    return s.ServiceId == contract.Service?.ServiceId;
                });

                // The contract's shaded row is written only when such a service exists.
                if (serviceWithCorrectContract != null)
                {
                    WriteLiteral("\t\t\t\t\t\t\t\t<div class=\"row  mb-2 ms-2 pt-1 pb-1 border-start rounded-start\" style=\"background-color: #ffe6cc;\">\r\n\t\t\t\t\t\t\t\t\t<div class=\"col\">\r\n\t\t\t\t\t\t\t\t\t\t");
                    Write(await Component.InvokeAsync("ArtifactPill", new { resource = contract }));
                    WriteLiteral("\r\n\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t</div>\r\n");
                }

                // Message types are listed even when the contract row above was skipped.
                foreach (var messageType in (contract.MessageTypes ?? Enumerable.Empty<Gallerel.Libraries.Model.Config.MessageType>()).OrderBy(s => s.ArtifactRenamingOrNameAsString()))
                {
                    WriteLiteral("\t\t\t\t\t\t\t\t");
                    Write(await Component.InvokeAsync("ArtifactPill", new { resource = messageType }));
                    WriteLiteral("\r\n");
                }
            }

            // Null endpoint lists count as empty; the sending and receiving endpoints are combined
            // here, and the OrderBy below interleaves them by their name key.
            var endPoints = (s.SendingEndpoints ?? new List<Gallerel.Libraries.Model.Config.EndPoint>()).Concat(s.ReceivingEndpoints ?? new List<Gallerel.Libraries.Model.Config.EndPoint>());
            foreach (var endPoint in endPoints.OrderBy(s => s.ArtifactRenamingOrNameAsString()))
            {
                WriteLiteral("\t\t\t\t\t\t\t");
                Write(await Component.InvokeAsync("ArtifactPill", new { resource = endPoint }));
                WriteLiteral("\r\n");

                // Each endpoint's systems follow directly after that endpoint's pill.
                foreach (var system in (endPoint.Systems ?? Enumerable.Empty<Gallerel.Libraries.Model.Config.System>()).OrderBy(s => s.ArtifactRenamingOrNameAsString()))
                {
                    WriteLiteral("\t\t\t\t\t\t\t\t");
                    Write(await Component.InvokeAsync("ArtifactPill", new { resource = system }));
                    WriteLiteral("\r\n");
                }
            }

            // Closes the card of the current service.
            WriteLiteral("\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n\t\t\t</div>\r\n\t\t</div>\r\n");
#nullable restore
#line 255 "/Views/Shared/Repository/Integrations/Tabs/IntegrationOverviewTab.cshtml"
    }

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
            WriteLiteral("<script type=\"text/javascript\">");
            // Runs after all service cards, so the empty-array fallback takes effect only when no
            // card set window.resourceList.
            await WriteResourceListCleanup();
            WriteLiteral("</script>\r\n");
            // Shows the Artifacts button once jQuery reports the DOM as ready.
            WriteLiteral("<script type=\"text/javascript\">\r\n\t$(function () {\r\n\t\tdocument.getElementById(\'btnShowConfiguration\').style.display = \"block\";\r\n\t});\r\n</script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies the link templates and visibility flags read throughout ExecuteAsync; it is set
        /// by Razor injection before rendering.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.FullIntegrationViewModel> Html { get; private set; }
        /// <summary>
        /// Runs the tag helpers attached to each execution context.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();

        #pragma warning disable 1998
        /// <summary>
        /// Writes the fallback assignment inside the script element that the caller opens and
        /// closes.
        /// </summary>
        private async Task WriteResourceListCleanup()
        {
            WriteLiteral("window.resourceList = window.resourceList || [];");
        }
        #pragma warning restore 1998
    }
}
