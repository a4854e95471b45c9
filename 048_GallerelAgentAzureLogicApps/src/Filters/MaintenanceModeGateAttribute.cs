/*
 * Gates MVC requests while database index maintenance runs. Before model binding and the action,
 * it asks the per-request MaintenanceModeService whether maintenance is active. If it is not, the
 * pipeline continues untouched. If it is, the filter returns a 503 carrying a Retry-After header
 * and an ApiCollectionDto error body that echoes the request URL and the agent's file version.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Contracts.Agent.ApiCollection;

namespace Gallerel.Agent.AzureLogicApps.Filters;

/// <summary>
/// Returns 503 while the agent database is undergoing scheduled
/// index maintenance.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class MaintenanceModeGateAttribute : Attribute, IAsyncResourceFilter
{
    public async Task OnResourceExecutionAsync(
        ResourceExecutingContext context,
        ResourceExecutionDelegate next)
    {
        // GetRequiredService throws InvalidOperationException if the service is not registered,
        // which fails every request carrying this attribute.
        var maintenanceMode = context.HttpContext.RequestServices
            .GetRequiredService<MaintenanceModeService>();

        if (!maintenanceMode.IsActive)
        {
            await next();
            return;
        }

        // Retry-After takes a value in seconds, so clients are told to wait one minute.
        context.HttpContext.Response.Headers["Retry-After"] = "60";
        // Version comes from the file version of the assembly that holds this filter, read from
        // its location on disk.
        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Error = new ErrorDto
                {
                    Title = "Service Unavailable",
                    Message = "The agent database is undergoing scheduled index maintenance. Please retry in a few minutes."
                },
                Items = [],
                Href = new Uri(context.HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo
                    .GetVersionInfo(Assembly.GetAssembly(GetType())!.Location)
                    .FileVersion
            }
        };

        // Setting Result without calling next stops the pipeline here, so model binding, the
        // action and later filters never run.
        context.Result = new ObjectResult(apiCollection)
        {
            StatusCode = StatusCodes.Status503ServiceUnavailable
        };
    }
}
