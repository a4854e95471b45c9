/*
 * Encryption and certificate-trust flags for the source and target of a SQL package operation.
 * Every flag defaults to true except target certificate trust.
 */
using Microsoft.SqlServer.Dac;

using Gallerel.Libraries.Utils;
using Gallerel.Service.LoggingServiceCore.Helpers;

namespace Gallerel.Service.LoggingServiceCore.Models
{
    public class SqlPackageParams
    {
        public bool SourceEncryptConnection { get; set; } = true;
        public bool TargetEncryptConnection { get; set; } = true;
        public bool SourceTrustServerCertificate { get; set; } = true;
        public bool TargetTrustServerCertificate { get; set; }
    }
}
