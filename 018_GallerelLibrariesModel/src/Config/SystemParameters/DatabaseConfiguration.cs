/*
 * Holds one ordered set of database file paths and connection options.
 */
namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    public class DatabaseConfiguration
    {
        public int Order { get; set; }
        public string DefaultPath { get; set; }
        public string DefaultPathLog { get; set; }

        public string CustomPathData { get; set; }
        public string CustomPathImagedata { get; set; }
        public string CustomPathIndex { get; set; }

        //Text representation of Microsoft.Data.SqlClient.SqlConnectionEncryptOption
        public string SourceEncryptConnection { get; set; }
        public string TargetEncryptConnection { get; set; }

        /// <summary>
        /// The trust-server-certificate values are also kept as plain strings, and nothing here
        /// checks their content.
        /// </summary>
        public string SourceTrustServerCertificate { get; set; }
        public string TargetTrustServerCertificate { get; set; }
    }
}
