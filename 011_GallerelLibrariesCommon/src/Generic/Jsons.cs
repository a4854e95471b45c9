using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Common.Generic;

public static class Jsons
{
    /// <summary>
    /// Deserializes a JSON request parameter. On failure it returns default, a message naming the
    /// parameter, and the parser's error.
    /// </summary>
    public static T TryDeserializeObject<T>(string json, string parameterName, out string? errorMessage, out List<Error> errors)
    {
        errors = new List<Error>();
        errorMessage = null;
        try
        {
            var value = JsonConvert.DeserializeObject<T>(json);
            if (value != null)
            {
                return value;
            }

            errors.Add(new Error { Title = parameterName, Message = $"{parameterName} is empty" });
        }
        catch (JsonException exception)
        {
            errors.Add(new Error { Title = parameterName, Message = exception.Message });
        }

        errorMessage = $"Parameter {parameterName} is not a valid JSON";
        return default;
    }
}
