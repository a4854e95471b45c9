namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Where the browser should open the file URL when the user clicks the button.
/// </summary>
public enum SharedFileLinkTarget
{
    /// <summary>
    /// Open in a new tab/window. Preserves the user's current Gallerel page
    /// context — useful for documents that should not unload the dashboard.
    /// </summary>
    NewTab = 0,

    /// <summary>
    /// Replace the current tab. The browser navigates to the file URL in place;
    /// useful when the user has just finished an action and only wants the
    /// file part.
    /// </summary>
    SameTab = 1
}
