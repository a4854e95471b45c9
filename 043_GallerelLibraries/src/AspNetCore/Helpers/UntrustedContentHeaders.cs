/*
 * Sets response headers that stop browsers from sniffing content types and that sandbox untrusted
 * content through a Content-Security-Policy sandbox directive. Rendered pages allow scripts,
 * forms, modals, popups and downloads only when the caller asks for scripts. Raw files get the
 * strictest sandbox unless they are PDF, in which case only nosniff is set.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using System;

namespace Gallerel.Libraries.AspNetCore.Helpers
{
    /// <summary>
    /// Centralizes browser-facing security headers for endpoints that can return untrusted message content.
    /// </summary>
    public static class UntrustedContentHeaders
    {
        public const string FileSandboxPolicy = "sandbox";
        /// <summary>
        /// Even the scripted policy leaves out allow-same-origin, so scripted pages still run in an
        /// opaque origin.
        /// </summary>
        public const string ScriptedPageSandboxPolicy = "sandbox allow-scripts allow-forms allow-modals allow-popups allow-popups-to-escape-sandbox allow-downloads";

        /// <summary>
        /// Applies headers for HTML documents rendered by Gallerel from untrusted content.
        /// </summary>
        public static void ApplyToRenderedPage(HttpResponse response, bool allowScripts)
        {
            ArgumentNullException.ThrowIfNull(response);

            response.Headers.XContentTypeOptions = "nosniff";
            response.Headers[HeaderNames.ContentSecurityPolicy] = allowScripts
                ? ScriptedPageSandboxPolicy
                : FileSandboxPolicy;
        }

        /// <summary>
        /// Applies headers for raw response bodies. PDF clients can reject a document sandbox, so keep PDF documents viewable.
        /// </summary>
        public static void ApplyToFile(HttpResponse response, string contentType)
        {
            ArgumentNullException.ThrowIfNull(response);

            response.Headers.XContentTypeOptions = "nosniff";

            if (!IsPdf(contentType))
            {
                response.Headers[HeaderNames.ContentSecurityPolicy] = FileSandboxPolicy;
            }
        }

        private static bool IsPdf(string contentType)
        {
            // A content type that fails to parse, such as null or empty, counts as not PDF and
            // gets the sandbox; parameters such as charset do not affect the match.
            return MediaTypeHeaderValue.TryParse(contentType, out var mediaType)
                   && mediaType.MediaType.Equals("application/pdf", StringComparison.OrdinalIgnoreCase);
        }
    }
}
