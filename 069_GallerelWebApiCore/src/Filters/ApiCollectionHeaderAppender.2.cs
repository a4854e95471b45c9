using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Gallerel.WebAPICore.Filters
{
    /// <summary>
    /// Set http Header if an ApiCollection object is returned. 
    /// This is used in order to create a simpler model for Monitor/Web (as working with IndexController was a challange as IIndexController can be any object).
    /// </summary>
    public class ApiCollectionHeaderAppender : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext context)
        {
            // Results that are not ObjectResult, such as status or file results, never get the
            // header.
            ObjectResult objectResult = context.Result as ObjectResult;

            // Check if object is not null and a ApiCollection object
            if (objectResult != null && objectResult.Value is ApiCollection)
            {
                // Append adds a value, so a second filter run on the same response would repeat
                // the header.
                context.HttpContext.Response.Headers.Append("X-ApiCollection-Response", "true");
            }

            base.OnActionExecuted(context);
        }
    }
}
