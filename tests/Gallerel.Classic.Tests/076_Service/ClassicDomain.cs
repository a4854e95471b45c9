using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Gallerel.Classic.Tests.Service
{
    /// <summary>
    /// Runs T in its own AppDomain whose app.config holds the given appSettings and
    /// system.serviceModel, the way a classic agent reads its host kit.
    /// </summary>
    public static class ClassicDomain
    {
        /// <summary>
        /// The test assembly's binding redirects, so that a domain binds each older reference (Azure.Storage's
        /// System.Memory 4.0.2.0 beside Azure.Core's 4.0.5.0) to the one assembly of the folder, as the hosts' own
        /// .exe.config files do; without them Mono may bind the two to different images and a method whose
        /// signature holds a ReadOnlySpan is not found.
        /// </summary>
        public static readonly string BindingRedirects =
            XDocument.Load(typeof(ClassicDomain).Assembly.Location + ".config").Root?.Element("runtime")?.ToString() ?? "";

        public static string NewFolder() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        /// <param name="ownBinaries">The domain runs from the folder, holding links to the test binaries: Mono shares an assembly
        /// loaded from one path, with the references it bound, across domains, and the test domain binds System.Memory to the test
        /// host's own 4.0.1.2, so a domain that calls Azure.Core's ReadOnlySpan methods loads its assemblies from paths of its own.</param>
        public static T Create<T>(string folder, string settingsFile, string serviceModel = "", bool ownBinaries = false) where T : MarshalByRefObject
        {
            if (ownBinaries)
                LinkTestBinaries(folder);

            var config = Path.Combine(folder, "app.config");
            File.WriteAllText(config, $"<configuration><appSettings><add key=\"SettingsFile\" value=\"{settingsFile}\"/></appSettings>{serviceModel}{BindingRedirects}</configuration>");
            var domain = AppDomain.CreateDomain(folder, null, new AppDomainSetup
            {
                ApplicationBase = ownBinaries ? folder : AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = config
            });
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        /// <summary>The test binaries in the folder, as hard links where the file system allows, else copies; but the file named except.</summary>
        public static void LinkTestBinaries(string folder, string except = null)
        {
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                var target = Path.Combine(folder, Path.GetFileName(file));
                if (target != except && link(file, target) != 0)
                    File.Copy(file, target);
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int link(string oldPath, string newPath);
    }
}
