/*
 * Collects status information for the artifacts of one installation by calling the update service
 * and each artifact's own service. GetArtifactCollection posts to the update service at the
 * database installation's address. It fills the result list with the database-wide artifact
 * information and builds the artifact collection from the artifacts path system parameter. For
 * each artifact, the outer GetArtifactInformation picks the service address from the matching
 * installation entry and queries that service through the per-artifact GetArtifactInformation. For
 * LoggingService and MonitoringService it also posts a ServiceStatus query, which
 * PrepareServiceStatusQuery builds and may persist through appJsonHelper.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.Artifacts;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using Gallerel.Libraries.Models.Update.Types;
using Newtonsoft.Json;
using Gallerel.UpdateClient.Exceptions;
using Gallerel.UpdateClient.Models;
using Gallerel.UpdateClient.Models.Settings;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;

namespace Gallerel.UpdateClient.Helpers
{
	public static class ArtifactHelper
	{
		/// <summary>
		/// Returns the entries from DatabaseAllInformations followed by one entry per artifact in
		/// the collection; an ArtifactInformationException from GetArtifactCollection is not caught
		/// here and reaches the caller.
		/// </summary>
		public static List<ExtendedArtifactInformation> GetArtifactInformation(AppJsonHelper appJsonHelper, string customerName, Installation installation, ApiConnectionManager apiConnectionManager)
		{
			var retVal = new List<ExtendedArtifactInformation>();

			// retVal is passed in so the database-wide entries land in it before the loop appends
			// the per-artifact ones.
			ArtifactCollection artifactCollection = GetArtifactCollection(installation, apiConnectionManager, retVal);

			ApiResponse apiResponse;
			ApiCollection apiCollection;

			foreach (var artifact in artifactCollection.GetAll())
			{
				// An artifact name not matched below, or a matched name whose installation entry
				// is null, keeps this address; for example WebAPI with WebApiInstallation null is
				// queried at the database installation's service address.
				string serviceAddress = installation.DatabaseInstallation.ServiceAddress; // Default is GallerelUpdateService

				if (artifact.Name == "LoggingService")
				{
					if (installation.LoggingServiceInstallation != null)
					{
						serviceAddress = installation.LoggingServiceInstallation.ServiceAddress;
					}
				}
				else if (artifact.Name == "MonitoringService")
				{
					if (installation.MonitoringServiceInstallation != null)
					{
						serviceAddress = installation.MonitoringServiceInstallation.ServiceAddress;
					}
				}
				else if (artifact.Name == "WebAPI")
				{
					if (installation.WebApiInstallation != null)
					{
						serviceAddress = installation.WebApiInstallation.ServiceAddress;
					}
				}
				else if (artifact.Name == "WebClient")
				{
					if (installation.WebClientInstallation != null)
					{
						serviceAddress = installation.WebClientInstallation.ServiceAddress;
					}
				}
				else if (artifact.Name == "LogAPI")
				{
					if (installation.LogApiInstallation != null)
					{
						serviceAddress = installation.LogApiInstallation.ServiceAddress;
					}
				}

				// Create a apiConnectionManager to the artifact's service
				ApiConnectionManager localApiConnectionManager = new ApiConnectionManager(uri: serviceAddress, xApiKey: "<API_KEY>");

				// Failures are caught inside this call, so ai is always returned, with IsAlive
				// false when the service could not be read or returned no Information.
				var ai = GetArtifactInformation(localApiConnectionManager, artifact);

				WindowsService ws = null;
				// Only the two Windows service artifacts get a status query; building it may also
				// fill in and save their installation entry.
				if (artifact.Name == "LoggingService")
				{
					ws = PrepareServiceStatusQuery(appJsonHelper, customerName, installation, installation.LoggingServiceInstallation, artifact.Name, ai);
				}
				else if (artifact.Name == "MonitoringService")
				{
					ws = PrepareServiceStatusQuery(appJsonHelper, customerName, installation, installation.MonitoringServiceInstallation, artifact.Name, ai);
				}
				else
				{
					// No info needed from any other artifact than Service_Monitor and Service_Logger
					retVal.Add(ai);
					continue;
				}

				// The status query uses the same per-artifact connection, and the reply is
				// converted to a ServiceControllerStatus.
				apiResponse = localApiConnectionManager.PostAction("ServiceStatus", ws);
				apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);
				ai.ServiceStatus = apiCollection.ToObject<ServiceControllerStatus>();

				retVal.Add(ai);
			}

			return retVal;
		}

		/// <summary>
		/// Fills in a missing installation entry or WindowsService before building the query.
		/// Server starts as "localhost" and the service name and path as null. When the artifact
		/// answered, all three come from its reported properties, and the path is cut to its
		/// directory, so "C:\Svc\Logger.exe" becomes "C:\Svc". An existing WindowsService is used
		/// as it stands.
		/// </summary>
		private static WindowsService PrepareServiceStatusQuery(AppJsonHelper appJsonHelper, string customerName, Installation installation, WindowsServiceInstallation serviceInstallation, string artifactName, ExtendedArtifactInformation ai)
		{
			if (serviceInstallation == null || serviceInstallation.WindowsService == null)
			{
				// Skicka med Server, Service, Konto och Path...
				string server = "localhost";
				string path = null;
				string serviceName = null;

				if (ai.IsAlive && ai.Information != null)
				{
					server = ai.Information.Properties["MachineName"];

					// Update the Installation (serviceName and installationPath)
					serviceName = ai.Information.Properties["ServiceName"];
					path = ai.Information.Properties["InstallationPath"];
					path = Path.GetDirectoryName(path);
				}

				// A new entry takes its ServiceAddress and AccountName from the database
				// installation.
				if (serviceInstallation == null)
				{
					serviceInstallation = new WindowsServiceInstallation()
					{
						ServiceAddress = installation.DatabaseInstallation.ServiceAddress,
						AccountName = installation.DatabaseInstallation.AccountName
					};
				}

				serviceInstallation.WindowsService = new WindowsService()
				{
					Server = server,
					ServiceName = serviceName,
					Path = path
				};

				// A non-answering artifact leaves the stored installation untouched; the default
				// values built above serve only this one query.
				if (ai.IsAlive && ai.Information != null)
				{
					if (artifactName == "LoggingService")
					{
						installation.LoggingServiceInstallation = serviceInstallation;
					}
					else if (artifactName == "MonitoringService")
					{
						installation.MonitoringServiceInstallation = serviceInstallation;
					}

					// The in-memory settings are updated first so that Save writes the new entry.
					appJsonHelper.UpdateInstallation(installation, customerName);
					appJsonHelper.Save();
				}
			}

			// The JSON round trip yields a separate WindowsService object, so clearing Account on
			// it does not change the entry kept in the installation.
			WindowsService query = JsonConvert.DeserializeObject<WindowsService>(JsonConvert.SerializeObject(serviceInstallation.WindowsService));
			query.Account = null;

			return query;
		}

		/// <summary>
		/// Makes two posts to the update service for the installation's database. Each is checked
		/// for an exception, which is rethrown as ArtifactInformationException carrying the error
		/// and items from the reply body. The first reply is appended to result, and the second
		/// reply's string value is imported as the artifact collection.
		/// </summary>
		internal static ArtifactCollection GetArtifactCollection(Installation installation, ApiConnectionManager apiConnectionManager, List<ExtendedArtifactInformation> result)
		{
			// Get one time only since it's the same for all artifacts!!!
			ApiResponse apiResponse = apiConnectionManager.PostAction("DatabaseAllInformations", installation.DatabaseInstallation.Database);
			// The body is read before the exception check because the thrown exception takes its
			// error and items from it.
			ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

			// See if were in trouble
			if (apiResponse.Exception != null)
			{
				// Anropet gick fel - snopp...
				throw new ArtifactInformationException(message: "Got an error from the Gallerel Update Service", innerException: apiResponse.Exception)
				{
					Error = apiCollection.Collection.Error,
					Items = apiCollection.Collection.Items
				};
			}

			result.AddRange(apiCollection.ToObject<List<ExtendedArtifactInformation>>());

			// Create the list and add all new paths...
			SystemParameter systemParameter = SystemParametersHelper.ProductArtifactsPath;
			systemParameter.Database = installation.DatabaseInstallation.Database;
			apiResponse = apiConnectionManager.PostAction("SystemParametersGet", systemParameter);
			apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

			// See if were in trouble
			if (apiResponse.Exception != null)
			{
				// Anropet gick fel - snopp...
				throw new ArtifactInformationException(message: "Got an error from the Gallerel Update Service", innerException: apiResponse.Exception)
				{
					Error = apiCollection.Collection.Error,
					Items = apiCollection.Collection.Items
				};
			}

			ArtifactCollection artifactCollection = new ArtifactCollection();

			artifactCollection.ImportArtifacts(apiCollection.ToObject<string>());
			return artifactCollection;
		}

		/// <summary>
		/// Artifact is always set. IsAlive becomes true only when the reply converts to non-null
		/// Information, and any exception while posting or converting leaves it false.
		/// </summary>
		public static ExtendedArtifactInformation GetArtifactInformation(ApiConnectionManager apiConnectionManager, Artifact artifact)
		{
			var retVal = new ExtendedArtifactInformation
			{
				Artifact = artifact
			};

			try
			{
				ApiResponse apiResponse = apiConnectionManager.PostAction("ArtifactInformationGet", artifact);
				ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

				retVal.Information = apiCollection.ToObject<Information>();

				if (retVal.Information != null)
				{
					retVal.IsAlive = true;
				}
			}
			catch
			{
				retVal.IsAlive = false;
			}

			return retVal;
		}

		/// <summary>
		/// Any exception during the post or conversion yields an empty Transfer instead of
		/// propagating.
		/// </summary>
		public static Transfer GetDiagnosticsDownload(ApiConnectionManager apiConnectionManager, Artifact artifact)
		{
			Transfer retVal;
			try
			{
				ApiResponse apiResponse = apiConnectionManager.PostAction("DiagnosticsDownloadGet", artifact);
				ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

				retVal = apiCollection.ToObject<Transfer>();
			}
			catch
			{
				retVal = new Transfer();
			}

			return retVal;
		}
	}
}
