/*
 * Makes the shared Category contract constructible here, so a caller can set its id, name and
 * description in one call.
 */
using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi;

public class CategoryType : Category
{
    public CategoryType() { }

    public CategoryType(int categoryId, string name, string description)
    {
        CategoryId = categoryId;
        Name = name;
        Description = description;
    }
}
