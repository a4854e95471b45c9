/*
 * Turns exceptions caught while calling the web API into ErrorViewModel instances, and one method
 * also returns the name of the error partial view to render. Each method copies in the exception
 * text, the API URLs passed in and a title. They differ in how the status code and title are
 * chosen: either from the HttpRequestException status, or fixed at 500 or 404. The useLayout
 * argument becomes NoLayout, which ends up true only when the caller asks for no layout.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Models.Error;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Gallerel.WebClientCore.Extensions;

public static class ExceptionExtensions
{
    /// <summary>
    /// Picks the view by status: 401, 404 and 400 each map to their own Error view, and any other
    /// status, including a missing one, maps to Error/500. For example, a NotFound exception
    /// returns ("Error/404", model) with the title "Not found".
    /// </summary>
    public static (string ViewName, ErrorViewModel ViewModel) CreatePartialViewErrorFromWebException(this HttpRequestException ex, bool useLayout, List<string> apiUrls)
    {
        var apiError = new Error
        {
            Message = ex.Message,
        };

        var model = new ErrorViewModel
        {
            ErrorFromWebApi = false,
            Exception = ex.ToString(),
            StatusCode = 500,
            ApiUrls = apiUrls
        };

        if (!useLayout)
        {
            model.NoLayout = true;
        }

        // Overwrites the 500 set in the initializer, so the model carries the real status, or null
        // when the exception has none, even when the default branch below still renders Error/500.
        model.StatusCode = ex.StatusCode.HasValue ? (int?)ex.StatusCode : null;

        switch (ex.StatusCode)
        {
            case HttpStatusCode.Unauthorized:
                model.Title = "Unauthorized";
                model.Message = apiError.Message;

                apiError.Title = "Unauthorized";
                apiError.Code = "401";

                return ("Error/401", model);

            case HttpStatusCode.NotFound:
                // The title is set here so the 404 model title is filled like the other statuses.
                apiError.Title = "Not found";
                if (!string.IsNullOrEmpty(apiError.Title))
                {
                    model.Title = apiError.Title;
                }
                model.Message = apiError.Message;

                apiError.Title = "Not found";
                apiError.Code = "404";

                return ("Error/404", model);

            case HttpStatusCode.BadRequest:
                model.Title = "Bad request";
                model.Message = apiError.Message;

                apiError.Title = "Bad request";
                apiError.Code = "400";

                return ("Error/400", model);

            default:
                model.Title = "Internal server error";
                model.Message = apiError.Message;

                apiError.Title = "Internal server error";
                apiError.Code = "500";

                return ("Error/500", model);
        }
    }

    /// <summary>
    /// StatusCode is always 500 here whatever the exception is; the title and message come from the
    /// caller, and the message defaults to empty.
    /// </summary>
    public static ErrorViewModel CreatePartialViewError500FromException(this Exception ex, bool useLayout, string title, List<string> apiUrls, string message = "")
    {
        var model = new ErrorViewModel
        {
            ErrorFromWebApi = false,
            Exception = ex.ToString(),
            Message = message,
            StatusCode = 500,
            Title = title,
            ApiUrls = apiUrls
        };

        if (!useLayout)
        {
            model.NoLayout = true;
        }

        return model;
    }

    public static ErrorViewModel CreatePartialViewDownloadErrorFromException(this HttpRequestException ex, bool useLayout, List<string> apiUrls, bool webApiError)
    {
        // Uses the same status-to-title mapping as the switch above, but returns the model without
        // a view name and takes ErrorFromWebApi from the caller.
        var title = ex.StatusCode switch
        {
            HttpStatusCode.Unauthorized => "Unauthorized",
            HttpStatusCode.NotFound => "Not found",
            HttpStatusCode.BadRequest => "Bad request",
            _ => "Internal server error"
        };

        var model = new ErrorViewModel
        {
            ErrorFromWebApi = webApiError,
            Exception = ex.ToString(),
            Message = ex.Message,
            StatusCode = ex.StatusCode.HasValue ? (int?)ex.StatusCode : null,
            Title = title,
            ApiUrls = apiUrls
        };

        if (!useLayout)
        {
            model.NoLayout = true;
        }

        return model;
    }

    public static ErrorViewModel CreatePartialViewError404FromException(this Exception ex, bool useLayout, string title, List<string> apiUrls, string message = "")
    {
        var model = new ErrorViewModel
        {
            ErrorFromWebApi = false,
            Exception = ex.ToString(),
            Message = message,
            StatusCode = 404,
            Title = title,
            ApiUrls = apiUrls
        };

        // Leaves NoLayout as the inverse of useLayout, the same result the other methods reach
        // with a single conditional.
        model.NoLayout = true;

        if (useLayout)
        {
            model.NoLayout = false;
        }

        return model;
    }
}
