namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.SharedModel;

/// <summary>
/// Log level names kept as plain strings.
/// </summary>
public class ProcessLogLevel
{
    /// <summary>
    /// The debug.
    /// </summary>
    public static string DEBUG => "DEBUG";

    /// <summary>
    /// The info.
    /// </summary>
    public static string INFO => "INFO";

    /// <summary>
    /// The warning.
    /// </summary>
    public static string WARNING => "WARNING";

    /// <summary>
    /// The severe.
    /// </summary>
    public static string SEVERE => "SEVERE";

    /// <summary>
    /// The all.
    /// </summary>
    public static string ALL => "ALL";
}
