/*
 * Rebuilds the current request's target as a relative string of encoded path plus query string,
 * leaving out the path base and any fragment.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;

using System;

namespace Gallerel.WebClientCore.Extensions
{
    public static class HttpRequestExtensions
    {
        public static string GetWebApiRequestTarget(this HttpRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            return UriHelper.BuildRelative(default, request.Path, request.QueryString, default);
        }
    }
}
