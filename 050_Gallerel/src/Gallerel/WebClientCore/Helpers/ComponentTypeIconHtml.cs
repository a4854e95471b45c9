using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebClientCore.Helpers;

/// <summary>
/// Thin web-client wrapper around <see cref="Gallerel.Libraries.Core.ComponentTypeIconHtml"/> that exposes the same
/// <c>Build(...)</c> overloads and forwards them to the shared core library.
/// </summary>
public static class ComponentTypeIconHtml
{
	/// <summary>
	/// Forwards unchanged to the core overload with the same three arguments, so markup from this
	/// helper always matches what the shared library builds for default size, class and fallback.
	/// </summary>
	public static string Build(IconSourceType iconSource, string iconReference, string applicationBasePath) =>
		Gallerel.Libraries.Core.ComponentTypeIconHtml.Build(iconSource, iconReference, applicationBasePath);

	/// <summary>
	/// Adds size, CSS class and cube fallback, all passed through as given; any checking of these
	/// values happens in the core library, not here. spaceAfter adds a trailing space.
	/// </summary>
	public static string Build(IconSourceType iconSource, string iconReference, string applicationBasePath,
		int size, string cssClass, bool fallbackCube = false, bool spaceAfter = false) =>
		Gallerel.Libraries.Core.ComponentTypeIconHtml.Build(iconSource, iconReference, applicationBasePath, size, cssClass, fallbackCube) + (spaceAfter ? " " : "");
}
