using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Settings;

namespace Gallerel.Agent.WebServices.Services
{
	/// <summary>
	/// Helper service for web requests and certificate management.
	/// </summary>
	public interface IWebRequesterHelperService
	{
		/// <summary>
		/// Sends HTTP request to a webservice endpoint.
		/// </summary>
		Task<ServerData> SendRequestAsync(WebServiceConfiguration webService);

		/// <summary>
		/// Updates in-memory certificate store from monitoring message.
		/// </summary>
		void UpdateCertificatesInMemory(DataPipelines.MonitorUnionType message);

		/// <summary>
		/// Retrieves certificates from in-memory store.
		/// </summary>
		List<ServerDataCertificate> GetCertificatesFromMemory(int applicationId, string name);

		/// <summary>
		/// Removes certificate from in-memory store.
		/// </summary>
		bool RemoveCertificatesFromMemory(int applicationId, string name);

		/// <summary>
		/// Gets all certificate keys currently in memory.
		/// </summary>
		IEnumerable<string> GetAllCertificateKeys();

		/// <summary>
		/// Clears all certificates from memory.
		/// </summary>
		void ClearAllCertificatesFromMemory();
	}
}
