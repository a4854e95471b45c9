/*
 * Builds Collection+JSON style ApiCollection responses for ASP.NET Core endpoints. Error responses
 * go through the GetApiCollection overloads. They map an HTTP status code to a title and can
 * attach an error list or text built from an exception. Success responses go through
 * GetOkApiCollection, which wraps the items, computes a link for each with GetHrefForItem and
 * hands off to GetApiCollectionFromCollection, which copies any extra headers onto the response.
 * Both paths stamp the executing assembly version on the collection, and item links start from a
 * base URL that a request header can override.
 */
using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.AspNetCore.Helpers
{
  public static class ApiCollectionHelper
  {
    /// <summary>
    /// The higher priority makes calls with only a status code and message, or with an error list,
    /// bind here rather than to the four-parameter overload, whose optional exception and errors
    /// would also accept them.
    /// </summary>
    [System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
    public static ApiCollection GetApiCollection(int statusCode, string message, List<Error> errors = null)
    {
      string errorTitle;

      // Only the listed status codes get a readable title; any other code, such as 418 or 502,
      // gets Unknown, while the number itself is still kept in Error.Code.
      switch (statusCode)
      {
        case 400:
          errorTitle = "Bad Request";
          break;
        case 401:
          errorTitle = "Unauthorized";
          break;
        case 403:
          errorTitle = "Forbidden";
          break;
        case 404:
          errorTitle = "Not Found";
          break;
        case 409:
          errorTitle = "Conflict";
          break;
        case 500:
          errorTitle = "Internal Server Error";
          break;
        case 503:
          errorTitle = "Service Unavailable";
          break;
        default:
          errorTitle = "Unknown";
          break;
      }

      var apiCollection = new ApiCollection
      {
        Collection = new Collection
        {
          Items = errors != null ? [
            new Item
            {
              Data = errors
            }
          ] : [],

          Error = new Error
          {
            Code = statusCode.ToString(),
            Title = errorTitle,
            Message = message
          }
        }
      };

      apiCollection.Collection.Version = Gallerel.Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyVersion();

      return apiCollection;
    }

    public static ApiCollection GetApiCollection(int statusCode, string message, Exception exception)
    {
      // No error list is passed, so Items stays empty and the body carries only the text that
      // GetInnerExceptionMessages builds from the exception and the given message.
      return GetApiCollection(statusCode, exception.GetInnerExceptionMessages(message));
    }

    /// <summary>
    /// When an exception is given, the error list is ignored; otherwise the errors go to the first
    /// overload.
    /// </summary>
    public static ApiCollection GetApiCollection(int statusCode, string title, Exception exception = null, List<Error> errors = null)
      => exception != null ? GetApiCollection(statusCode, title, exception) : GetApiCollection(statusCode, title, errors);

    public static ApiCollection GetApiCollectionFromCollection(HttpContext httpContext, Collection collection, Dictionary<string, string> headers = null)
    {
      var apiCollection = new ApiCollection
      {
        Collection = collection
      };

      if (headers != null)
      {
        foreach (var header in headers)
        {
          // TryAdd leaves a header that is already on the response untouched instead of replacing
          // it or throwing.
          httpContext.Response.Headers.TryAdd(header.Key, header.Value);
        }
      }

      // Uses the same version stamp as the error path, so success and error bodies report the same
      // assembly version.
      apiCollection.Collection.Version = Version.GetExecutingAssemblyVersion();

      return apiCollection;
    }

    public static ApiCollection GetOkApiCollection<T>(HttpContext httpContext, List<T> items, Pagination pagination = null, Dictionary<string, string> headers = null)
    {
      // Each item becomes its own Item with a link that may be null, and the collection link is
      // the request URI; an empty list gives empty Items.
      var collection = new Collection
      {
        Items = [.. items.Select(i => new Item { Data = i, Href = GetHrefForItem(i, httpContext) })],
        Href = httpContext.GetRequestUri(),
        Pagination = pagination
      };

      return GetApiCollectionFromCollection(httpContext, collection, headers);
    }

    public static ApiCollection GetOkApiCollection<T>(HttpContext httpContext, T item, Pagination pagination = null, Dictionary<string, string> headers = null)
    {
      // Wraps the single item in a one-element list, so it gets the same links and headers as the
      // list overload.
      return GetOkApiCollection(httpContext, [item], pagination, headers);
    }

    /// <summary>Collection+JSON template of T: one empty entry per public property.</summary>
    public static Template CreateTemplate<T>()
    {
      // Only properties with a setter are listed, each with an empty string value; for a type with
      // a settable Id and a get-only Name, the template holds just one entry, named Id.
      return new Template
      {
        data = [.. typeof(T).GetProperties().Where(p => p.CanWrite).Select(p => (object)new { name = p.Name, value = "" })]
      };
    }

    /// <summary>
    /// Returns null when the item is not an IConfigItem, has no id, has a type with no path below,
    /// or gives an address that cannot be parsed, so callers must allow a null Href.
    /// </summary>
    public static Uri GetHrefForItem(object item, HttpContext httpContext)
    {
      if (item is IConfigItem configurationItem)
      {
        var itemId = configurationItem.GetItemId();

        if (itemId.HasValue)
        {
          string apiPath = null;

          // Maps the item's type to the path segment of its endpoint; segments are used exactly as
          // written, and a type not listed leaves apiPath null.
          switch (configurationItem.GetConfigItemType())
          {
            case ConfigItemTypes.ActiveDirectoryGroup:
              apiPath = "ActiveDirectoryGroups";
              break;
            case ConfigItemTypes.Alarm:
              apiPath = "Alarms";
              break;
            case ConfigItemTypes.Application:
              apiPath = "Applications";
              break;
            case ConfigItemTypes.Article:
              apiPath = "Articles";
              break;
            case ConfigItemTypes.ArticleTag:
              apiPath = "ArticleTags";
              break;
            case ConfigItemTypes.Category:
              apiPath = "Categories";
              break;
            case ConfigItemTypes.Contract:
              apiPath = "Contracts";
              break;
            case ConfigItemTypes.CustomField:
              apiPath = "CustomFields";
              break;
            case ConfigItemTypes.CustomFieldType:
              apiPath = "CustomFieldTypes";
              break;
            case ConfigItemTypes.CustomMetaData:
              apiPath = "CustomMetaDatas";
              break;
            case ConfigItemTypes.CustomValue:
              apiPath = "CustomValues";
              break;
            case ConfigItemTypes.DisplayFieldConfiguration:
              apiPath = "DisplayFieldConfigurations";
              break;
            case ConfigItemTypes.DisplayField:
              apiPath = "DisplayFields";
              break;
            case ConfigItemTypes.EndPoint:
              apiPath = "EndPoints";
              break;
            case ConfigItemTypes.EndPointType:
              apiPath = "EndPointTypes";
              break;
            case ConfigItemTypes.EventDetail:
              apiPath = "EventDetails";
              break;
            case ConfigItemTypes.ExternalInstance:
              apiPath = "ExternalInstances";
              break;
            case ConfigItemTypes.Integration:
              apiPath = "Integrations";
              break;
            case ConfigItemTypes.LogAgent:
              apiPath = "LogAgents";
              break;
            case ConfigItemTypes.LogDatabase:
              apiPath = "LogDatabases";
              break;
            case ConfigItemTypes.LogView:
              apiPath = "LogViews";
              break;
            case ConfigItemTypes.MessageType:
              apiPath = "MessageTypes";
              break;
            case ConfigItemTypes.MonitorView:
              apiPath = "MonitorViews";
              break;
            case ConfigItemTypes.Port:
              apiPath = "Port";
              break;
            case ConfigItemTypes.Resource:
              apiPath = "Resources";
              break;
            case ConfigItemTypes.Role:
              apiPath = "Roles";
              break;
            case ConfigItemTypes.SearchFieldDataType:
              apiPath = "SearchFieldDataTypes";
              break;
            case ConfigItemTypes.SearchFieldExpressionType:
              apiPath = "SearchFieldExpressionTypes";
              break;
            case ConfigItemTypes.SearchFieldLink:
              apiPath = "SearchFieldLinks";
              break;
            case ConfigItemTypes.SearchField:
              apiPath = "SearchFields";
              break;
            case ConfigItemTypes.Service:
              apiPath = "Services";
              break;
            case ConfigItemTypes.MonitorAgentConfigurationBackup:
              apiPath = "MonitorAgentConfigurationBackups";
              break;
            case ConfigItemTypes.MonitorAgent:
              apiPath = "MonitorAgents";
              break;
            case ConfigItemTypes.Stylesheet:
              apiPath = "Stylesheets";
              break;
            case ConfigItemTypes.SystemParameter:
              apiPath = "SystemParameters";
              break;
            case ConfigItemTypes.System:
              apiPath = "Systems";
              break;
            case ConfigItemTypes.TimeIntervalConfiguration:
              apiPath = "TimeIntervalConfigurations";
              break;
            case ConfigItemTypes.TimeInterval:
              apiPath = "TimeIntervals";
              break;
            case ConfigItemTypes.User:
              apiPath = "Users";
              break;
            case ConfigItemTypes.UserNotification:
              apiPath = "UserNotifications";
              break;
            case ConfigItemTypes.Bam:
              apiPath = "BPMs";
              break;
            case ConfigItemTypes.Domain:
              apiPath = "Domains";
              break;
            case ConfigItemTypes.C4Diagram:
              apiPath = "C4Diagrams";
              break;
            case ConfigItemTypes.C4ComponentType:
              apiPath = "C4ComponentTypes";
              break;

          }

          if (apiPath != null)
          {
            // For an Alarm with id 42 the tail is Alarms/42, which is appended to the base URL
            // after AddEndingSlashIfNotExists is applied to it.
            var tail = $"{apiPath}/{itemId}";

            // RelativeOrAbsolute lets a base without a scheme, such as one taken from the header,
            // still give a relative Uri instead of failing.
            if (Uri.TryCreate(GetBaseURL(httpContext).AddEndingSlashIfNotExists() + tail, UriKind.RelativeOrAbsolute, out var uri))
            {
              return uri;
            };
          }
        }
      }

      return null;
    }

    private static string GetBaseURL(HttpContext httpContext)
    {
      // When the X-Gallerel-WebClient-API header is present, its first value becomes the base; if
      // the header holds no value, the request base plus api is used.
      if (httpContext.Request.Headers.TryGetValue("X-Gallerel-WebClient-API", out var referingAPIValue))
      {
        return referingAPIValue.FirstOrDefault() ?? $"{httpContext.GetBaseRequestUri()}api";
      }
            
      return $"{httpContext.GetBaseRequestUri()}api";
    }

  }
}
