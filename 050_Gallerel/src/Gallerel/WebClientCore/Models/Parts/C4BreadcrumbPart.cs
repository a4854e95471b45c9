namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Renders a Bootstrap 3 breadcrumb trail for the C4 modeling area. Always shows
/// the <em>Diagrams sets</em> root, followed by the diagram set (when the URL has
/// <c>setId</c>) and the diagram (when the URL has <c>diagramId</c>).
/// </summary>
/// <remarks>
/// <para>
/// Resolves the current set/diagram from <c>ViewBag.C4SetEntity</c> /
/// <c>ViewBag.C4DiagramEntity</c> when those view models are populated by the
/// <c>C4</c> / <c>C4Set</c> Angular MVC providers. Falls back to the raw query
/// string for the IDs when the view-models are not populated (e.g. while the
/// detail page is still loading asynchronously), in which case the trail will
/// update reactively once the data resolves.
/// </para>
/// <para>
/// Compact aside that ships alongside the breadcrumb when the page renders a
/// stored document: a small <c>{filename} v{fileVersion}</c> hint, useful when
/// share-links (<c>?version=…</c>) are landed on so the recipient sees which
/// exact revision is on screen. Hidden entirely while the view-model has not
/// loaded yet, so the breadcrumb never flickers before the document resolves.
/// Older documents created before file-version tracking show
/// <c>{filename} (no file version)</c>.
/// </para>
/// </remarks>
public class C4BreadcrumbPart
{
    /// <summary>Whether to render the version-context aside.</summary>
    public bool ShowVersionContext { get; set; }
}
