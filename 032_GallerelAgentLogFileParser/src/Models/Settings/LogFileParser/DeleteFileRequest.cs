namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser
{
    /// <summary>
    ///     Model for selected log file to be deleted.
    /// </summary>
    public class DeleteFileRequest
    {
        /// <summary>
        ///     Selected log file fullpath to be deleted.
        /// </summary>
        public string Data { get; set; } = string.Empty;
    }
}
