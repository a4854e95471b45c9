namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Whether the configured language model has been checked, and whether its endpoint answered. Carries the
/// wording for the health indicator.
/// </summary>
/// <param name="State"><see cref="Reachable"/>, <see cref="Unreachable"/> or <see cref="Unprobed"/>.</param>
/// <param name="Message">What to tell the administrator; names the endpoint that was checked.</param>
public sealed record ModelHealth(string State, string Message)
{
    /// <summary>
    /// These strings are the values the State parameter carries; they must stay lowercase and
    /// unchanged for anything that compares against them.
    /// </summary>
    public const string Reachable = "reachable";
    public const string Unreachable = "unreachable";
    public const string Unprobed = "unprobed";

    /// <summary>The model endpoint could not be resolved, so nothing was checked.</summary>
    public static ModelHealth NotProbed(string reason) => new(Unprobed, reason);
}
