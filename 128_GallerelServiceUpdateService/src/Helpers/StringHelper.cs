using System;

namespace Gallerel.Service.UpdateService.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// A local path on another server as its administrative share: ("SRV1", "D:\Apps") gives \\SRV1\D$\Apps.
        /// </summary>
        public static string ConvertToNetworkPath(string server, string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.StartsWith(@"\\", StringComparison.Ordinal))
                return path;
            var colon = path.IndexOf(':');
            if (colon < 0)
                return $@"\\{server}\{path.TrimStart('\\')}";
            return $@"\\{server}\{path.Substring(0, colon)}${path.Substring(colon + 1)}";
        }
    }
}
