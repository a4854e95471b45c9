using Flurl;

namespace Gallerel.WebClientCore.Extensions;

public static class StringExtensionsClass
{

    /// <summary>
    /// Adds value to end of uri if value is not null or empty string
    /// </summary>
    public static string addToUriIfNotNullOrEmpty(this string uri, string name, string value)
    {

        // Whether the separator is '?' or '&' depends only on whether the uri already holds a '?',
        // so a '?' inside a fragment or value would also switch to '&'.
        if (!uri.Contains('?'))
        {
            // Start of URI;
            if (!string.IsNullOrWhiteSpace(value))
            {
                // A null, empty or whitespace-only value leaves the uri unchanged, so optional
                // filters drop out of the link.
                uri = $"{uri}?{name}={Url.Encode(value)}";
            }
        }
        else
        {
            // Not Start of URI;
            if (!string.IsNullOrWhiteSpace(value))
            {
                uri = $"{uri}&{name}={Url.Encode(value)}";
            }
        }

        return uri;
    }

    /// <summary>
    /// Adds value to end of uri if value is not null
    /// </summary>
    public static string addToUriIfNotNullOrEmpty(this string uri, string name, int? value)
    {

        // Same separator rule as the string overload; a null value adds nothing, while zero is
        // still appended.
        if (!uri.Contains('?'))
        {
            // Start of URI;
            if (value.HasValue)
            {
                // Example: "list" with name "page" and 2 gives "list?page=2".
                uri = $"{uri}?{name}={Url.Encode(value.Value.ToString())}";
            }
        }
        else
        {
            // Not Start of URI;
            if (value.HasValue)
            {
                uri = $"{uri}&{name}={Url.Encode(value.Value.ToString())}";
            }
        }

        return uri;
    }
}
