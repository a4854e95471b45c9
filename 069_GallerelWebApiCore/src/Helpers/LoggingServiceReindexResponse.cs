/*
 * Decides from the status code whether the reindex was refused. For a refusal, it prefers the
 * service's own Collection+JSON error and otherwise builds a generic error carrying the same
 * status.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Api;

namespace Gallerel.WebAPICore.Helpers
{
    /// <summary>
    /// Reads the answer the Logging Service API gave to the search index rebuild. The service sends
    /// Collection+JSON, and the message that tells why it refused is inside that, in
    /// collection.error.detail. A refused rebuild is handed back to the caller with that message
    /// instead of throwing.
    /// </summary>
    public static class LoggingServiceReindexResponse
    {
        /// <summary>
        /// True when the service refused the request, which is any status of 400 or above.
        /// </summary>
        public static bool IsError(ApiResponseCore response) => (int)response.StatusCode >= 400;

        /// <summary>
        /// The service's own answer when it carried one, otherwise a new one that says what happened.
        /// </summary>
        public static ApiCollection Error(ApiResponseCore response)
        {
            // Only a JsonException from parsing is caught. A body that is not Collection+JSON
            // falls through to the generic message.
            try
            {
                // A blank body skips parsing and goes straight to the generic message.
                var parsed = string.IsNullOrWhiteSpace(response.Body)
                    ? null
                    : JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                // A parsed collection without an error object is not returned. For example, a 503
                // whose body holds a collection without an error still gets the generic message.
                if (parsed?.Collection?.Error is not null)
                {
                    return parsed;
                }
            }
            catch (JsonException)
            {
                // The answer was not Collection+JSON, so a new message with the status is returned below.
            }

            // A 502 answer produces a 502 collection whose message ends "with status 502".
            return ApiCollectionHelper.GetApiCollection((int)response.StatusCode, $"The Logging Service answered the reindex request with status {(int)response.StatusCode}");
        }
    }
}
