/*
 * Contract for the Azure management connection. It has two families of overloads. String-based
 * ones take an absolute URI, or a path plus a hand-built query. QueryParamCollection-based ones go
 * through GetRequestUri, which is exposed so callers can build the same URI without sending
 * anything.
 */
using Flurl;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.Base;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Managers
{
    public interface IAzureConnectionManager
    {
        int? Timeout { get; set; }

        /// <summary>
        /// Follows the paging link taken from an earlier result.
        /// </summary>
        ApiResponse GetRequest(IApiResultNextLink nextLink);
        ApiResponse GetRequest(string requestUri);
        ApiResponse GetRequest(string requestUri, string query);
        ApiResponse GetRequest(string partUrl, ApiVersion apiVersion, string query = null);

        ApiResponse PostRequest(string requestUri);
        ApiResponse PostRequest(string requestUri, string postData);
        ApiResponse PostRequest(string requestUri, string query, string postData);
        ApiResponse PostRequest(string partUrl, ApiVersion apiVersion, string query = null);

        ApiResponse GetRequest(string partUrl, QueryParamCollection queryParameters, ApiVersion apiVersion);
        ApiResponse PostRequest(string partUrl, QueryParamCollection queryParameters, string body, ApiVersion apiVersion);
        string GetRequestUri(string partUrl, QueryParamCollection queryParameters, ApiVersion apiVersion);

    }
}
