namespace Gallerel.Libraries.Agent.Dtos.Actions;

/// <summary>
/// Represents the available HTTP request methods.
/// </summary>
[Flags]
public enum ApiRequestMethod
{
    /// <summary>
    /// GET
    /// </summary>
    GET = 1 << 0 | 1 << 2,

    /// <summary>
    /// HEAD
    /// </summary>
    HEAD = 1 << 0 | 1 << 3,

    /// <summary>
    /// POST
    /// </summary>
    POST = 1 << 1 | 1 << 4,

    /// <summary>
    /// PUT
    /// </summary>
    PUT = 1 << 1 | 1 << 5,

    /// <summary>
    /// DELETE
    /// </summary>
    DELETE = 1 << 1 | 1 << 6,
}
