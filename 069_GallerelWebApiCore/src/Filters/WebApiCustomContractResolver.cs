/*
 * Forces an object result to be written by one Newtonsoft JSON formatter whose contract resolver
 * is built from the request's app cache, whatever formatters the application configured globally;
 * other result types pass through untouched.
 */
using System.Buffers;
using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.WebApiCore.ContractResolvers;
using Newtonsoft.Json;

namespace Gallerel.WebAPICore.Filters;

public class WebApiCustomContractResolver : ActionFilterAttribute {
  public override void OnResultExecuting(ResultExecutingContext context) {
    var cache = context.HttpContext.RequestServices.GetService<IAppCache>();
    var configuration = context.HttpContext.RequestServices.GetService<IOptionsSnapshot<ConnectionStringsSettingsModel>>();
    ArgumentNullException.ThrowIfNull(configuration, nameof(configuration));

    var configConnectionString = configuration.Value.GallerelConfigDatabaseConnectionString; 

    if (context.Result is ObjectResult objectResult) {
      var jsonSerializerSettings = new JsonSerializerSettings {
        ContractResolver = new WebApiContractResolver(cache)
      };

      // Clearing first leaves only this formatter for output selection; it is built with fresh
      // default MvcOptions and MvcNewtonsoftJsonOptions, not the application's configured ones.
      objectResult.Formatters.Clear();
      objectResult.Formatters.Add(new NewtonsoftJsonOutputFormatter(jsonSerializerSettings,
        ArrayPool<char>.Shared,
        new MvcOptions(),
        new MvcNewtonsoftJsonOptions()));
    }

    base.OnResultExecuting(context);
  }
}
