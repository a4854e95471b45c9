/*
 * Holds four flags for trusting server certificates and encrypting connections, set separately for
 * a target and a source.
 */
namespace Gallerel.Service.UpdateService.Model
{
    public class SqlPackageParamsDTO
    {
        public bool TargetTrustServerCertificate { get; set; }

        public bool TargetEncryptConnection { get; set; }


        public bool SourceTrustServerCertificate { get; set; }


        public bool SourceEncryptConnection { get; set; }

    
    }
}
