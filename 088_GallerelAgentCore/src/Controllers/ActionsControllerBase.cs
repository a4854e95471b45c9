using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.Mustache;

namespace Gallerel.Agent.Core.Controllers;

/// <summary>
/// Base of the agents' actions controllers (019's generated ActionsControllerGenerated): lists the
/// agent's actions and reads the action templates embedded in the agent as
/// "{EntryAssembly}.Templates.{name}.html".
/// </summary>
public abstract class ActionsControllerBase : ControllerBase
{
    protected readonly ILogger _logger;

    protected ActionsControllerBase(ILogger logger)
    {
        _logger = logger;
    }

    [Route("actions")]
    [HttpGet]
    public ApiCollectionDto Get(string filter = "")
    {
        var collection = new CollectionDto() { Version = "1.0.0", Items = [] };
        foreach (var action in GetActions(filter))
        {
            collection.Items.Add(new ItemDto() { Data = action });
        }

        return new ApiCollectionDto() { Collection = collection };
    }

    /// <summary>
    /// The actions the agent offers for a category.
    /// </summary>
    protected abstract IEnumerable<ActionDto> GetActions(string categoryName = "");

    /// <summary>
    /// Joins the named templates into one entry; null when one of them is not embedded.
    /// </summary>
    protected TemplateDto GetTemplates(List<string> names)
    {
        var assembly = Assembly.GetEntryAssembly()!;
        var assemblyName = assembly.GetName().Name;
        var templateParts = "";
        foreach (var name in names)
        {
            using var stream = assembly.GetManifestResourceStream($"{assemblyName}.Templates.{name}.html");
            if (stream == null)
            {
                _logger.LogWarning("Template {name} is not embedded in {assembly}", name, assemblyName);
                return null!;
            }

            templateParts += new StreamReader(stream).ReadToEnd();
        }

        return new TemplateDto() { data = [templateParts] };
    }
}
