using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebClientCore.Components
{
    /// <summary>
    /// Provides shared Font Awesome icon classes for C4 diagram types.
    /// </summary>
    public static class C4DiagramTypeIcons
    {
        /// <summary>Gets the Font Awesome icon class for a diagram type.</summary>
        /// <param name="type">The diagram type.</param>
        /// <returns>A Font Awesome class string such as "fa-sitemap" for use inside Blazor templates.</returns>
        public static string GetIcon(C4DiagramType type) => type switch
        {
            C4DiagramType.SystemLandscape => "fa-map",
            C4DiagramType.Context         => "fa-sitemap",
            C4DiagramType.Container       => "fa-cubes",
            C4DiagramType.Component       => "fa-puzzle-piece",
            C4DiagramType.Dynamic         => "fa-chart-network",
            C4DiagramType.Deployment      => "fa-server",
            _                             => "fa-chart-diagram"
        };

        /// <summary>Gets a human-readable accessible label for a diagram type.</summary>
        /// <param name="type">The diagram type.</param>
        /// <returns>A human-readable label for use in aria-label attributes.</returns>
        public static string GetAccessibleLabel(C4DiagramType type) => type switch
        {
            C4DiagramType.SystemLandscape => "System Landscape",
            C4DiagramType.Context         => "Context",
            C4DiagramType.Container       => "Container",
            C4DiagramType.Component       => "Component",
            C4DiagramType.Dynamic         => "Dynamic",
            C4DiagramType.Deployment      => "Deployment",
            _                             => type.ToString()
        };

        /// <summary>Gets the Bootstrap badge CSS class for a diagram type.</summary>
        /// <param name="type">The diagram type.</param>
        /// <returns>A Bootstrap badge class string (e.g., badge-success for "SystemLandscape").</returns>
        public static string GetBadgeClass(C4DiagramType type) => type switch
        {
            C4DiagramType.SystemLandscape => "badge-success",
            C4DiagramType.Context         => "badge-info",
            C4DiagramType.Container       => "badge-primary",
            C4DiagramType.Component       => "badge-secondary",
            C4DiagramType.Dynamic         => "badge-dark",
            C4DiagramType.Deployment      => "badge-warning text-dark",
            _                             => "badge-light"
        };
    }
}
