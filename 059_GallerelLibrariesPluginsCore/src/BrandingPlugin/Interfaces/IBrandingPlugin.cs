/*
 * Contract for a branding plugin, which identifies itself by GUID, name and version and returns a
 * BrandingStyle from GetBrandingStyle. It shares no base with the other plugin contracts.
 */
using Gallerel.Libraries.Plugins.Core.BrandingPlugin.Models;
using System;

namespace Gallerel.Libraries.Plugins.Core.BrandingPlugin.Interfaces
{
	public interface IBrandingPlugin
	{
		/// <summary>
		///		Defines unique ID for this plugin.
		/// </summary>
		Guid PluginGUID { get; }

		/// <summary>
		///		Defines the Name for this plugin.
		/// </summary>
		string Name { get; }

		/// <summary>
		///		Defines the Version for the plugin.
		/// </summary>
		string Version { get; }

		/// <summary>
		///		Gets the branding style.
		/// </summary>
		BrandingStyle GetBrandingStyle();
	}
}
