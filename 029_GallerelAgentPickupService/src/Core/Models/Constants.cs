namespace Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// Constants static Class
/// </summary>
public static class Constants {
    /// <summary>
    /// Each entry pairs a cache key with its lifetime in minutes. LogApiIsAlive is kept for 5
    /// minutes.
    /// </summary>
    public static class CacheKeys {
        public static readonly (string Key, int Minutes) LogApiIsAlive = ("LogApiIsAlive", 5);
    }


    /// <summary>
    /// SQL serer queries
    /// </summary>
    public static class Sql {
        /// <summary>
        /// Returns the log events
        /// </summary>
        public static readonly string GetLogEvents = "SELECT TOP(@limit) [Id], [Created], [LogEvent]\r\n FROM [LogEvents] WITH (NOLOCK)\r\nWHERE [ValidationFailed] = 0\r\nAND ((Created   > @lastCreated) OR (Created = @lastCreated AND Id > @lastId))\r\nORDER BY Created, Id;";

        /// <summary>
        /// Deletes the log event
        /// </summary>
        public static readonly string DeleteLogEvent = "DELETE FROM [dbo].[LogEvents]\r\n WHERE [Id] = @id";

        /// <summary>
        /// Updates when the log event fails validation against Gallerel API
        /// </summary>
        public static readonly string UpdateLogEvent = "UPDATE [dbo].[LogEvents]\r\n   SET [ValidationFailed]= 1, [ValidationFailedText] = @text\r\n WHERE [Id] = @id";

        /// <summary>
        /// Deletes a batch of log events
        /// </summary>
        public static readonly string DeleteLogEventsBatch = "   DELETE e FROM LogEvents AS e \r\n       INNER JOIN @Ids AS i\r\n   ON e.Id = i.Id;";
    }

    /// <summary>
    /// SQL Postgres server queries
    /// </summary>
    public static class PostgreSQL {
        /// <summary>
        /// Returns the log events
        /// </summary>
        public static readonly string GetLogEvents =
            "SELECT \"Id\",\r\n      \"Created\",\r\n      \"LogEvent\"\r\n FROM public.\"LogEvents\"\r\nWHERE \"ValidationFailed\" = FALSE\r\n  AND (\"Created\" > @lastCreated\r\n       OR (\"Created\" = @lastCreated AND \"Id\" > @lastId))\r\nORDER BY \"Created\", \"Id\"\r\nLIMIT @limit;";

        /// <summary>
        /// Updates when the log event fails validation against Gallerel API
        /// </summary>
        public static readonly string UpdateLogEvent = "UPDATE public.\"LogEvents\"\r\n   SET \"ValidationFailed\"= true, \"ValidationFailedText\" = @text\r\n WHERE \"Id\" = @id";

        /// <summary>
        /// Delete multiple by query
        /// </summary>
        public static readonly string DeleteLogEventsBatch = "DELETE\r\n FROM public.\"LogEvents\"\r\nWHERE \"Id\" = ANY(@ids);";
    }

    /// <summary>
    /// Names used by the sources. Changing one changes the file names, folder names or
    /// configuration keys they match.
    /// </summary>
    internal static readonly string PostfixForBackoutFile = "FailedLogEvent";
    internal static readonly string INPROCESS = "inprocesslogevents";
    internal static readonly string BATCHINGCONFIGURATION = "BatchingConfiguration";
    internal static readonly string ACCESSCHECKGALLERELPICKUPSERVICEPREFIX = "accessCheckGallerelPickupService";
}
