/*
 * Holds the base address and key for calling an API, built from a "URI=...;X-ApiKey=..." string,
 * from separate values or from an Artifact. Each constructor except the parameterless one throws
 * unless both values are present, and ends the URI with a slash. Setting XApiKey recomputes
 * ConnectionType, so the type always follows the current key. ToString writes the same format the
 * string constructor reads.
 */
using System;
using Gallerel.Libraries.Models.Generic.Artifacts;

namespace Gallerel.Libraries.AspNetCore.Api;

public class ApiConnectionCore
{
    private ApiKey xapiKey;
    private ApiConnectionTypeCore apiConnectionType;

    public ApiConnectionCore()
    {
        UseDefaultCredentials = false;
    }

    public ApiConnectionCore(string connectionString)
    {
        UseDefaultCredentials = false;

        foreach (var param in connectionString.Split(';'))
        {
            var paramTrimmed = param.Trim();

            if (paramTrimmed.StartsWith("URI=", StringComparison.OrdinalIgnoreCase))
                Uri = paramTrimmed.Substring(4);
            else if (paramTrimmed.StartsWith("X-ApiKey=", StringComparison.OrdinalIgnoreCase))
                XApiKey = (ApiKey)paramTrimmed.Substring(9);
        }

        // A string missing either part fails here.
        if (Uri == null || XApiKey == null)
            throw new ArgumentException("ApiConnection requires a connection string with both URI and X-ApiKey");

        if (!Uri.EndsWith("/"))
            Uri += '/';
    }

    public ApiConnectionCore(string uri, string xApiKey)
    {
        UseDefaultCredentials = false;
        XApiKey = (ApiKey)xApiKey;

        Uri = uri;

        if (Uri == null || XApiKey == null)
            throw new ArgumentException("ApiConnection requires that both URI and X-ApiKey are set");

        if (!Uri.EndsWith("/"))
            Uri += '/';
    }

    public ApiConnectionCore(Artifact artifact)
    {
        UseDefaultCredentials = false;
        XApiKey = artifact.XApiKey;

        Uri = artifact.Uri;

        if (Uri == null || XApiKey == null)
            throw new ArgumentException("ApiConnection requires that both URI and X-ApiKey are set");

        if (!Uri.EndsWith("/"))
            Uri += '/';
    }

    public string Uri { get; set; }

    public ApiKey XApiKey
    {
        get { return xapiKey; }
        set
        {
            xapiKey = value;

            apiConnectionType = ApiConnectionTypeCore.Default;
            if (xapiKey != null)
            {
                // Key text containing "AuthenticationKey" anywhere, in any case, selects
                // ServiceBusRelay; any other key, or null, leaves Default.
                if (xapiKey.ToString().IndexOf("AuthenticationKey", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    apiConnectionType = ApiConnectionTypeCore.ServiceBusRelay;
                }
            }
        }
    }

    public int? Timeout { get; set; }

    public bool UseDefaultCredentials { get; set; }

    public ApiConnectionTypeCore ConnectionType { get { return apiConnectionType; } }

    public override string ToString()
    {
        return $"Uri={Uri};X-ApiKey={XApiKey}";
    }

    public void GenerateNewXApiKey()
    {
        // Goes through the XApiKey setter, so ConnectionType is recomputed for the new key.
        XApiKey = (ApiKey)System.Guid.NewGuid().ToString();
    }
}
