namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser
{
    /// <summary>
    /// TransferFile.
    /// </summary>
    public class Transfer()
    {
        /// <summary>
        /// Name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Format.
        /// </summary>
        public FileFormat Format { get; set; }

        /// <summary>
        /// Size in Bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Content.
        /// </summary>
        public string ContentType { get; set; } = "application/octet-stream";

        /// <summary>
        /// Content.
        /// </summary>
        public byte[] Content { get; set; } = [];
    }
}
