/*
 * Resolves the folder for the agent's JSON storage files: a LogicApps directory next to the entry
 * assembly, created on first use.
 */
using System.IO;
using System.Reflection;

namespace Gallerel.Agent.LogicApps.DAL
{
    public class StorageBase
    {
        private static string _basePath;

        public static string BasePath
        {
            get
            {
                // The path is cached in a static after the first call, and an empty or whitespace
                // value is computed again.
                if (string.IsNullOrWhiteSpace(_basePath))
                {
                    _basePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                }

                return _basePath;
            }
        }

        public static string GetFilePath(string fileName)
        {
            // Callers get a path whose directory exists, though the file itself may not exist yet.
            var directory = Path.Combine(BasePath, _storageDirectory);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return Path.Combine(directory, fileName);
        }

        private static string _storageDirectory = "LogicApps";
    }
}
