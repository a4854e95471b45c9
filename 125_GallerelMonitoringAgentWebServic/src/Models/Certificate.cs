namespace Gallerel.MonitoringAgent.WebServices.Models
{
    /// <summary>
    /// Certificate information in the configuration of the Rest / HTTP web service monitoring
    /// </summary>
    public class Certificate
    {
        #region Constructors

        public Certificate()
        {
            // A certificate is disabled until configuration turns it on.
            Enabled = false;
            // Store is created up front so a new Certificate never has a null Store, even when
            // SourceType selects a file.
            this.Store = new Store();
        }

        #endregion Constructors

        #region Properties

        public bool Enabled { get; set; }

        public SourceType SourceType { get; set; }

        public string File { get; set; }

        public Store Store { get; set; }

        /// <summary>
        /// Thumbprint, SubjectName or IssuerName
        /// </summary>
        /// <value>
        /// The input.
        /// </value>
        public string Input { get; set; }

        #endregion Properties
    }
}
