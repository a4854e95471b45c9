using System;
using System.IO;

namespace Gallerel.Classic.Tests.Service
{
    /// <summary>
    /// Runs T in its own AppDomain whose app.config holds the given appSettings and
    /// system.serviceModel, the way a classic agent reads its host kit.
    /// </summary>
    public static class ClassicDomain
    {
        public static string NewFolder() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public static T Create<T>(string folder, string settingsFile, string serviceModel = "") where T : MarshalByRefObject
        {
            var config = Path.Combine(folder, "app.config");
            File.WriteAllText(config, $"<configuration><appSettings><add key=\"SettingsFile\" value=\"{settingsFile}\"/></appSettings>{serviceModel}</configuration>");
            var domain = AppDomain.CreateDomain(folder, null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = config
            });
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }
    }
}
