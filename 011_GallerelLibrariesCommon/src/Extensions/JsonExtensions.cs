/*
 * Finds every property with a given name anywhere in a JSON token tree and returns the values. The
 * public method creates one list, and the private overload fills it by recursing through objects
 * and arrays in document order; any other token type ends that branch.
 */
namespace Gallerel.Libraries.Common.Extensions;

using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Extensions to help with JSON manipulation
/// <a href="https://stackoverflow.com/a/13298240">Source</a>
/// </summary>
public static class JsonExtensions
{
    /// <summary>
    /// Returns an empty list, not null, when nothing matches.
    /// </summary>
    public static List<JToken> FindTokens(this JToken containerToken, string name)
    {
        var matches = new List<JToken>();
        FindTokens(containerToken, name, matches);
        return matches;
    }

    private static void FindTokens(JToken containerToken, string name, List<JToken> matches)
    {
        if (containerToken.Type == JTokenType.Object)
        {
            foreach (JProperty child in containerToken.Children<JProperty>())
            {
                // The name test is ordinal and case-sensitive.
                if (child.Name == name)
                {
                    matches.Add(child.Value);
                }

                // A match is added before its own value is searched, so an outer match comes
                // before any matches nested inside it.
                FindTokens(child.Value, name, matches);
            }
        }
        else if (containerToken.Type == JTokenType.Array)
        {
            foreach (JToken child in containerToken.Children())
            {
                FindTokens(child, name, matches);
            }
        }
    }
}
