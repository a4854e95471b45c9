/*
 * Supplies the service's API class to the shared service base and copies a loaded SettingsModel
 * into the running settings. The three API operations answer with a not-implemented response.
 * UpdateServiceSettingsFromModel writes through the existing settings object without replacing it,
 * so every holder of that object sees the new values.
 */
using System;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Service;

using Gallerel.Service.CloudLoggerService.Models.Settings;
using Gallerel.Service.CloudLoggerService.Models;

namespace Gallerel.Service.CloudLoggerService
{
    public class ServiceApi : ServiceApiBase
    {
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
        {

        }

        // The service starts no web host (its Core runs work items only), so nothing calls these.
        public override ApiCollection Actions(string filter = "") => Response_NotImplemented();

        public override ApiCollection Configuration() => Response_NotImplemented();

        public override ApiCollection SaveConfiguration(string configuration) => Response_NotImplemented();

        /// <summary>
        /// Each line uses an as cast, so settings of another type give null and the first
        /// assignment throws NullReferenceException. ActiveMQ and IBMMQs are assigned by reference,
        /// so when CheckQueueWorkItem clamps ActiveConsumers, the model's ActiveMQ object changes
        /// too. ServiceName is fixed whatever the model holds.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings _settings, SettingsModel settingsModel)
        {
            (_settings as ExtendedServiceSettings).EnableDebugOutput = settingsModel.Debug;
            (_settings as ExtendedServiceSettings).ConnectionString = settingsModel.ConnectionString;
            (_settings as ExtendedServiceSettings).ActiveMQ = settingsModel.ActiveMQ;
            (_settings as ExtendedServiceSettings).IBMMQs = settingsModel.IBMMQs;
            (_settings as ExtendedServiceSettings).LogAgentValueId = settingsModel.LogAgentValueId;
            (_settings as ExtendedServiceSettings).Customer = settingsModel.Customer;
            (_settings as ExtendedServiceSettings).Environment = settingsModel.Environment;
            (_settings as ExtendedServiceSettings).ServiceName = "Cloud Logger Service";
            (_settings as ExtendedServiceSettings).EndPointTypeId = settingsModel.EndPointTypeId;
            (_settings as ExtendedServiceSettings).OriginalMessageTypeName = settingsModel.OriginalMessageTypeName;
            (_settings as ExtendedServiceSettings).AdjustUnspecifiedLogDateTimeToUtc = settingsModel.AdjustUnspecifiedLogDateTimeToUtc;
        }

    }
}
