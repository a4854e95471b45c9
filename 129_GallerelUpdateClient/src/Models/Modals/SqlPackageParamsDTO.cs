/*
 * Boolean settings for the four certificate-trust and encryption options named in
 * SqlPackageCommand.
 */
namespace Gallerel.UpdateClient.Models.Modals
{
	public class SqlPackageParamsDTO
	{
		public bool TargetTrustServerCertificate { get; set; }
		public bool TargetEncryptConnection { get; set; }
		public bool SourceTrustServerCertificate { get; set; }
		public bool SourceEncryptConnection { get; set; }
	}
}
