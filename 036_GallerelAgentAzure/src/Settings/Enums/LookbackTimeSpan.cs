/*
 * Lookback windows whose values are in minutes (P1D = 24 × 60 = 1440); the aliases reuse existing
 * values.
 */
namespace Gallerel.Agent.Azure.Settings.Enums;

public enum LookbackTimeSpan
{
    P5M = 5,
    P15M = 15,
    P30M = 30,
    P1H = 60,
    P6H = 360,
    P12H = 720,
    P1D = 1440,
    P7D = 10080,
    P28D = 40320,

    // Aliases for internal code compatibility
    Hour = 60,
    Day = 1440,
    Week = 10080
}
