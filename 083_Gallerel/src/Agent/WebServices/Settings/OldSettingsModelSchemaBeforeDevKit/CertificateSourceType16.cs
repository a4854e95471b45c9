/*
 * Certificate source kinds for the older settings schema: file, store, input.
 */
namespace Gallerel.Agent.WebServices.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public enum CertificateSourceType16
	{
		File,
		Store,
		Input
	}
}
