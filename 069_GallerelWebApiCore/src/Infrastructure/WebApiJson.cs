/*
 * Sets the Newtonsoft.Json options used by MVC: property names stay as declared rather than camel
 * case, dates are converted to UTC, and reference loops are skipped instead of throwing.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Gallerel.WebAPICore.Infrastructure
{
    public static class WebApiJson
    {
        public static void Configure(MvcNewtonsoftJsonOptions options)
        {
            options.SerializerSettings.ContractResolver = new DefaultContractResolver();
            options.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
            options.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
        }
    }
}
