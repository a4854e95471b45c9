using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.PickupService.Services;

/// <summary>
/// Service to handle category
/// </summary>
public class CategoryTypeService : ICategoryTypeService
{
    /// <summary>
    /// Gets Agent Configuration Category
    /// </summary>
    public static readonly CategoryDto AgentConfiguration = new()
    {
        CategoryId = 1,
        Name = "Agent Configuration",
        Description = "Configuration details about agent"
    };

    /// <summary>
    /// Gets AI Diagnostics Category
    /// </summary>
    public CategoryDto AiDiagnostics { get; } = new()
    {
        CategoryId = 100,
        Name = "AI Diagnostics",
        Description = "AI-based diagnostics and log analysis"
    };

    /// <summary>
    /// Get all categories
    /// </summary>
    public IEnumerable<CategoryDto> GetCategories()
        => [AgentConfiguration, AiDiagnostics];
}
