/*
 * Extracts the error message from an API collection response for logging, passing it through
 * LogHelper.CleanString; it returns an empty string when the response, its collection, the error
 * or the message is null.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Libraries.AspNetCore.Extensions
{
    public static class ApiCollectionExtensions
    {
        public static string GetErrorMessageForLog(this ApiCollection apiCollection)
        {
            if (apiCollection?.Collection?.Error == null || apiCollection.Collection.Error.Message == null)
                return string.Empty;

            var errorMessage = LogHelper.CleanString(apiCollection.Collection.Error.Message);

            return errorMessage;
        }
    }
}
