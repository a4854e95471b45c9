using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Represents a ICategoryTypeService
/// </summary>
public interface ICategoryTypeService
{
    /// <summary>
    /// Gets the categories.
    /// </summary>
    /// <returns></returns>
    IEnumerable<CategoryDto> GetCategories();
}
