/*
 * Where a certificate comes from: a file, a store or input.
 */
namespace Gallerel.Agent.WebServices.Settings
{
	public enum CertificateSourceType
	{
		File,
		Store,
		Input
	}
}
