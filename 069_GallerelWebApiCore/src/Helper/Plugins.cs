using System.Reflection;

namespace Gallerel.Libraries.Common.Assemblies;

/// <summary>A plugin file, or a plugin type in it, that could not be loaded or created.</summary>
public class PluginLoadingError
{
    public string Filename { get; set; }
    public string Instance { get; set; }
    public Exception Exception { get; set; }
}

/// <summary>
/// Loads the plugin DLLs of a folder and creates one instance of every public, non-abstract type in
/// them that implements T and has a parameterless constructor.
/// </summary>
public static class Plugins
{
    public static List<T> GetPlugins<T>(string folder, string searchPattern = "*.dll")
    {
        var plugins = GetPluginsSafe<T>(folder, out var errors, searchPattern);
        if (errors.Count > 0)
        {
            throw new InvalidOperationException($"Could not load plugin \"{errors[0].Instance}\" from file \"{errors[0].Filename}\".", errors[0].Exception);
        }

        return plugins;
    }

    /// <summary>Like GetPlugins, but a file or type that fails is listed in notLoaded and skipped.</summary>
    public static List<T> GetPluginsSafe<T>(string folder, out List<PluginLoadingError> notLoaded, string searchPattern = "*.dll")
    {
        var plugins = new List<T>();
        notLoaded = new List<PluginLoadingError>();
        if (!Directory.Exists(folder))
        {
            return plugins;
        }

        foreach (var file in Directory.GetFiles(folder, searchPattern))
        {
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(file).GetExportedTypes();
            }
            catch (Exception ex)
            {
                notLoaded.Add(new PluginLoadingError { Filename = file, Instance = Path.GetFileNameWithoutExtension(file), Exception = ex });
                continue;
            }

            foreach (var type in types.Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null))
            {
                try
                {
                    plugins.Add((T)Activator.CreateInstance(type)!);
                }
                catch (Exception ex)
                {
                    notLoaded.Add(new PluginLoadingError { Filename = file, Instance = type.FullName, Exception = ex });
                }
            }
        }

        return plugins;
    }
}
