/*
 * Gives API collection results that carry an error an HTTP status taken from the error's code,
 * before the result is written.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebClientCore.Filters;

public class WebApiResponseHandler : ActionFilterAttribute
{
    public override void OnResultExecuting(ResultExecutingContext context)
    {
        if (context.Result is ObjectResult objectResult)
        {
            if (objectResult.Value is ApiCollection value)
            {
                if (value?.Collection.Error != null)
                {
                    var statusCode = 500;
                    var error = value.Collection.Error;
                    // A numeric code becomes the status, so "404" gives 404; a missing or
                    // non-numeric code keeps the default of 500.
                    if (int.TryParse(error.Code, out var errorStatusCode))
                    {
                        statusCode = errorStatusCode;
                    }

                    context.Result = new ObjectResult(value)
                    {
                        StatusCode = statusCode
                    };
                }
            }
        }

        base.OnResultExecuting(context);
    }
}
