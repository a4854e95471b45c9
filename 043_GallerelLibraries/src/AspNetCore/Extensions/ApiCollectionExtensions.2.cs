/*
 * Extracts the error message from an API collection response for logging, passed through
 * LogHelper.CleanString.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Libraries.AspNetCore.Extensions;

public static class ApiCollectionExtensions
{
    public static string GetErrorMessageForLog(this ApiCollection apiCollection)
    {
        // Any missing link in the chain from collection to message yields an empty string instead
        // of an exception.
        if (apiCollection == null || apiCollection.Collection == null || apiCollection.Collection.Error == null || apiCollection.Collection.Error.Message == null)
        {
            return string.Empty;
        }

        return LogHelper.CleanString(apiCollection.Collection.Error.Message);
    }
}
