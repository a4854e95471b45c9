using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Actions
{
    /// <summary>
    /// Represents the supported HTTP Request Methods.
    /// </summary>
    [Flags]
    public enum ApiRequestMethod
    {
        /// <summary>
        /// Requests a representation of the specified URI.
        /// </summary>
        GET = 1 << 2 | 1,

        /// <summary>
        /// Same as GET but does not transfer the response content.
        /// </summary>
        HEAD = 1 << 3 | 1,

        /// <summary>
        /// Submits data to be processed to the specified URI.
        /// </summary>
        POST = 1 << 4 | 2,

        /// <summary>
        /// Uploads a representation of the specified URI.
        /// </summary>
        PUT = 1 << 5 | 2,

        /// <summary>
        /// Deletes the specified resource.
        /// </summary>
        DELETE = 1 << 6 | 2
    }


    /// <summary>
    /// Interface exposing members that a typical Api request should provide.
    /// </summary>
    public interface IApiRequest
    {
        /// <summary>
        /// Any content body.
        /// </summary>
        string Body { get; set; }

        /// <summary>
        /// Http/Https headers.
        /// </summary>
        Dictionary<string,string> Headers { get; set; }

        /// <summary>
        /// Api HTTP Method.
        /// </summary>
        ApiRequestMethod Method { get; set; }

        /// <summary>
        /// RFC 3986, RFC 3987, and RFC 6874.
        /// </summary>
        string Uri { get; set; }
    }
}
