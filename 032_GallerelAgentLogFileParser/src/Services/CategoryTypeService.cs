/*
 * Supplies a fixed list of three monitoring categories, each a preset CategoryDto carrying an id,
 * a name and a description.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.LogFileParser.Services;
public class CategoryTypeService : ICategoryTypeService
{
    public readonly static CategoryDto LogFileEvent = new()
    {
        CategoryId = 10,
        Name = "Log File Events",
        Description = "Correlated events monitoring"
    };

    public readonly static CategoryDto ContentFile = new()
    {
        CategoryId = 11,
        Name = "Content File",
        Description = "Content matching monitoring"
    };

    /// <summary>
    /// Unlike the two static categories, this one is an instance field, so each service instance
    /// holds its own object.
    /// </summary>
    public CategoryDto AiDiagnostics = new()
    {
        CategoryId = 100,
        Name = "AI Diagnostics",
        Description = "AI-based diagnostics and log analysis"
    };

    public IEnumerable<CategoryDto> GetCategories()
    {
        // Each call builds a new collection, but the DTO objects inside it are shared; AI
        // diagnostics comes first.
        return
        [
            AiDiagnostics,
            LogFileEvent,
            ContentFile
        ];
    }
}
