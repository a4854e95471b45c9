using System;

namespace Gallerel.Libraries.Api.Requests
{
    /// <summary>
    /// A request whose Method getter always reports PUT. Body comes from the base class and can be
    /// set by the second constructor or later.
    /// </summary>
    public class ApiPutRequest : ApiRequest
    {

        public ApiPutRequest(string uri)
        {
            this.Uri = uri;
        }


        public ApiPutRequest(string uri, string body)
        {
            this.Uri = uri;
            this.Body = body;
        }


        public override ApiRequestMethod Method
        {
            get
            {
                return ApiRequestMethod.PUT;
            }
        }
    }
}
