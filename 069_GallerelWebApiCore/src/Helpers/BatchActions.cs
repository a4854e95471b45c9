namespace Gallerel.WebAPICore.Helpers;

/// <summary>
/// Runs one action per id and returns each id's status in input order. An id whose action throws is
/// logged and reported as "Fail"; the other ids still run.
/// </summary>
public static class BatchActions
{
    public static List<string> Run(IEnumerable<int> ids, Func<int, string> action, ILogger logger, string logName)
    {
        var statuses = new List<string>();
        foreach (var id in ids)
        {
            try
            {
                statuses.Add(action(id));
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "{LogName} failed for id {Id}", logName, id);
                statuses.Add("Fail");
            }
        }

        return statuses;
    }

    public static async Task<List<string>> RunAsync(IEnumerable<int> ids, Func<int, Task<string>> action, ILogger logger, string logName)
    {
        var statuses = new List<string>();
        foreach (var id in ids)
        {
            try
            {
                statuses.Add(await action(id));
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "{LogName} failed for id {Id}", logName, id);
                statuses.Add("Fail");
            }
        }

        return statuses;
    }
}
