/*
 * SQL text for the PostgreSQL log pipeline: paged reads of pending LogEvents rows, flagging one
 * row as failed, and bulk deletion of rows.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Constants
{
    public static class PostgreSqlQueries
    {
        public static readonly string GetLogEvents =
            """
                SELECT "Id",
                    "Created",
                    "LogEvent"
                FROM public."LogEvents"
                WHERE "ValidationFailed" = FALSE
                AND ("Created" > @lastCreated
                    OR ("Created" = @lastCreated AND "Id" > @lastId))
                ORDER BY "Created", "Id"
                LIMIT @limit;
            """;

        /// <summary>
        /// Setting ValidationFailed removes the row from every later GetLogEvents result.
        /// </summary>
        public static readonly string UpdateLogEvent =
            """
                UPDATE public."LogEvents"
                    SET "ValidationFailed"= true, "ValidationFailedText" = @text
                WHERE "Id" = @id
            """;

        public static readonly string DeleteLogEventsBatch =
            """
                DELETE
                FROM public."LogEvents"
                WHERE "Id" = ANY(@ids);
            """;
    }
}
