/*
 * Plain data holders for an HTTP request to send: Flurl query parameters, a list of name and value
 * headers, a body string and the method name.
 */
using Flurl;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure
{
    public class InvokeObject
    {
        #region Public Properties
        public QueryParamCollection QueryParameters { get; set; }

        public List<RequestHeader> Headers { get; set; }

        public string Body { get; set; }

        public string HttpMethod { get; set; }

        #endregion
    }

    public class RequestHeader
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
