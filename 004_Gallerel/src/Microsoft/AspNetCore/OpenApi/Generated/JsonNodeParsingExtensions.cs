namespace Microsoft.AspNetCore.OpenApi.Generated
{
  using global::System.Text.Json.Nodes;

  /// <summary>
  /// Extension class for parse an JsonNode from an string
  /// </summary>
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.14.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.14.0")]
  internal static class JsonNodeParsingExtensions
  {
    /// <summary>
    /// Extension: Parses an string to an Json object, otherwise returns null
    /// </summary>
    public static JsonNode? Parse(this string json)
    {
      // Returning null lets callers assign the result without a separate check.
      if (json is null)
      {
        return null;
      }

      try
      {
        return System.Text.Json.Nodes.JsonNode.Parse(json);
      }
      catch (System.Text.Json.JsonException)
      {
        try
        {
          // Text that is not valid JSON is wrapped as a JSON string with its quotes escaped, so a
          // plain word becomes a string example; if even that fails, null is returned.
          return System.Text.Json.Nodes.JsonNode.Parse($"\"{json.Replace("\"", "\\\"")}\"");
        }
        catch (System.Text.Json.JsonException)
        {
          return null;
        }
      }
    }
  }
}
