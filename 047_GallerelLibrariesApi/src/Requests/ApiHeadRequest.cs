/*
 * A request whose Method getter always reports HEAD. Body always reads null, and a value assigned
 * to it is not stored.
 */
using System;

namespace Gallerel.Libraries.Api.Requests
{
    public class ApiHeadRequest : ApiRequest
    {

        public ApiHeadRequest(string uri)
        {
            this.Uri = uri;
        }


        public override ApiRequestMethod Method
        {
            get
            {
                return ApiRequestMethod.HEAD;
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
                new Exception("GET Request can not have a body");
            }
        }
    }
}
