/*
 * SQL text for reading, deleting and flagging rows in LogEvents.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Constants;

public static class SqlQueries
{
    public static readonly string GetLogEvents = "SELECT TOP(@limit) [Id], [Created], [LogEvent]\r\nFROM [LogEvents] \r\nWHERE [ValidationFailed] = 0\r\nAND (([Created] > @lastCreated) OR ([Created] = @lastCreated AND [Id] > @lastId))\r\nORDER BY [Created], [Id];";

    public static readonly string DeleteLogEvent = "DELETE FROM [dbo].[LogEvents]\r\nWHERE [Id] = @id";

    public static readonly string UpdateLogEvent = "UPDATE [dbo].[LogEvents]\r\n    SET [ValidationFailed]= 1, [ValidationFailedText] = @text\r\nWHERE [Id] = @id";

    public static readonly string DeleteLogEventsBatch = "DELETE e FROM LogEvents AS e \r\n    INNER JOIN @Ids AS i\r\nON e.Id = i.Id;";
}
