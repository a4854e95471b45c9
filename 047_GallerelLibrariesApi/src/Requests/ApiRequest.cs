/*
 * Defines the request model: a method enum, an interface exposing the URI, headers, body and
 * method, and a base class that stores all four. The derived request types override Method and, in
 * some cases, Body.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Api.Requests
{
    /// <summary>
    /// The low bits group the methods. GET (5) and HEAD (9) set bit 1; POST (18), PUT (34) and
    /// DELETE (66) set bit 2. Each member also has its own higher bit.
    /// </summary>
    [Flags]
    public enum ApiRequestMethod
    {
        GET = 1 << 2 | 1,
        HEAD = 1 << 3 | 1,
        POST = 1 << 4 | 2,
        PUT = 1 << 5 | 2,
        DELETE = 1 << 6 | 2,
    }

    public interface IApiRequest
    {
        string Body
        {
            get; set;
        }

        Dictionary<string, string> Headers
        {
            get; set;
        }

        ApiRequestMethod Method
        {
            get; set;
        }

        string Uri
        {
            get; set;
        }
    }

    public class ApiRequest : IApiRequest
    {

        public ApiRequest()
        {
        }


        public virtual ApiRequestMethod Method
        {
            get; set;
        }


        public string Uri
        {
            get; set;
        }


        public Dictionary<string, string> Headers
        {
            get; set;
        }


        public virtual string Body
        {
            get; set;
        }
    }
}
