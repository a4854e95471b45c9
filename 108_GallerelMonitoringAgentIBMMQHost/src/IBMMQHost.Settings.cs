using Gallerel.MonitoringAgent.IBMMQ;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;

namespace Gallerel.MonitoringAgent.IBMMQHost
{
    /// <summary>
    /// The host's construction and its settings-file edit; Init (IBMMQHost.cs) reads the rest of
    /// the settings file.
    /// </summary>
    public partial class IBMMQHost
    {
        public IBMMQHost() : base("IBMMQ", typeof(ServiceApi), new ExtendedServiceSettings { DefaultCacheTime = 30d })
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the whole model, changes only Environment and writes the whole model back.
        /// </summary>
        public static void SetEnvironment(string environment)
        {
            var settingsModel = ServiceApi.ReadFromSettingsFileJson<SettingsModel>();
            settingsModel.Environment = environment;
            ServiceApi.WriteToSettingsFileJson(settingsModel);
        }
    }
}
