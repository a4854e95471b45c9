namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

/// <summary>
/// Enum LookBackTimeSpanEnum
/// </summary>
public enum LookBackTimeSpanEnum
{
    /// <summary>
    /// Five minutes
    /// </summary>
    P5M = (5),
    /// <summary>
    /// Fifteen minutes
    /// </summary>
    P15M = (15),
    /// <summary>
    /// Thirty minutes
    /// </summary>
    P30M = (30),
    /// <summary>
    /// One hour
    /// </summary>
    P1H = (60),
    /// <summary>
    /// Six hours
    /// </summary>
    P6H = (360),
    /// <summary>
    /// Twelve hours
    /// </summary>
    P12H = (720),
    /// <summary>
    /// One day
    /// </summary>
    P1D = (1440),
    /// <summary>
    /// Seven days
    /// </summary>
    P7D = (10080),
    /// <summary>
    /// Twenty-eight days
    /// </summary>
    P28D = (40320),
}
