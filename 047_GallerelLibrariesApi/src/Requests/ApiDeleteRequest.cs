/*
 * A request whose Method getter always reports DELETE. The two-argument constructor also stores a
 * body, which the base class keeps as given.
 */
using System;

namespace Gallerel.Libraries.Api.Requests
{
    public class ApiDeleteRequest : ApiRequest
    {
        public ApiDeleteRequest(string uri)
        {
            this.Uri = uri;
        }

        public ApiDeleteRequest(string uri, string body)
        {
            this.Uri = uri;
            this.Body = body;
        }

        public override ApiRequestMethod Method
        {
            get
            {
                return ApiRequestMethod.DELETE;
            }
        }
    }
}
