/*
 * Three kinds of data source: AI diagnostics, web service, certificate.
 */
namespace Gallerel.Agent.WebServices.DataPipelines
{
	public enum SourceType
	{
		AIDiagnostics,
		WebService,
		Certificate
	}
}
