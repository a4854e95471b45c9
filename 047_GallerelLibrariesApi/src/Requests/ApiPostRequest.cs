using System;

namespace Gallerel.Libraries.Api.Requests
{
    /// <summary>
    /// A request whose Method getter always reports POST. Body comes from the base class and can be
    /// set by the second constructor or later.
    /// </summary>
    public class ApiPostRequest : ApiRequest
    {

        public ApiPostRequest(string uri)
        {
            this.Uri = uri;
        }


        public ApiPostRequest(string uri, string body)
        {
            this.Uri = uri;
            this.Body = body;
        }


        public override ApiRequestMethod Method
        {
            get
            {
                return ApiRequestMethod.POST;
            }
        }
    }
}
