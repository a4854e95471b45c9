using System.Net;
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Error;

/// <summary>
///     Error View model
/// </summary>
public class ErrorViewModel
{

    /// <summary>
    /// Gets or sets no layout to site.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [exclude default layout]; otherwise, <c>false</c>.
    /// </value>
    public bool NoLayout { get; set; }

    /// <summary>
    /// Gets a value indicating whether [error was from web API].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [error was from web API]; otherwise, <c>false</c>.
    /// </value>
    public bool ErrorFromWebApi { get; internal set; }

    /// <summary>
    /// Gets the status code.
    /// </summary>
    /// <value>
    /// The status code.
    /// </value>
    public int? StatusCode { get; internal set; }

    /// <summary>
    /// Gets the title.
    /// </summary>
    /// <value>
    /// The title.
    /// </value>
    public string Title { get; internal set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    /// <value>
    /// The message.
    /// </value>
    public string Message { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance can change account.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can change account; otherwise, <c>false</c>.
    /// </value>
    public bool CanChangeAccount { get; set; } = true;

    /// <summary>
    /// Gets the exception.
    /// </summary>
    /// <value>
    /// The exception.
    /// </value>
    public string Exception { get; internal set; }

    /// <summary>
    /// Gets the API urls.
    /// </summary>
    /// <value>
    /// The API urls.
    /// </value>
    public List<string> ApiUrls { get; internal set; }

    /// <summary>
    /// Gets the error was from user.
    /// </summary>
    /// <value>
    /// The error was from user.
    /// </value>
    public bool ErrorFromUser { get; internal set; }

    /// <summary>
    /// Gets a value indicating whether [error from web client].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [error from web client]; otherwise, <c>false</c>.
    /// </value>
    public bool ErrorFromWebClient { get; internal set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is a global administrator user.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is a global administrator user; otherwise, <c>false</c>.
    /// </value>
    public bool IsGlobalAdministratorUser { get; set; }

    /// <summary>
    /// Gets the status code or default.
    /// </summary>
    /// <param name="defaultStatusCode">The default status code.</param>
    /// <returns></returns>
    public int GetStatusCodeOrDefault(int defaultStatusCode)
    {
        // A null status code gives the caller's default. A zero status code is returned as is.
        if (StatusCode is not null)
        {
            return (int)StatusCode;
        }

        return defaultStatusCode;
    }

    /// <summary>
    /// Gets the title or default.
    /// </summary>
    /// <param name="defaultTitle">The default title.</param>
    public HtmlString GetTitleOrDefault(string defaultTitle)
    {
        if (!string.IsNullOrWhiteSpace(Title))
        {
            // Title is emitted unencoded. An empty or whitespace title gives the default.
            return new HtmlString(Title);
        }

        return new HtmlString(defaultTitle);
    }

    /// <summary>
    /// Gets the message or default.
    /// </summary>
    /// <param name="defaultMessage">The default message.</param>
    /// <returns></returns>
    public HtmlString GetMessageOrDefault(string defaultMessage)
    {
        // Message must be safe
        if (!string.IsNullOrWhiteSpace(Message))
        {
            // Seems like the exception start with Error: somewhere..
            if (Message.StartsWith("Error:"))
            {
                // "Error:" is 6 characters, and the prefix is replaced by a bold label. Example:
                // "Error: timeout" gives "<strong>Error:</strong> timeout". The prefix check is
                // case-sensitive.
                return new HtmlString("<strong>Error:</strong>" + WebUtility.HtmlEncode(Message.Remove(0, 6)));
            }

            // Message is HTML-encoded before it is emitted.
            return new HtmlString(WebUtility.HtmlEncode(Message));
        }

        // Whitespace-only messages also fall back to the default.
        return new HtmlString(defaultMessage);
    }
}
