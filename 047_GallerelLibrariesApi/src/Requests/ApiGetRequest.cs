/*
 * A request whose Method getter always reports GET. Body always reads null, and any assignment to
 * it, even of null, throws an Exception.
 */
using System;

namespace Gallerel.Libraries.Api.Requests
{
    public class ApiGetRequest : ApiRequest
    {

        public ApiGetRequest(string uri)
        {
            this.Uri = uri;
        }


        public override ApiRequestMethod Method
        {
            get
            {
                return ApiRequestMethod.GET;
            }
        }


        public override string Body
        {
            get
            {
                return null;
            }
            set
            {
                throw new Exception("GET Request cannot have a body");
            }
        }
    }
}
