/*
 * Base controller that serves GET actions by wrapping each action from the subclass's GetActions
 * into a collection response. It also offers a helper that joins HTML templates into one string.
 * The templates come from files on disk in debug mode, and otherwise from resources embedded in
 * the entry assembly. Subclasses implement GetActions and call GetTemplates. A missing embedded
 * resource makes the helper return null.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using System.Reflection;

namespace Gallerel.Libraries.Agent.Controllers;

public abstract class ActionsControllerBase : ControllerBase
{
    protected readonly ILogger _logger;

    public ActionsControllerBase(ILogger logger)
    {
        _logger = logger;
    }

    [Route("actions")]
    [HttpGet]
    public ApiCollectionDto Get(string filter = "")
    {
        // Version is fixed, and the filter query value is passed unchanged to GetActions as its
        // categoryName.
        var collection = new CollectionDto()
        {
            Version = "1.0.0",
            Items = []
        };

        var actions = GetActions(filter);

        foreach (var action in actions)
        {
            var item = new ItemDto()
            {
                Data = action,
            };

            collection.Items.Add(item);
        }

        return new ApiCollectionDto()
        {
            Collection = collection
        };
    }

    /// <summary>
    /// Return the actions that are available for the specific agent
    /// </summary>
    protected abstract IEnumerable<ActionDto> GetActions(string categoryName = "");

    /// <summary>
    /// Gets the templates for the agent
    /// </summary>
    protected TemplateDto GetTemplates(List<string> names, bool debug = false)
    {
        // Debug mode reads Templates\{name}.html relative to the process's current directory and
        // joins the files in list order. A missing file throws.
        if (debug)
        {
            var templateParts = "";
            foreach (var name in names)
            {
                templateParts += System.IO.File.ReadAllText($@"Templates\{name}.html");
            }

            var items1 = new List<object>() { templateParts };
            var templateDto1 = new TemplateDto() { data = items1 };

            return templateDto1;
        }

        var assembly = Assembly.GetEntryAssembly();
        string assemblyName = assembly.GetName().Name;
        _logger.LogTrace("GetEntryAssembly: {GetEntryAssembly}, GetExecutingAssembly: {GetExecutingAssembly}, GetCallingAssembly: {GetCallingAssembly}",
            assemblyName,
            Assembly.GetExecutingAssembly()?.GetName().Name,
            Assembly.GetCallingAssembly()?.GetName().Name);

        // Example: an entry assembly named Agent and the name list give the manifest resource name
        // Agent.Templates.list.html.
        List<string> resourceNames = names.Select(n => $"{assemblyName}.Templates.{n}.html").ToList();
        var templateDto = EmbeddedResourcesGetTemplates(resourceNames, assembly);

        return templateDto;
    }

    /// <summary>
    /// Joins the resources in order into one string, which becomes the single element of data. If
    /// any resource is missing, the whole result is null rather than a partial template.
    /// </summary>
    private TemplateDto EmbeddedResourcesGetTemplates(List<string> templateNames, Assembly assembly)
    {
        var templateParts = "";
        foreach (var templateName in templateNames)
        {
            _logger.LogTrace("Getting template {templateName} from {assembly}", templateName, assembly.FullName);
            using (var stream = GetStream(templateName, assembly))
            {
                if (stream == null)
                {
                    return null;
                }

                var reader = new StreamReader(stream);
                templateParts += reader.ReadToEnd();
            }
        }

        var templateDto = new TemplateDto()
        {
            data = new List<object>() { templateParts }
        };

        return templateDto;
    }

    private Stream GetStream(string resourceName, Assembly assembly)
    {
        try
        {
            // GetManifestResourceStream returns null when no resource has that name, and the
            // caller turns that into a null TemplateDto. Other failures are rethrown, wrapped with
            // the resource and assembly names.
            var stream = assembly.GetManifestResourceStream(resourceName);

            if (stream == null)
            {
            }
            else
                stream.Flush();

            return stream;
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to get resource with the name: '{resourceName}' from Assembly: '{assembly.GetName()}'", ex);
        }
    }
}
