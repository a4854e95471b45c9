namespace Gallerel.MonitoringAgent.DynamicsCRM.Models
{
    /// <summary>
    /// Web API version put in front of a relative address.
    /// </summary>
    public enum ApiVersion
    {
        v8_1
    }

    /// <summary>
    /// OAuth grant used to fetch the token: the user's password or the client secret.
    /// </summary>
    public enum GrantType
    {
        password,
        client_credentials
    }

    /// <summary>
    /// Each value maps to a fixed RGB color in DataSetHelper.
    /// </summary>
    public enum DefaultColors
    {
        Blue,
        Gray,
        LightGray,
        Green,
        Yellow,
        Red
    }
}
