using Microsoft.AspNetCore.Http;

namespace Gallerel.WebClientCore.Infrastructure;

/// <summary>
/// Picks the layout of the Error page for the request that landed on it: the site layout for a
/// navigation in the browser tab, and the bare layout for any other request.
/// </summary>
public static class ErrorPageLayout
{
    /// <summary>
    /// Indicates whether the request is a navigation to a page in the browser tab, as opposed to a
    /// request made by a script.
    /// </summary>
    public static bool IsPageInTheBrowserTab(HttpRequest request) =>
        string.Equals(request.Headers["Sec-Fetch-Mode"].ToString(), "navigate", StringComparison.OrdinalIgnoreCase) &&
        string.Equals(request.Headers["Sec-Fetch-Dest"].ToString(), "document", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The query string that asks the Error page for its layout to be bare, or nothing when the
    /// request is a page in the browser tab and the site layout is the right one.
    /// </summary>
    public static string BareQuery(HttpRequest request) => IsPageInTheBrowserTab(request) ? string.Empty : "&useLayout=false";

    /// <summary>
    /// Indicates whether the request is for the Error page itself.
    /// </summary>
    public static bool IsErrorPage(HttpRequest request) =>
        request.Path.StartsWithSegments("/Error", StringComparison.OrdinalIgnoreCase);
}
