/*
 * Pairs an ApiCollection with the HttpResponseHeaders it arrived with; either may be null.
 */
using System.Net.Http.Headers;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Libraries.Authorization.Model
{
    public class ApiCollectionAndHeaders
    {
        public ApiCollection? ApiCollection { get; set; }
        public HttpResponseHeaders? Headers { get; set; }
    }
}
