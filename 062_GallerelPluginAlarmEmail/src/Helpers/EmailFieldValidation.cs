namespace Gallerel.Plugin.Alarm.Email.Helpers;

internal static class EmailFieldValidation
{
    /// <summary>
    /// Only a basic shape check, not full address syntax.
    /// </summary>
    public const string BasicEmailPattern = @"^[^\s@]+@[^\s@]+\.[^\s@]+$";
}
