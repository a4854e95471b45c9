/*
 * Holds public string constants for status text and error messages used by Non-Events code.
 */
namespace Gallerel.Agent.NonEvents.Models;

public static class ActionConstants
{
    // Status values
    public const string Disabled = "Disabled";

    public const string Checked = "checked";
    public const string ErrorTitle = "Error";
    public const string InvalidDate = "Invalid date";
    public const string InvalidConfiguration = "Invalid configuration";

    /// <summary>
    /// Starts with a period so it can follow a sentence that has no terminator of its own.
    /// </summary>
    public const string FurtherDetailsMsg = $". Please review the diagnostics files for additional information or contact the System Administrator";
}
