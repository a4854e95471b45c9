namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Renders the read-only C4 navigation list driven by a caller-provided
/// nav tree collection (path, displayName, navigateTo). The tree is
/// produced by <c>ComponentUtils.toNavigationNodes()</c> on every refresh so
/// the part is <b>not</b> persisted to the per-user content type profile
/// store: see <c>_Layout.cshtml</c> About-page exemption and
/// <c>ExplicitResetTabStates()</c>, which both skip it.
/// </summary>
/// <remarks>
/// <para>
/// The template wires its own <c>auth-perm navigate-to="…"</c> directive
/// onto each row so cross-system navigation routes through the existing
/// auth-perm directive (which then drives <c>/DiagramManager#/…?systemId=N</c>
/// for cross-host transitions). Do not invoke <c>pageCtrl.selectSection</c>
/// from this part, the legacy <c>pageCtrl.selectSection(systemId, 'C4Dia', …)</c>
/// helper was the bug source for the latent cross-host crash
/// (<c>pageCtrl.myPermissions is undefined</c>) that the prior
/// per-page <c>c4.html</c> / <c>view-c4.html</c> partials exhibited.
/// </para>
/// <para>
/// Caller binds the part to a page-scoped collection variable
/// (<c>c4Tree</c> / <c>c4ViewTree</c>) and supplies its own
/// <c>ng-if</c> gating + <c>id</c> prefix via plain HTML attribute fall-through.
/// </para>
/// </remarks>
public class C4NavigateListPart
{
    /// <summary>
    /// Name of the Angular scope variable that holds the nav tree
    /// (e.g. <c>c4Tree</c> on the C4 detail page, <c>c4ViewTree</c> on the
    /// read-only viewer page). Emitted as the <c>collection</c> directive
    /// attribute.
    /// </summary>
    public string Collection { get; set; } = string.Empty;

    /// <summary>Toggles the left indent applied on system rows.</summary>
    public bool Indent { get; set; }
}
