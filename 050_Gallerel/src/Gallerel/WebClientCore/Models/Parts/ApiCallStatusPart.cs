/*
 * Supplies the two message texts of the status partial. The getters return HtmlString, which views
 * write without encoding, so each getter encodes its own plain-text input; for example,
 * LoadingText "a<b" becomes "a&lt;b".
 */
using Microsoft.AspNetCore.Html;
using System.Web;

namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Parameters for _ApiCallStatus partial view.
/// Displays state-based messages (Loading, Error, Empty) that are hidden by AngularJS when results exist.
/// Use this when you need to display API call status messages within a parent collapse or other container.
/// </summary>
public class ApiCallStatusPart
{
    /// <summary>
    /// These defaults are written unencoded; they are constants without markup characters.
    /// </summary>
    private const string DefaultLoading = "Loading...";
    private const string DefaultLoadingDescription = "Communicating with the server";

    /// <summary>
    /// AngularJS model prefix (e.g., "results" for "results.ApiState", "logView" for "logView.ApiMessages").
    /// Used for ng-show directives like "{Name}.ApiState == 'loading'", "{Name}.ApiState == 'empty'", "{Name}.ApiMessages".
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Show remove button on target div (only for error messages)
    /// </summary>
    public bool AllowClear { get; set; } = false;

    /// <summary>
    /// Text for the first message paragraph (this value is rendered as encoded)
    /// </summary>
    public string? LoadingText { get; set; }
    
    /// <summary>
    /// Value that is HTML-encoded (this value is rendered as encoded)
    /// </summary>
    public string? LoadingDescription { get; set; }
    
    /// <summary>
    /// Raw HTML allowed in the second message paragraph (this value is rendered unescaped)
    /// </summary>
    public string? LoadingDescriptionHtml { get; set; }

    /// <summary>
    /// Gets HTML-encoded LoadingText, or the default loading text when not set.
    /// </summary>
    public HtmlString GetLoadingText()
    {
        // The check is for null only, so an empty string renders an empty paragraph instead of the
        // default.
        if (LoadingText != null)
        {
            return new HtmlString(HttpUtility.HtmlEncode(LoadingText));
        }

        return new HtmlString(DefaultLoading);
    }
    
    /// <summary>
    /// Gets LoadingDescriptionHtml as is, otherwise HTML-encoded LoadingDescription, otherwise the default description.
    /// </summary>
    public HtmlString GetLoadingDescription()
    {
        // Raw HTML has priority and is passed through unchanged, so it wins even when
        // LoadingDescription is also set.
        if (LoadingDescriptionHtml != null)
        {
            return new HtmlString(LoadingDescriptionHtml);
        }

        // Reached only when no raw HTML is set; the plain text is then encoded.
        if (LoadingDescription != null)
        {
            return new HtmlString(HttpUtility.HtmlEncode(LoadingDescription));
        }

        return new HtmlString(DefaultLoadingDescription);
    }
}
