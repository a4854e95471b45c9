using System;

namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// How the browser should deliver the file when the user navigates to it.
/// Useful for HTML documents that should NOT be rendered as live content
/// (so embedded scripts cannot execute in the manager's tenancy origin), or
/// for any binary the team wants to keep out of a tab.
/// </summary>
public enum SharedFileDeliveryBehavior
{
    /// <summary>
    /// Let the browser decide based on Content-Type. PDFs/images/HTML render
    /// inline; unknown types may trigger a download. Existing behaviour.
    /// </summary>
    BrowserDefault = 0,

    /// <summary>
    /// Force download via <c>Content-Disposition: attachment</c>. The browser
    /// will save the file rather than render it. The most effective guard
    /// against HTML-document active content executing on the manager's origin.
    /// </summary>
    ForceDownload = 1,
    Inline = BrowserDefault,
}
