using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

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

        /// <summary>
        /// The named html templates joined in order into one template; null when one is not embedded.
        /// </summary>
        public static Template GetTemplates(List<string> resourceNames, Assembly assembly)
        {
            var text = "";
            foreach (var name in resourceNames)
            {
                if (assembly.GetManifestResourceInfo(name) == null)
                    return null;
                text += GetString(name, assembly);
            }

            return new Template { data = new List<object> { text } };
        }

        public static Template GetTemplate(string resourceName, Assembly assembly) =>
            GetTemplates(new List<string> { resourceName }, assembly);
    }
}
