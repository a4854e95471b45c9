namespace Gallerel.Libraries.Azure.Models;

public static class ApiVersions
{
    public const string QUERY_PARAMETER_API_VERSION1 = "api-version";

    /// <summary>
    /// The member name spells the version: V_2015_08_01_preview gives "2015-08-01-preview".
    /// </summary>
    public static string GetApiVersion(ApiVersion apiVersion) =>
        apiVersion.ToString().Substring(2).Replace('_', '-');
}
