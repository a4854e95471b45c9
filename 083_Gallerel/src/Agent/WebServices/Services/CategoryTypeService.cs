using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.WebServices.Services;

/// <summary>
/// The categories this agent reports. The names are also the categories of the action templates
/// ("Web Service_Details.html", "Web Service - Certificate_Edit.html", ...).
/// </summary>
public class CategoryTypeService : ICategoryTypeService
{
    public readonly static CategoryDto WebService = new()
    {
        CategoryId = 1,
        Name = "Web Service",
        Description = "Web Services monitoring"
    };

    public readonly static CategoryDto Certificate = new()
    {
        CategoryId = 2,
        Name = "Web Service - Certificate",
        Description = "Certificates of the monitored Web Services"
    };

    public CategoryDto AiDiagnostics = new()
    {
        CategoryId = 100,
        Name = "AI Diagnostics",
        Description = "AI-based diagnostics and log analysis"
    };

    public IEnumerable<CategoryDto> GetCategories() => [AiDiagnostics, WebService, Certificate];
}
