namespace Gallerel.WebClientCore.Models
{
    /// <summary>
    /// One row of an import comparison between incoming and existing configuration.
    /// </summary>
    public class ImportComparerViewModel
    {
        /// <summary>
        /// Endpoint, System, Service, Contract, MessageType etc.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Internal name.
        /// </summary>
        public string ThisName { get; set; }
        /// <summary>
        /// Nullable for new configuration
        /// </summary>
        public string OtherName { get; set; }
        public bool Locked { get; set; }
        /// <summary>
        /// Already Exists.
        /// </summary>
        public bool IsEdit { get; set; }
        /// <summary>
        /// Marks the row as shown after the import has run rather than as a preview.
        /// </summary>
        public bool IsAfterImport { get; set; }
    }
}
