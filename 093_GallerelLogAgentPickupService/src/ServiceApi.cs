using System;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;

namespace Gallerel.LogAgent.PickupService
{
    /// <summary>
    /// The service API of the Pickup Service. The log agent starts no web host (its Core runs work items only), so
    /// the hosts use it for UpdateServiceSettingsFromModel alone.
    /// </summary>
    public class ServiceApi : ServiceApiBase
    {
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
        }

        public override ApiCollection Actions(string filter = "") => Response_NotImplemented();

        public override ApiCollection Configuration() => Response_NotImplemented();

        public override ApiCollection SaveConfiguration(string configuration) => Response_NotImplemented();

        /// <summary>
        /// Copies every source list, the environment and the debug switch from the settings file's model.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
        {
            var extendedSettings = (ExtendedServiceSettings)settings;

            extendedSettings.ActiveMQs = settingsModel.ActiveMQs;
            extendedSettings.AMQPs = settingsModel.AMQPs;
            extendedSettings.AnypointMQs = settingsModel.AnypointMQs;
            extendedSettings.BlobContainers = settingsModel.BlobContainers;
            extendedSettings.EventHubs = settingsModel.EventHubs;
            extendedSettings.Folders = settingsModel.Folders;
            extendedSettings.MSMQs = settingsModel.MSMQs;
            extendedSettings.PostgreSQLs = settingsModel.PostgreSQLs;
            extendedSettings.ServiceBusQueues = settingsModel.ServiceBusQueues;
            extendedSettings.SQLServers = settingsModel.SQLServers;

            extendedSettings.Environment = settingsModel.Environment;
            extendedSettings.EnableDebugOutput = settingsModel.Debug;
        }
    }
}
