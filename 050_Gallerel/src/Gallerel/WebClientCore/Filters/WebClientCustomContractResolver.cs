/*
 * Forces the object results of marked actions to be serialized by Newtonsoft.Json using
 * LogAndMonitorViewSimpleContractResolver. Non-object results pass through unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Gallerel.WebClientCore.ContractResolvers;

namespace Gallerel.WebClientCore.Filters;

public class WebClientCustomContractResolver : ActionFilterAttribute
{
    public override void OnResultExecuting(ResultExecutingContext context)
    {
        if (context.Result is ObjectResult objectResult)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new LogAndMonitorViewSimpleContractResolver()
            };

            // Clearing first leaves this formatter as the only one, so content negotiation cannot
            // pick another; new settings and options are built for each result.
            objectResult.Formatters.Clear();
            objectResult.Formatters.Add(new Microsoft.AspNetCore.Mvc.Formatters.NewtonsoftJsonOutputFormatter(settings,
                System.Buffers.ArrayPool<char>.Shared,
                new MvcOptions(),
                new MvcNewtonsoftJsonOptions()));
        }

        base.OnResultExecuting(context);
    }
}
