/*
 * Lookback windows whose values count minutes, for example P1D = 1440 = 24×60.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Enum
{
    public enum LookbackTimeSpanEnum
    {
        P5M = 5,
        P15M = 15,
        P30M = 30,
        P1H = 60,
        P6H = 360,
        P12H = 720,
        P1D = 1440,
        P7D = 10080,
        P28D = 40320
    }
}
