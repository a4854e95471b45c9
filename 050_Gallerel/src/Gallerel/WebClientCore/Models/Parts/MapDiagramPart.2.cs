using System;
using System.Globalization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
	/// <summary>
	/// Parts definition for the MapDiagram.cshtml component
	/// </summary>
	/// 
	/// <example>
	/// A simple example of how to generate the <b>ng-init</b> code for the MapDiagram.cshtml component:
	/// <code>
	/// <![CDATA[
	/// @Model.GenerateNgInit(contractsEnabled, Html, settings)
	/// ]]>
	/// </code>
	/// </example>
	/// <remarks>
	/// Parts are used to render HTML within the partial view. The <b>ng-init</b> attribute is generated with the <b>GenerateNgInit</b> method.
	/// </remarks>
	sealed class MapDiagramPart : BasePart
	{
		/// <summary>
		/// Passed to init as the second argument and controls whether the diagram can be edited.
		/// </summary>
		public bool Editable { get; set; } = false;

		/// <summary>Angular scope field name for the manager instance. Defaults to "null" (no manager).</summary>
		public String NgManager { get; set; } = "null";

		/// <summary>When true, the diagram is initialized in Mapify mode. Defaults to <c>false</c>.</summary>
		public bool MapifyMode { get; set; } = false;

		/// <summary>
		/// True when the rendered page is the modal Compare-to-Map dialog. Default <c>false</c>.
		/// </summary>
		public bool InModal { get; set; } = false;

		/// <summary>
		/// <c>MapifyEntityType</c> passed as a JS string argument such as <c>'System'</c>,
		/// or <c>null</c> when not set.
		/// </summary>
		public String MapifyEntityType { get; set; }

		/// <summary>
		/// <c>MapifyEntityId</c> passed as integer or JSON null.
		/// </summary>
		public int? MapifyEntityId { get; set; }

		/// <summary>
		/// The <c>true</c>/<c>false</c> "canCreateMaps" state.
		/// </summary>
		public bool CanCreateMaps { get; set; } = false;

		/// <summary>
		/// Turns a bool into a JavaScript literal. bool.ToString() would give "True", which
		/// JavaScript does not accept.
		/// </summary>
		private String Jss(bool value)
		{
			if (!value)
			{
				return "false";
			}
			return "true";
		}

		/// <summary>
		/// Quotes a string as a single-quoted JavaScript literal. Backslashes are doubled before
		/// quotes are escaped, so the escape just added is not doubled again. For O'Brien the
		/// output is 'O\'Brien'. A null value gives the bare literal null.
		/// </summary>
		private String Jss(string value)
		{
			if (value == null)
			{
				return "null";
			}
			return "'" + value.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
		}

		/// <summary>
		/// Uses the invariant culture so the number never picks up culture-specific formatting.
		/// </summary>
		private String Jsn(int? value)
		{
			return value.HasValue
				? value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
				: "null";
		}

		/// <summary>
		/// Generates the <b>ng-init</b> for MapDiagram.cshtml with correct parameters set in the <i>Part</i>'s properties.
		/// </summary>
		/// <param name="contractsEnabled">The boolean flag determining whether contracts are enabled in the application settings.</param>
		/// <param name="Html">The HTML helper of the view.</param>
		/// <param name="settings">The settings holding the user's permissions.</param>
		/// <returns>An HtmlString containing the ng-init attribute for the HTML element that loads MapDiagram.cshtml partial view.</returns>
		public HtmlString GenerateNgInit(bool contractsEnabled, IHtmlHelper<MapDiagramPart> Html, Settings settings)
		{
			// A null settings object leads to null permissions instead of an exception. How that
			// affects the map types is decided by MapTypePermissionTable.Build.
			var userPermissions = settings?.UserPermissions;
			var isAdmin = Html.IsAdministrator();

			var supportedMapTypes = Helpers.MapTypePermissionTable.Build(userPermissions, isAdmin, Helpers.MapTypePermissionTable.GetLicensedFeatures(Html.ViewBag.ActiveParts as Helpers.GallerelFeaturesHelper));

			var mapifyTypesCsv = Helpers.MapTypePermissionTable.ToMapifyEntries(supportedMapTypes);

			// The argument order must match the client-side init signature. Only MapifyEntityType
			// is escaped; NgManager goes in verbatim as a scope expression.
			var init = $"ng-init=\"init({NgManager},{Jss(Editable)},{Jss(contractsEnabled)},[{mapifyTypesCsv}],{Jss(MapifyMode)},{Jss(MapifyEntityType)},{Jsn(MapifyEntityId)},{Jss(CanCreateMaps)})\"";

			return new HtmlString(init);
		}
	}
}
