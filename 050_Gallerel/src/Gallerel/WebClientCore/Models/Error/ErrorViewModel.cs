/*
 * Model for the error page. It picks a status code, title and message, and the view supplies a
 * fallback for each. Title and message text are HTML encoded, then a fixed allow-list of
 * formatting tags is turned back into markup. MessageHtml and the defaults are written raw.
 * Details and source flags have internal setters, so only this assembly fills them.
 */
using System;
using Microsoft.AspNetCore.Html;
using System.Web;
using System.Collections.Generic;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Models.Error
{
    public class ErrorViewModel
    {

        public bool NoLayout { get; set; }

        public bool ErrorFromWebApi { get; internal set; }

        public int? StatusCode { get; internal set; }

        public string Title { get; internal set; }

        public string Message { get; set; }

        /// <remarks>Overrides the normal encoded Message</remarks>
        public string MessageHtml { get; set; }

        public string Exception { get;  internal set; }

        public List<string> ApiUrls { get; internal set; }

        public bool ErrorFromUser { get; internal set; }

        public bool ErrorFromWebClient { get; internal set; }

        public bool IsGlobalAdministratorUser { get; set; }

        /// <summary>
        /// Example: a null StatusCode with default 500 gives 500, and StatusCode 404 gives 404
        /// whatever the default.
        /// </summary>
        public int GetStatusCodeOrDefault(int defaultStatusCode)
        {
            if (StatusCode.HasValue)
            {
                return StatusCode.Value;
            }

            return defaultStatusCode;
        }

        /// <summary>
        /// A blank title falls back to defaultTitle, written raw. A set title passes through the
        /// Attribute extension, and then the allow-listed tags are restored.
        /// </summary>
        public HtmlString GetTitleOrDefault(string defaultTitle)
        {
            if (!string.IsNullOrWhiteSpace(Title))
            {
                return new HtmlString(KeepPlainTags(AngularSafeHtml.Attribute(Title)));
            }

            return new HtmlString(defaultTitle);
        }

        public HtmlString GetMessageOrDefault(string defaultMessage)
        {
            // MessageHtml wins over Message and is written without encoding.
            if (!string.IsNullOrWhiteSpace(MessageHtml))
            {
                return new HtmlString(MessageHtml);
            }

            if (!string.IsNullOrWhiteSpace(Message))
            {
                // A leading "Error:" is swapped for a bold version; the check is case-sensitive.
                // Example: "Error: disk full" becomes "<strong>Error:</strong> disk full".
                string CheckClientError = Message.StartsWith("Error:") ? Message.Remove(0, 6).Insert(0, @"<strong>Error:</strong>") : Message;
                // Encoding turns the inserted tags into entity text, and KeepPlainTags turns them
                // back, along with any allow-listed tags already in the message. Other markup
                // stays encoded. The result then passes through NonBindable.
                return new HtmlString(AngularSafeHtml.NonBindable(KeepPlainTags(HttpUtility.HtmlEncode(CheckClientError))));
            }

            // When neither message is set, the default goes out raw.
            return new HtmlString(defaultMessage);
        }

        /// <summary>
        /// Re-inserts chosen plain-markup tags that were HtmlEncode'd upstream.
        /// </summary>
        /// <remarks>
        /// Surgical allow-list — only the fixed set of tags this helper
        /// emits is restored. Does NOT decode arbitrary entities.
        /// </remarks>
        /// <param name="encoded">The HtmlEncode'd input string.</param>
        /// <returns>A string where the allow-listed tags are un-encoded.</returns>
        private static string KeepPlainTags(string encoded)
        {
            // Each tag is encoded the same way the input was, and every encoded occurrence is
            // replaced by the real tag. Example: "a&lt;br&gt;b" becomes "a<br>b", while
            // "&lt;em&gt;" stays encoded.
            foreach (string tag in PlainTags)
            {
                encoded = encoded.Replace(HttpUtility.HtmlEncode(tag), tag);
            }
            return encoded;
        }

        public bool CanChangeAccount { get; set; } = true;

        /// <summary>
        /// Only these exact forms match. The three br spellings are listed separately, and a tag
        /// with attributes, such as an li with a class, is never restored.
        /// </summary>
        private static readonly string[] PlainTags = new string[] { "<strong>", "</strong>", "<br>", "<br/>", "<br />", "<ul>", "</ul>", "<li>", "</li>" };
    }
}
