using System.Reflection;

namespace Gallerel.Libraries.Common.Assemblies;

public static class EmbeddedResources
{
    /// <summary>
    /// Reads an embedded text resource by its full name; throws FileNotFoundException when absent.
    /// </summary>
    public static string GetString(string resourceName, Assembly assembly)
    {
        using var stream = assembly.GetManifestResourceStream(resourceName) ?? throw new FileNotFoundException($"Embedded resource not found: {resourceName}");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
