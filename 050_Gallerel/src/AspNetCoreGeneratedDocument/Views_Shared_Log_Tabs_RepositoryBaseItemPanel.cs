/*
 * Renders the read-only detail panel for one repository item as HTML, writing fixed markup and
 * values from the model in document order into the page output. ExecuteAsync writes the shared
 * header rows first: anchor, repository link, name, description, web site and tags. It then adds
 * kind-specific rows: an integration block, followed by a chain that picks at most one of service,
 * contract, message type or end point. Last come collapsible cards for custom metadata and custom
 * fields, built by partial views. The injected _scopedSettings, Url and Html are set before
 * ExecuteAsync runs and are used by every branch. Many values are handed to AngularJS expressions
 * that the client evaluates later.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Gallerel.Libraries.Core;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Interfaces;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.Libraries.Model.Config.Types;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models;

    /// <summary>
    /// The Identifier metadata ties this page class to the view path, so the view can be found by
    /// that path. CreateNewOnMetadataUpdate asks for a new type, rather than a patched one, when
    /// metadata is updated at run time.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Log/Tabs/RepositoryBaseItemPanel.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Log_Tabs_RepositoryBaseItemPanel : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryBaseItemPanelViewModel>
    {
        public Views_Shared_Log_Tabs_RepositoryBaseItemPanel()
        {
        }
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole panel in a single pass. Only the two partial views at the end are
        /// awaited, and everything before them is written synchronously, so the order of the Write
        /// calls is the order of the HTML.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
// The ng-controller element wraps every row up to the clearfix. The custom metadata and custom
// field cards are written after it closes, outside this element.
WriteLiteral("\r\n<div ng-controller=\"repositoryBaseItemPanelController\">\r\n    <div class=\"anchor\"");
// The final argument 1 is the number of value parts that follow before EndWriteAttribute; it has
// to match the WriteAttributeValue calls that follow.
BeginWriteAttribute("id", " id=\"", 205, "\"", 298, 1);
// The anchor id joins item id, panel Id and item type with underscores: item id 42, Model.Id 3 and
// a type whose interpolated text is Service give "42_3_Service". Including Model.Id keeps the id
// distinct when the same item appears in two panels on one page.
WriteAttributeValue("", 210, $"{Model.RepositoryItem.GetItemId()}_{Model.Id}_{Model.RepositoryItem.GetItemType()}", 210, 88, false);
EndWriteAttribute();
WriteLiteral("></div>\r\n\t");
// Passing id as an explicit null stops the current request's id route value from being reused, so
// the link targets the Repository action itself. Whether a link appears at all is decided by the
// helper, using the model and the scoped settings.
Write(Html.AddIRepositoryItemLinkIfAccess(Url.Action("", "Repository", new { id = (int?) null }), Model, _scopedSettings.Settings));
WriteLiteral("\r\n");
 // Wrapped and unwrapped panels are mutually exclusive here: an unwrapped panel gets this name
 // row, and only a wrapped panel gets the tag row further down.
 if (!Model.IsWrapped)
{
WriteLiteral("\t\t<div class=\"repository-item-name\">\r\n");
             // For deleted items the danger badge is written before the name, inside the same row,
             // so the name stays visible.
             if (Model.RepositoryItem.IsDeleted)
            {
WriteLiteral("                <span class=\"badge badge-danger\" title=\"This item is deleted\"><i class=\"fal fa-" +
"fw fa-trash-can\"></i> Deleted</span>\r\n");
            }
WriteLiteral("            <span class=\"text-black-50\">Name:</span> <strong>");
                                                                     Write(Html.RepositoryItemNameLink(Url,  Model.RepositoryItem, _scopedSettings.Settings));
WriteLiteral("</strong>\r\n        </div>\r\n");
}
WriteLiteral("\t");
// Description and web site are written for every item kind, whether the panel is wrapped or not.
Write(Model.RepositoryItem.FormatDescription());
WriteLiteral("\r\n\t");
Write(Model.RepositoryItem.FormatWebSite());
WriteLiteral("\r\n");
 if (Model.IsWrapped)
{
	// The as-cast returns null for items that do not implement ITaggable, and then no tag markup
	// is written at all.
	var item = Model.RepositoryItem as ITaggable;
	if (item != null)
	{
		  Write(item.FormatTags("repository-item-other"));
	}
}	
WriteLiteral("\r\n");
 // This block is separate from the if/else-if chain that follows, so an item is tested against the
 // integration case and then against the chain as well.
 if(Model.RepositoryItem.IsIntegration())
{
	var integration = (Integration) Model.RepositoryItem;
	// A null, empty or whitespace-only component type name is shown as "N/A".
	var tType = string.IsNullOrWhiteSpace(integration.ComponentTypeName) ? "N/A" : integration.ComponentTypeName;
	// The nullable icon source falls back to 0 and a null reference falls back to an empty string.
	// The builder below then always receives values, even when no component type is set.
	var tTypeIconSource = (int?)integration.ComponentTypeIconSource ?? 0;
	var tTypeIconReference = integration.ComponentTypeIconReference ?? "";

	// When Model.HasDedicatedC4Panel is true the component type row is left out, but the local
	// values above are still computed.
	if (!Model.HasDedicatedC4Panel)
	{
WriteLiteral("\t\t\t<div class=\"repository-item-other\" title=\"Component Type\">\r\n\t\t\t\t<i class=\"far fa" +
"-fw fa-shapes\"></i>\r\n\t\t\t\t");
           // Html.Raw writes the builder's markup unencoded. Url.Content("~/") gives the
           // application root path, so icon references can be turned into paths relative to the
           // app.
           Write(Html.Raw(ComponentTypeIconHtml.Build((IconSourceType)tTypeIconSource, tTypeIconReference, Url.Content("~/"))));
WriteLiteral("\r\n\t\t\t\t");
           Write(Html.AngularSafe(tType));
WriteLiteral("\r\n\t\t\t</div>\r\n");
	}

}
WriteLiteral("\r\n");
 // Only one of service, contract, message type or end point can be rendered for an item, because
 // the chain stops at the first kind that matches.
 if (Model.RepositoryItem.IsService())
{
	var service = (Service) Model.RepositoryItem;
	// The icon comes from the service's linked System. With no System the source falls back to 0
	// and the reference to "", so an icon is still built before the "N/A" text.
	var tTypeIconSource = (int?)service.System?.ComponentTypeIconSource ?? 0;
	var tTypeIconReference = service.System?.ComponentTypeIconReference ?? "";

// Until AngularJS compiles the page, the ng-show="false" span shows "..." and the ng-hide class
// hides the real content. After binding the two swap, so the raw expression text is never visible.
WriteLiteral("\t\t<div class=\"repository-item-other\" title=\"Direction\">\r\n\t\t\t<i class=\"far fa-fw fa-diamon" +
"d-turn-right\"></i> \r\n\t\t\t<span ng-show=\"false\">...</span>\r\n\t\t\t<span class=\"ng-hide\" ng-show=\"true\"" +
">\r\n\t\t\t\t<span ng-bind-html=\"directionHelper.getSpanIcon(");
                                                              // The direction is written as its integer value into
                                                              // the client expression. A direction whose value is
                                                              // 2 becomes directionHelper.getSpanIcon(2), and the
                                                              // client helper turns that into an icon and a name.
                                                              Write((int)service.Direction);
WriteLiteral(")\"></span> {{directionHelper.getName(");
                                                                                          Write((int)service.Direction);
WriteLiteral(")}}\r\n\t\t\t</span>\r\n\t\t</div>\r\n        <div class=\"repository-item-other repository-i" +
"tem-other-nowrap\" title=\"System\">\r\n\t\t\t");
       // This overload asks for size 18, no extra CSS class and a trailing space. It is called
       // whether or not a System exists.
       Write(Html.Raw(Gallerel.WebClientCore.Helpers.ComponentTypeIconHtml.Build((IconSourceType)tTypeIconSource, tTypeIconReference, Url.Content("~/"), 18, cssClass: string.Empty, spaceAfter: true)));
WriteLiteral("\r\n");
         if (service.System != null)
		{
       // The system name is HTML-encoded here before it is passed, together with the id as a
       // string. The helper decides from the settings whether to offer view or edit.
       Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.System, null, service.System.SystemId.ToString(),
		   Html.Encode(service.System.Name), controllerName: "System", includeChangedCreated: false));
		}
		else
		{
WriteLiteral("\t\t\t\t<span class=\"text-black-50\">N/A</span>\r\n");
		}
WriteLiteral("\t\t</div>\r\n");
}
else if (Model.RepositoryItem.IsContract())
{
	// A contract shows two rows, System and Service. Each falls back to "N/A" on its own when its
	// reference is null.
	var contract = (Contract) Model.RepositoryItem;
	var tTypeIconSource = (int?)contract.System?.ComponentTypeIconSource ?? 0;
	var tTypeIconReference = contract.System?.ComponentTypeIconReference ?? "";
WriteLiteral("        <div class=\"repository-item-other repository-item-other-nowrap\">\r\n\t\t" +
"\t<span title=\"System\">\r\n\t\t\t\t");
           Write(Html.Raw(Gallerel.WebClientCore.Helpers.ComponentTypeIconHtml.Build((IconSourceType)tTypeIconSource, tTypeIconReference, Url.Content("~/"), 18, cssClass: string.Empty, spaceAfter: true)));
WriteLiteral("\r\n\t\t\t</span> \r\n");
         if (contract.System != null)
		{
       Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.System, null, contract.System.SystemId.ToString(), Html.Encode(contract.System.Name), controllerName: "System", includeChangedCreated: false));
		}
		else
		{
WriteLiteral("\t\t\t\t<span class=\"text-black-50\">N/A</span>\r\n");
		}
WriteLiteral("\t\t</div>\r\n        <div class=\"repository-item-other repository-item-other-nowrap\">" +
"\r\n            <span title=\"Service\"><i class=\"far fa-fw fa-gear\"></i></span> \r\n");
			// The service row has the same shape as the system row, but uses the Service
			// permission object type and the service id.
			if (contract.Service != null)
            {
       Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.Service, null, contract.Service.ServiceId.ToString(), Html.Encode(contract.Service.Name), controllerName: "Service", includeChangedCreated: false));
			}
			else
			{
WriteLiteral("\t\t\t\t<span class=\"text-black-50\">N/A</span>\r\n");
			}
WriteLiteral("\t\t</div>\r\n");
}
else if (Model.RepositoryItem.IsMessageType())
{
	var messageType = (MessageType) Model.RepositoryItem;
	// The component type fallbacks here repeat those of the integration and end point branches: a
	// blank name becomes "N/A", a null source becomes 0 and a null reference becomes "".
	var tType = string.IsNullOrWhiteSpace(messageType.ComponentTypeName) ? "N/A" : messageType.ComponentTypeName;
	var tTypeIconSource = (int?)messageType.ComponentTypeIconSource ?? 0;
	var tTypeIconReference = messageType.ComponentTypeIconReference ?? "";

	if (!Model.HasDedicatedC4Panel)
	{
WriteLiteral("\t\t\t<div class=\"repository-item-other\" title=\"Component Type\">\r\n\t\t\t\t<i class=\"far fa" +
"-fw fa-shapes\"></i>\r\n\t\t\t\t");
           Write(Html.Raw(ComponentTypeIconHtml.Build((IconSourceType)tTypeIconSource, tTypeIconReference, Url.Content("~/"))));
WriteLiteral("\r\n\t\t\t\t");
           Write(Html.AngularSafe(tType));
WriteLiteral("\r\n\t\t\t</div>\r\n");
	}
WriteLiteral("\t\t<div class=\"repository-item-other\">\r\n\t\t\t<span class=\"text-black-50\">Days to keep Ev" +
"ents:</span> \r\n");
			// A null retention value is shown as an infinity icon rather than a number. Zero is
			// not null, so it prints as 0. The same rule applies to context and bodies below.
			if (messageType.DaysToKeepEvents != null)
			{
           Write(messageType.DaysToKeepEvents);
			}
			else
			{
WriteLiteral("\t\t\t\t<i class=\"far fa-infinity\"></i>\r\n");
			}
WriteLiteral("\t\t</div>\r\n\t\t<div class=\"repository-item-other\">\r\n\t\t\t<span class=\"text-black-50\">Days to" +
" keep Context:</span> \r\n");
			if (messageType.DaysToKeepContext != null)
			{
           Write(messageType.DaysToKeepContext);
			}
			else
			{
WriteLiteral("\t\t\t\t<i class=\"far fa-infinity\"></i>\r\n");
			}
WriteLiteral("\t\t</div>\r\n\t\t<div class=\"repository-item-other\">\r\n\t\t\t<span class=\"text-black-50\">Days to" +
" keep Bodies:</span> \r\n");
			if (messageType.DaysToKeepBodies != null)
			{
           Write(messageType.DaysToKeepBodies);
			}
			else
			{
WriteLiteral("\t\t\t\t<i class=\"far fa-infinity\"></i>\r\n");
			}
WriteLiteral("\t\t</div>\r\n\t\t<div class=\"repository-item-other\">\r\n\t\t\t<span class=\"text-black-50\">Charact" +
"er encoding:</span>\r\n\t\t\t");
       // Unlike the end point branch, the message type encoding is passed without a null check, so
       // it is read as a plain, non-nullable value.
       Write(MessageEncodingManager.GetName(messageType.MessageEncodingType));
WriteLiteral("\r\n\t\t</div>\r\n\t\t<div class=\"repository-item-other\">\r\n\t\t\t<span class=\"text-black-50\">First" +
" Event:</span>\r\n");
			// The title shows the UTC time as text. The ng-bind puts the ISO form inside single
			// quotes in the call to nCommon.fromOffsetToLocalFormatted, which fills the empty span
			// with local time on the client. With no first event the row shows plain "N/A".
			if (messageType.EventFirstSeen != null){
WriteLiteral("\t\t\t\t<span");
BeginWriteAttribute("title", " title=\"", 7596, "\"", 7647, 2);
WriteAttributeValue("", 7604, "UTC:", 7604, 4, true);
WriteAttributeValue(" ", 7608, messageType.EventFirstSeen.Value.LogDateTime(), 7609, 38, false);
EndWriteAttribute();
BeginWriteAttribute("ng-bind", " \r\n\t\t\t\t\t  ng-bind=\"", 7648, "\"", 7746, 3);
WriteAttributeValue("", 7667, "nCommon.fromOffsetToLocalFormatted(\'", 7667, 36, true);
WriteAttributeValue("", 7703, messageType.EventFirstSeen.Value.LogDateTimeISO(), 7703, 41, false);
WriteAttributeValue("", 7744, "\')", 7744, 2, true);
EndWriteAttribute();
WriteLiteral(" class=\"informational-alt-title\">                            \r\n\t\t\t\t</span>\r\n");
			}
			else
			{
WriteLiteral("\t\t\t\t<span>N/A</span>\r\n");
			}
WriteLiteral("\t\t</div>\r\n\t\t<div class=\"repository-item-other\">\r\n\t\t\t<span class=\"text-black-50\">Last " +
"Event:</span>\r\n");
			// The last event row follows the same pattern as the first event row: a UTC tooltip
			// plus a client-side local-time binding, or "N/A" when no value is set.
			if (messageType.EventLastSeen != null){
WriteLiteral("\t\t\t\t<span");
BeginWriteAttribute("title", " title=\"", 8011, "\"", 8061, 2);
WriteAttributeValue("", 8019, "UTC:", 8019, 4, true);
WriteAttributeValue(" ", 8023, messageType.EventLastSeen.Value.LogDateTime(), 8024, 37, false);
EndWriteAttribute();
BeginWriteAttribute("ng-bind", "\r\n\t\t\t\t\t  ng-bind=\"", 8062, "\"", 8158, 3);
WriteAttributeValue("", 8080, "nCommon.fromOffsetToLocalFormatted(\'", 8080, 36, true);
WriteAttributeValue("", 8116, messageType.EventLastSeen.Value.LogDateTimeISO(), 8116, 40, false);
WriteAttributeValue("", 8156, "\')", 8156, 2, true);
EndWriteAttribute();
WriteLiteral(" class=\"informational-alt-title\">\r\n\t\t\t\t</span>\r\n");
			}
			else
			{
WriteLiteral("\t\t\t\t<span>N/A</span>\r\n");
			}
WriteLiteral("\t\t</div>\r\n");
		// The two body size rows are written only when the current settings grant the
		// Administration permission object type; other users see no size information.
		if (Html.IsPermitted(PermissionObjectTypes.Administration, _scopedSettings.Settings))
		{
WriteLiteral("\t\t\t<div class=\"repository-item-other\">\r\n\t\t\t\t<span class=\"text-black-50 informational-alt-title\" title=\"The size of the largest primary body ever seen for a Log Event of this Message Type, since forever. Only the primary body is measured, any additional bodies on the Log Event are ignored.\">Max Body Size:</span>\r\n\t\t\t\t");
           Write(messageType.MaxSeenSize.BodySize(true));
WriteLiteral("\r\n\t\t\t</div>\r\n\t\t\t<div class=\"repository-item-other\">\r\n\t\t\t\t<span class=\"text-black-50 infor" +
"mational-alt-title\" title=\"The size of the largest primary body seen for this Message Type within the 'Days to keep Bodies' retention window. Once the Log Event behind the value ages past that window the value falls back to 0 and starts over from the next Log Event. When Bodies are never removed this is the same as Max Body Size.\">Max Recent Body Size:</span>\r\n");
				// The model's exceeds-limit flag decides the display. A true flag wraps the recent
				// size in a danger badge and calls BodySize with false; otherwise the size is
				// written plainly with BodySize(true).
				if (messageType.MaxSeenRecentSizeExceedsLimit)
				{
WriteLiteral("\t\t\t\t\t<span class=\"badge badge-danger\" title=\"A body this large was seen for this Messag" +
"e Type, which is larger than the System Parameter 'MessageProcessingMaxBody" +
"Size' allows. Logging Service cannot process Log Events with a body this larg" +
"e, they get Processing State Error and are never indexed.\">\r\n\t\t\t\t\t\t<i class=\"fas fa" +
"-fw fa-triangle-exclamation\"></i> ");
                          Write(messageType.MaxSeenRecentSize.BodySize(false));
WriteLiteral("\r\n\t\t\t\t\t</span>\r\n");
				}else
				{
               Write(messageType.MaxSeenRecentSize.BodySize(true));
				}
WriteLiteral("\t\t\t</div>\r\n");
		}
}else if(Model.RepositoryItem.IsEndPoint())
{
	// The end point branch combines the component type rows of the message type branch with
	// direction, URI, end point type, log agent, encoding and event times.
	var endpoint =  (EndPoint) Model.RepositoryItem;
	var tType = string.IsNullOrWhiteSpace(endpoint.ComponentTypeName) ? "N/A" : endpoint.ComponentTypeName;
	var tTypeIconSource = (int?)endpoint.ComponentTypeIconSource ?? 0;
	var tTypeIconReference = endpoint.ComponentTypeIconReference ?? "";

	if (!Model.HasDedicatedC4Panel)
	{
WriteLiteral("\t\t\t<div class=\"repository-item-other\" title=\"Component Type\">\r\n\t\t\t\t<i class=\"far fa" +
"-fw fa-shapes\"></i>\r\n\t\t\t\t");
           Write(Html.Raw(ComponentTypeIconHtml.Build((IconSourceType)tTypeIconSource, tTypeIconReference, Url.Content("~/"))));
WriteLiteral("\r\n\t\t\t\t");
           Write(Html.AngularSafe(tType));
WriteLiteral("\r\n\t\t\t</div>\r\n");
	}
WriteLiteral("\t\t<div class=\"repository-item-other\" title=\"Direction\">\r\n\t\t\t<i class=\"far fa-fw fa-diamon" +
"d-turn-right\"></i> \r\n\t\t\t<span ng-show=\"false\">...</span>\r\n\t\t\t<span class=\"ng-hide\" ng-show=\"true\"" +
">\r\n\t\t\t\t<span ng-bind-html=\"directionHelper.getSpanIcon(");
                                                              // The same direction widget as for services, but fed
                                                              // from DirectionId; it is cast to int so the client
                                                              // expression receives a number.
                                                              Write((int)endpoint.DirectionId);
WriteLiteral(")\"></span> {{directionHelper.getName(");
                                                                                               Write((int)endpoint.DirectionId);
WriteLiteral(")}}\r\n\t\t\t</span>\r\n\t\t</div>\r\n\t\t<div class=\"repository-item-other\" title=\"URI\">\r" +
"\n\t\t\t<i class=\"far fa-fw fa-link-simple\"></i> ");
                                            Write(Html.AngularSafe(endpoint.URI));
WriteLiteral("\r\n\t\t</div>\r\n");
		// The end point type row appears only when a type is set. Its title parts are joined with
		// the space prefixes given, which yields "End Point Type - Description: " followed by the
		// description.
		if (endpoint.EndPointType != null)
		{
WriteLiteral("\t\t\t<div");
BeginWriteAttribute("title", " title=\"", 11018, "\"", 11111, 6);
WriteAttributeValue("", 11026, "End", 11026, 3, true);
WriteAttributeValue(" ", 11029, "Point", 11030, 6, true);
WriteAttributeValue(" ", 11035, "Type", 11036, 5, true);
WriteAttributeValue(" ", 11040, "-", 11041, 2, true);
WriteAttributeValue(" ", 11042, "Description:", 11043, 13, true);
WriteAttributeValue(" ", 11055, Html.AngularSafeAttribute(endpoint.EndPointType.Description), 11056, 55, false);
EndWriteAttribute();
WriteLiteral(">\r\n\t\t\t\t<i class=\"far fa-fw fa-plug\"></i> ");
                            Write(Html.AngularSafe(endpoint.EndPointType.Name));
WriteLiteral("\r\n\t\t\t</div>\r\n");
		}
WriteLiteral("\t\t<div title=\"Log Agent\">\r\n\t\t\t<i class=\"far fa-fw fa-box-archive\"></i>\r\n");
			// With no log agent, the row still appears and shows "N/A".
			if (endpoint.LogAgent != null)
			{
				// Edit access is decided here by Html.IsAdministrator, not by the Administration
				// permission check used for body sizes. Only administrators get a link to the
				// LogAgent action of the Admin controller with the agent id, which opens in a new
				// tab.
				if (Html.IsAdministrator())
				{
WriteLiteral("\t\t\t\t\t<span class=\"word-wrapper\">\r\n\t\t\t\t\t\t<span");
BeginWriteAttribute("title", " title=\"", 11394, "\"", 11453, 1);
WriteAttributeValue("", 11402, Html.AngularSafeAttribute(endpoint.LogAgent.Description), 11402, 51, false);
EndWriteAttribute();
WriteLiteral(">");
                                                                                   Write(Html.AngularSafe(endpoint.LogAgent.Name));
WriteLiteral("</span> \r\n\t\t\t\t\t\t<a");
BeginWriteAttribute("href", " href=\"", 11508, "\"", 11584, 1);
WriteAttributeValue("", 11515, Url.Action("LogAgent", "Admin", new { id = endpoint.LogAgent.LogAgentId }), 11515, 69, false);
EndWriteAttribute();
WriteLiteral(" target=\"_blank\" title=\"Edit this Log Agent\" class=\"text-success\">\r\n                " +
"            <i class=\"far fa-pen-to-square\"></i><sup><i class=\"far fa-arrow-up-rig" +
"ht-from-square\"></i></sup>\r\n\t\t\t\t\t\t</a>\r\n\t\t\t\t\t</span>\r\n");
				}
				else
				{
WriteLiteral("\t\t\t\t\t<span");
BeginWriteAttribute("title", " title=\"", 11829, "\"", 11888, 1);
WriteAttributeValue("", 11837, Html.AngularSafeAttribute(endpoint.LogAgent.Description), 11837, 51, false);
EndWriteAttribute();
WriteLiteral(" class=\"word-wrapper\">");
                                                                                  Write(Html.AngularSafe(endpoint.LogAgent.Name));
WriteLiteral("</span>\r\n");
				}
			}
			else
			{
WriteLiteral("\t\t\t\t<span class=\"text-black-20\">N/A</span>\r\n");
			}
WriteLiteral("\t\t</div>\r\n\t\t<div class=\"repository-item-other\" title=\"Character encoding\">\r\n\t\t\t<i clas" +
"s=\"far fa-fw fa-text\"></i>\r\n");
			// A null encoding on an end point is shown as inherited from the Message Type rather
			// than as "N/A".
			if (endpoint.MessageEncodingType != null)
			{
           Write(MessageEncodingManager.GetName(endpoint.MessageEncodingType.Value));
			}
			else
			{
WriteLiteral("\t\t\t\t<span class=\"text-black-50\">Inherited from the Message Type</span>\r\n");
			}
WriteLiteral("\t\t</div>\r\n\t\t<div class=\"repository-item-other\">\r\n\t\t\t<span class=\"text-black-50\">First" +
" Event:</span>\r\n");
			// The first and last event rows repeat the message type pattern exactly, including the
			// UTC title and the local-time ng-bind.
			if (endpoint.EventFirstSeen != null){
WriteLiteral("\t\t\t\t<span");
BeginWriteAttribute("title", " title=\"", 12514, "\"", 12565, 2);
WriteAttributeValue("", 12522, "UTC:", 12522, 4, true);
WriteAttributeValue(" ", 12526, endpoint.EventFirstSeen.Value.LogDateTime(), 12527, 38, false);
EndWriteAttribute();
BeginWriteAttribute("ng-bind", " \r\n\t\t\t\t\t  ng-bind=\"", 12566, "\"", 12664, 3);
WriteAttributeValue("", 12585, "nCommon.fromOffsetToLocalFormatted(\'", 12585, 36, true);
WriteAttributeValue("", 12621, endpoint.EventFirstSeen.Value.LogDateTimeISO(), 12621, 41, false);
WriteAttributeValue("", 12662, "\')", 12662, 2, true);
EndWriteAttribute();
WriteLiteral(" class=\"informational-alt-title\">                            \r\n\t\t\t\t</span>\r\n");
			}
			else
			{
WriteLiteral("\t\t\t\t<span>N/A</span>\r\n");
			}
WriteLiteral("\t\t</div>\r\n\t\t<div class=\"repository-item-other\">\r\n\t\t\t<span class=\"text-black-50\">Last" +
" Event:</span> \r\n");
			if (endpoint.EventLastSeen != null){
WriteLiteral("\t\t\t\t<span");
BeginWriteAttribute("title", " title=\"", 12930, "\"", 12980, 2);
WriteAttributeValue("", 12938, "UTC:", 12938, 4, true);
WriteAttributeValue(" ", 12942, endpoint.EventLastSeen.Value.LogDateTime(), 12943, 37, false);
EndWriteAttribute();
BeginWriteAttribute("ng-bind", " \r\n\t\t\t\t\t  ng-bind=\"", 12981, "\"", 13078, 3);
WriteAttributeValue("", 13000, "nCommon.fromOffsetToLocalFormatted(\'", 13000, 36, true);
WriteAttributeValue("", 13036, endpoint.EventLastSeen.Value.LogDateTimeISO(), 13036, 40, false);
WriteAttributeValue("", 13076, "\')", 13076, 2, true);
EndWriteAttribute();
WriteLiteral(" class=\"informational-alt-title\">                            \r\n\t\t\t\t</span>\r\n");
			}
			else
			{
WriteLiteral("\t\t\t\t<span>N/A</span>\r\n");
			}
WriteLiteral("\t\t</div>\r\n");
}
// Closes the controller element; the cards that follow are siblings of it.
WriteLiteral("\t<div class=\"clearfix\"></div>\r\n</div>\r\n\r\n");
 // A null or empty metadata collection writes nothing. Otherwise the card starts expanded, because
 // its body has the "collapse show" classes.
 if(Model.RepositoryItem.CustomMetaDatas != null && Model.RepositoryItem.CustomMetaDatas.Count > 0) { 
WriteLiteral("\t<div class=\"card mt-2\">\r\n        <div class=\"card-header clickable\" data-target=\"ca" +
"rd\" data-toggle=\"collapse\">\r\n            <div class=\"card-title mb-0\">\r\n            " +
"    <div class=\"float-right accordion-icon collapseClosed ml-2\">\r\n            " +
"        <i class=\"fa fa-chevron-right fa-fw fa-w-10\"></i>\r\n                </div>" +
"\r\n                <div class=\"float-right accordion-icon collapseOpened ml-2\">" +
"\r\n                    <i class=\"fa fa-chevron-down fa-fw fa-w-10\"></i>\r\n      " +
"          </div>\r\n\t\t\t\t<i class=\"far fa-fw fa-tags\"></i> Custom Metadata\r\n      " +
"      </div>\r\n\t\t</div>\r\n\t\t<div class=\"collapse show\">\r\n\t\t\t");
       // The partial receives a key made of the item type name and the item id, such as
       // "Integration_42". Enum.GetName returns null for a value that is not defined in
       // RepositoryTypes, and the key then becomes "_42".
       Write(await Html.PartialAsync("Log/CustomMetaDatas", new CustomMetaDataViewItemModel(Model.RepositoryItem, $"{Enum.GetName(typeof(RepositoryTypes), Model.RepositoryItem.GetItemType())}_{Model.RepositoryItem.GetItemId()}")));
WriteLiteral("\r\n\t\t</div>\r\n\t</div>\r\n");
}
WriteLiteral("\r\n");
 // ViewBag.DisableCustomFields is tested before the collection. A null or empty CustomFields
 // collection writes no card, and this card starts collapsed, unlike the metadata card.
 if (!ViewBag.DisableCustomFields && Model.RepositoryItem.CustomFields != null && Model.RepositoryItem.CustomFields.Count > 0) { 
WriteLiteral("\t<div class=\"card mt-2\">\r\n        <div class=\"card-header clickable collapsed\"" +
" data-target=\"card\" data-toggle=\"collapse\">\r\n            <div class=\"card-titl" +
"e mb-0\">\r\n                <div class=\"float-right accordion-icon collapseClos" +
"ed ml-2\">\r\n                    <i class=\"fa fa-chevron-right fa-fw fa-w-10\"></i>\r\n" +
"                </div>\r\n                <div class=\"float-right accordion-icon c" +
"ollapseOpened ml-2\">\r\n                    <i class=\"fa fa-chevron-down fa-fw fa-" +
"w-10\"></i>\r\n                </div>\r\n\t\t\t\t<i class=\"far fa-fw fa-paint-roller\"></i> C" +
"ustom Fields\r\n            </div>\r\n\t\t</div>\r\n\t\t<div class=\"collapse\" id=\"card\"" +
">\r\n\t\t\t");
       // The custom field collection is passed to the partial as it stands, with no key, unlike
       // the metadata partial.
       Write(await Html.PartialAsync("Log/CustomFields", Model.RepositoryItem.CustomFields));
WriteLiteral("\r\n\t\t</div>\r\n\t</div>\r\n");
}
        }
        #pragma warning restore 1998
        /// <summary>
        /// The framework sets these injected properties before ExecuteAsync runs. _scopedSettings
        /// supplies the Settings passed to the link, name and permission helpers throughout the
        /// panel.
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
        /// <summary>
        /// Html is typed to the panel's view model, so helpers such as
        /// AddIRepositoryItemLinkIfAccess can take the model directly.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryBaseItemPanelViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
