using Microsoft.AspNetCore.Html;
using System.Web;

namespace Gallerel.WebClientCore.Models.Panels;

/// <summary>
///     ApiMessagePanel
/// </summary>
/// <seealso cref="System.Object" />
public class ApiMessagePanel
{
    private const string DefaultLoading = "Loading...";
    private const string DefaultLoadingDescription = "Communicating with the server";

    /// <summary>
    /// Gets or sets the js manager.
    /// </summary>
    /// <value>
    /// The js manager.
    /// </value>
    public string JSManager { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [initialize loading].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [initialize loading]; otherwise, <c>false</c>.
    /// </value>
    public bool InitLoading { get; set; }

    /// <summary>
    /// Starts the loading.
    /// </summary>
    /// <returns></returns>
    public HtmlString StartLoading()
    {
        // With InitLoading true, the indicator is visible as soon as the page renders. Otherwise
        // the "ng-hide" class keeps it hidden until script shows it.
        if (InitLoading)
        {
            return HtmlString.Empty;
        }

        return new HtmlString("ng-hide");
    }

    /// <summary>
    /// Gets or sets the show loading number of items variable.
    /// </summary>
    /// <value>
    /// The show loading number of items variable.
    /// </value>
    public string ShowLoadingNumberOfItemsVariable { get; set; }

    /// <summary>
    /// Gets or sets the loading text.
    /// </summary>
    /// <value>
    /// The loading text.
    /// </value>
    public string LoadingText { get; set; }

    /// <summary>
    /// Gets or sets the loading description.
    /// </summary>
    /// <value>
    /// The loading description.
    /// </value>
    public string LoadingDescription { get; set; }

    /// <summary>
    /// Gets or sets the loading description HTML.
    /// </summary>
    /// <value>
    /// The loading description HTML.
    /// </value>
    public string LoadingDescriptionHtml { get; set; }

    /// <summary>
    /// Gets or sets the error action text.
    /// </summary>
    /// <value>
    /// The error action text.
    /// </value>
    public string ErrorActionText { get; set; } = "Reload";

    /// <summary>
    /// Gets or sets the error action ng click.
    /// </summary>
    /// <value>
    /// The error action ng click.
    /// </value>
    public string ErrorActionNgClick { get; set; }

    /// <summary>
    /// Gets the loading text.
    /// </summary>
    /// <returns></returns>
    public HtmlString GetLoadingText()
    {
        // Only null selects the default text. An empty string renders empty. User text is
        // HTML-encoded.
        if (LoadingText is not null)
        {
            return new HtmlString(HttpUtility.HtmlEncode(LoadingText));
        }

        return new HtmlString(DefaultLoading);
    }

    /// <summary>
    /// Gets the loading description.
    /// </summary>
    /// <returns></returns>
    public HtmlString GetLoadingDescription()
    {
        // The HTML variant takes precedence over the plain one and is emitted without encoding.
        // The plain LoadingDescription is encoded.
        if (LoadingDescriptionHtml is not null)
        {
            return new HtmlString(LoadingDescriptionHtml);
        }

        if (LoadingDescription is not null)
        {
            return new HtmlString(HttpUtility.HtmlEncode(LoadingDescription));
        }

        // The default is used only when both descriptions are null.
        return new HtmlString(DefaultLoadingDescription);
    }
}
