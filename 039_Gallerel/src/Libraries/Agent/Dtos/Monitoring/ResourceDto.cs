/*
 * Reports one monitored resource's status, log text and error code, and ties the resource to an
 * application and a category by numeric id.
 */
using System;

namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

public class ResourceDto
{
    public required string Name { get; set; }
    public string Description { get; set; }
    public int CategoryId { get; set; }
    public int ApplicationId { get; set; }
    public required ResourceStatusCodeDto StatusCode { get; set; }
    public string LogText { get; set; }
    public int ErrorCode { get; set; }

    public override string ToString()
    {
        // The status is printed by its enum member name, so a value with no named member prints as
        // empty.
        return $"Name='{this.Name}', Description=='{this.Description}', ApplicationId=='{this.ApplicationId}', CategoryId=='{this.CategoryId}', StatusCode=='{Enum.GetName(typeof(ResourceStatusCodeDto), this.StatusCode)}', LogText=='{this.LogText}', ErrorCode=='{this.ErrorCode}'";
    }
}
