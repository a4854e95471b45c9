using Gallerel.Contracts.Agent.Artifacts;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Actions
{
    /// <summary>
    /// API response.
    /// </summary>
    public class ApiResponseDto
    {
        /// <summary>
        /// HTTP(S) Request.
        /// </summary>
        public IApiRequest? Request { get; set; }

        /// <summary>
        /// Http response code.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Exception if there is a failure.
        /// </summary>
        public Exception? Exception { get; set; }

        /// <summary>
        /// Optional HTTP response body.
        /// </summary>
        public string? Body { get; set; }

        /// <summary>
        /// Optional HTTP response headers.
        /// </summary>
        public Dictionary<string, string>? Headers { get; set; }
    }
}
