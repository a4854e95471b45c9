// Stand-in for Microsoft.Azure.Relay (not served): one relayed HTTP request and its response, as the listener hands them to RequestHandler.
using System.Collections.Specialized;
using System.Net;

namespace Microsoft.Azure.Relay
{
    public class RelayedHttpListenerContext
    {
        internal RelayedHttpListenerContext(RelayedHttpListenerRequest request, RelayedHttpListenerResponse response)
        {
            Request = request;
            Response = response;
        }

        public RelayedHttpListenerRequest Request { get; }
        public RelayedHttpListenerResponse Response { get; }
    }

    public class RelayedHttpListenerRequest
    {
        internal RelayedHttpListenerRequest(Uri url, string httpMethod, NameValueCollection headers, Stream inputStream)
        {
            Url = url;
            HttpMethod = httpMethod;
            Headers = headers;
            InputStream = inputStream;
        }

        public Uri Url { get; }
        public string HttpMethod { get; }
        public NameValueCollection Headers { get; }
        public Stream InputStream { get; }
    }

    public class RelayedHttpListenerResponse
    {
        internal RelayedHttpListenerResponse(Stream outputStream) => OutputStream = outputStream;

        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public WebHeaderCollection Headers { get; } = new WebHeaderCollection();
        public Stream OutputStream { get; }

        /// <summary>
        /// This stub only disposes OutputStream; the library's CloseAsync also sends StatusCode and
        /// Headers back over the relay.
        /// </summary>
        public Task CloseAsync()
        {
            OutputStream.Dispose();
            return Task.CompletedTask;
        }
    }
}
