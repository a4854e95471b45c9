/*
 * Reads an embedded text resource, such as an XSLT template, from a given assembly and returns its
 * whole content as a string.
 */
using System.Reflection;

namespace Gallerel.Plugin.Alarm.EmailOptions.Assemblies
{
    internal class EmbeddedResources
    {
        // Method to get XSLT from embedded resources
        public static string GetXSLT(string xsltName, Assembly assembly)
        {
            using Stream stream = GetStream(xsltName, assembly);

            using var reader = new StreamReader(stream);

            return reader.ReadToEnd();
        }

        // Gets Stream from embedded resources.
        private static Stream GetStream(string resourceName, Assembly assembly)
        {
            try
            {
                // A resource name not found in the assembly gives null, so the Flush call throws
                // and the catch rethrows it with the name and assembly attached.
                Stream stream = assembly.GetManifestResourceStream(resourceName);
                stream.Flush();
                return stream;
            }
            catch (Exception error)
            {
                throw new Exception($"Failed to get Resource: '{resourceName}', from Assembly: '{assembly.GetName()}", error);
            }
        }
    }
}
