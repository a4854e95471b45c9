#nullable enable annotations
namespace Microsoft.AspNetCore.OpenApi.Generated;

using System.CodeDom.Compiler;
using System.Text.Json;
using System.Text.Json.Nodes;

[GeneratedCode("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.14.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.14.0")]
internal static class JsonNodeExtensions
{
    public static JsonNode? Parse(this string json)
    {
        if (json is null)
        {
            return null;
        }

        try
        {
            return JsonNode.Parse(json);
        }
        catch (JsonException)
        {
            // If the json can't be parsed, try to re-parse it as a string value.
            try
            {
                var escapedValue = "\"" + json.Replace("\"", "\\\"") + "\"";
                return JsonNode.Parse(escapedValue);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
