/*
 * Derives a command timeout from the row limit: one unit per thousand rows, floored at 60; 500
 * gives 60, 120000 gives 120.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Helpers;

public class SqlHelper
{
    internal static int CalculateTimeoutBasedOnRowNumbersToFetch(int cfgSqlLimit)
    {
        var amount = cfgSqlLimit / 1000;
        return Math.Max(60, amount);
    }

}
