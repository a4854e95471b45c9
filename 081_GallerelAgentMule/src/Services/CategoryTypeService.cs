using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Mule.Services;

/// <summary>
/// Service responsible for managing category types used across the ESB agent system
/// Provides centralized access to category definitions with unique identifiers and names
/// </summary>
public class CategoryTypeService : ICategoryTypeService
{
    /// <summary>
    /// AI diagnostics category identifier for AI-based diagnostics and log analysis
    /// </summary>
    public CategoryDto AiDiagnostics = new CategoryDto { CategoryId = 100, Name = "AI Diagnostics", Description = "AI-based diagnostics and log analysis" };

    /// <summary>
    /// Server category identifier for server health and status monitoring
    /// </summary>
    public CategoryDto Server = new CategoryDto { CategoryId = 1, Name = "Server", Description = "" };

    /// <summary>
    /// Application category identifier for Application health and status monitoring
    /// </summary>
    public CategoryDto Application = new CategoryDto { CategoryId = 2, Name = "Application", Description = "" };

    /// <summary>
    /// Connector category identifier for Connector health and status monitoring
    /// </summary>
    public CategoryDto Connector = new CategoryDto { CategoryId = 3, Name = "Connector", Description = "" };

    /// <summary>
    /// Endpoint category identifier for Send/Receive ports monitoring.
    /// </summary>
    public CategoryDto EndPoint = new CategoryDto { CategoryId = 4, Name = "EndPoint", Description = "" };
    
    /// <summary>
    /// Flow category identifier for Flow health and status monitoring
    /// </summary>
    public CategoryDto Flow = new CategoryDto { CategoryId = 5, Name = "Flow", Description = "" };

    /// <summary>
    /// Mule Application category identifier for Mule Application health and status monitoring
    /// </summary>
    public CategoryDto Mule_Application = new CategoryDto { CategoryId = 6, Name = "Mule Application", Description = "" };

    /// <summary>
    /// Mule Server category identifier for Mule Server health and status monitoring
    /// </summary>
    public CategoryDto Mule_Server = new CategoryDto { CategoryId = 7, Name = "Mule Server", Description = "" };

    /// <summary>
    /// Mule CloudHub category identifier for Mule CloudHub health and status monitoring
    /// </summary>
    public CategoryDto Mule_CloudHub = new CategoryDto { CategoryId = 8, Name = "Mule Cloud Hub", Description = "" };

    /// <summary>
    /// Mule Flow category identifier for Mule Flow/Listener health and status monitoring
    /// </summary>
    public CategoryDto Mule_Flow = new CategoryDto { CategoryId = 9, Name = "Mule Flow", Description = "" };

    /// <summary>
    /// Returns all available category type definitions
    /// Provides access to the complete list of supported categories for filtering and identification purposes
    /// </summary>
    /// <returns>Enumerable collection of all defined category types</returns>
    public IEnumerable<CategoryDto> GetCategories()
    {
        // Return all defined category types as an enumerable collection
        return new List<CategoryDto> { AiDiagnostics, Server, Application, Connector, EndPoint, Flow, Mule_Application, Mule_Server, Mule_CloudHub, Mule_Flow };
    }
}
