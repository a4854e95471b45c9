/*
 * Extension methods on HttpContext for Collection+JSON responses. The collection overloads only
 * forward to ApiCollectionHelper. The other methods derive values from the current request: the
 * signed-in user name, the request URI without paging parameters, a self link to the current
 * controller's API root, and an "all" query built on that link's Href and Name. Query is the shape
 * that last method returns.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Libraries.AspNetCore.Helpers
{
  /// <summary>ApiCollectionHelper called on the current HttpContext.</summary>
  public static class ApiCollectionHttpContextExtensions
  {
    public static ApiCollection GetOkApiCollection<T>(this HttpContext httpContext, List<T> items, Pagination pagination = null, Dictionary<string, string> headers = null)
      => ApiCollectionHelper.GetOkApiCollection(httpContext, items, pagination, headers);

    public static ApiCollection GetOkApiCollection<T>(this HttpContext httpContext, T item, Pagination pagination = null, Dictionary<string, string> headers = null)
      => ApiCollectionHelper.GetOkApiCollection(httpContext, item, pagination, headers);

    /// <summary>
    /// A call with null as the third argument fits both List&lt;Error&gt; and Exception. The
    /// priority makes the compiler pick this overload instead of reporting an ambiguity.
    /// </summary>
    [System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
    public static ApiCollection GetApiCollection(this HttpContext httpContext, int statusCode, string message, List<Error> errors = null)
      => ApiCollectionHelper.GetApiCollection(statusCode, message, errors);

    public static ApiCollection GetApiCollection(this HttpContext httpContext, int statusCode, string message, Exception exception)
      => ApiCollectionHelper.GetApiCollection(statusCode, message, exception);

    public static ApiCollection GetApiCollectionFromCollection(this HttpContext httpContext, Collection collection, Dictionary<string, string> headers = null)
      => ApiCollectionHelper.GetApiCollectionFromCollection(httpContext, collection, headers);

    /// <summary>The name of the signed-in user, or null when the request is anonymous.</summary>
    public static string GetCurrentUserId(this HttpContext httpContext)
      => httpContext?.User?.Identity?.Name;

    /// <summary>The request URI without its page and numberOfItems parameters.</summary>
    public static Uri RemovePaginationParametersFromRequestUri(this HttpContext httpContext)
    {
      // Keys are compared case-insensitively, and SelectMany flattens repeated keys so every value
      // survives. For example, "?Page=2&tag=a&tag=b" keeps tag=a and tag=b and drops Page.
      var query = QueryHelpers.ParseQuery(httpContext.Request.QueryString.Value)
        .Where(q => !q.Key.Equals("page", StringComparison.OrdinalIgnoreCase) && !q.Key.Equals("numberOfItems", StringComparison.OrdinalIgnoreCase))
        .SelectMany(q => q.Value.Select(v => new KeyValuePair<string, string>(q.Key, v)));

      // The URI is rebuilt from scheme, host, path base and path, and the remaining pairs are
      // appended encoded. When nothing remains, no query string is added.
      return new Uri(QueryHelpers.AddQueryString(httpContext.Request.Scheme + "://" + httpContext.Request.Host + httpContext.Request.PathBase + httpContext.Request.Path, query));
    }

    /// <summary>Link to the API root of the controller handling the request, e.g. .../api/Resources.</summary>
    public static Link GetLinkForCurrentController(this HttpContext httpContext)
    {
      // With no "controller" route value this is null, so the Href ends in "api/" and the link's
      // Name is null.
      var controller = httpContext.GetRouteValue("controller")?.ToString();

      return new Link { Href = new Uri($"{httpContext.GetBaseRequestUri()}api/{controller}"), Rel = "self", Name = controller };
    }

    /// <summary>Query listing every item of the current controller the caller's resource access lets it see.</summary>
    public static Query GetAllQueryForCurrentController(this HttpContext httpContext, ResourceAccess access)
    {
      var link = httpContext.GetLinkForCurrentController();
      // Unrestricted access sends no data. Otherwise one roleIds entry carries the role ids joined
      // by commas, e.g. RoleIds 3 and 7 give "3,7".
      var data = access.Unrestricted ? new List<object>() : [new { name = "roleIds", value = string.Join(",", access.RoleIds) }];

      return new Query { Href = link.Href, Rel = "all", Prompt = $"All {link.Name}", Data = data };
    }
  }

  /// <summary>A Collection+JSON query.</summary>
  public class Query
  {
    public Uri Href { get; set; }

    public string Rel { get; set; }

    public string Prompt { get; set; }

    /// <summary>
    /// Holds anonymous name/value objects such as the roleIds entry above.
    /// </summary>
    public List<object> Data { get; set; }
  }
}
