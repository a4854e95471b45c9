/*
 * Reads a text resource embedded in a given assembly, such as the default XSLT stylesheet: GetXSLT
 * opens the manifest stream through GetStream and returns its whole content as one string,
 * disposing the stream afterwards.
 */
using System.Reflection;

namespace Gallerel.Plugin.Alarm.Email.Assemblies
{
    internal class EmbeddedResources
    {
        /// <summary>
        ///     Requires the caller to specify name + access to the
        ///     source assembly containing the embedded resource
        /// </summary>
        public static string GetXSLT(string xsltName, Assembly assembly)
        {
            using (var stream = GetStream(xsltName, assembly))
            {
                var reader = new StreamReader(stream);
                var xslt = reader.ReadToEnd();
                return xslt;
            }
        }

        private static Stream GetStream(string resourceName, Assembly assembly)
        {
            try
            {
                // A name not found in the assembly yields null, so the Flush call throws and the
                // catch wraps that error with the resource name.
                Stream s = assembly.GetManifestResourceStream(resourceName);
                s.Flush();
                return s;
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to get resource with name = '{resourceName}' from Assembly '{assembly.GetName()}", e);
            }
        }

    }
}
