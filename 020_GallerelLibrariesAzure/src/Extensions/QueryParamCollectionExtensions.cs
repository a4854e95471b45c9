/*
 * Appends the api-version query parameter, with the value ApiVersions.GetApiVersion spells from
 * the member name.
 */
using Flurl;

using Gallerel.Libraries.Azure.Models;

namespace Gallerel.Libraries.Azure.Extensions;

public static class QueryParamCollectionExtensions
{
    public static void AddApiVersion(this QueryParamCollection queryParams, ApiVersion apiVersion)
    {
        queryParams.Add(ApiVersions.QUERY_PARAMETER_API_VERSION1, ApiVersions.GetApiVersion(apiVersion));
    }
}
