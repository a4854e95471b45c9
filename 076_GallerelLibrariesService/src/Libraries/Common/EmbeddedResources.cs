using System.IO;
using System.Reflection;

namespace Gallerel.Libraries.Common.Assemblies
{
    public static class EmbeddedResources
    {
        /// <summary>
        /// Reads a text resource embedded in the given assembly by its manifest name.
        /// </summary>
        public static string GetString(string resourceName, Assembly assembly)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException($"Resource '{resourceName}' is not in assembly '{assembly.GetName().Name}'");

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
