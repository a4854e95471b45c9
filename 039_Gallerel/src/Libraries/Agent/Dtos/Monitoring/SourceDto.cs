/*
 * Describes an agent source: its environment, server and version, which optional extensions it
 * has, and its lists of applications, categories and resources, each of which starts empty.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

public class SourceDto
{
    public required string Environment { get; set; }
    public required string Server { get; set; }
    public required string Version { get; set; }
    public string AgentType { get; set; }
    public SourceDtoExtensions Extensions { get; set; }
    public List<ApplicationDto> Applications { get; set; } = new List<ApplicationDto>();
    public List<CategoryDto> Categories { get; set; } = new List<CategoryDto>();
    public List<ResourceDto> Resources { get; set; } = new List<ResourceDto>();

    public override string ToString()
    {
        string extensions = "Extensions=[";

        // Extensions is tested flag by flag, so both entries can appear together.
        if (Extensions.HasFlag(SourceDtoExtensions.Metrics))
        {
            extensions += "Metrics=Yes, ";
        }

        if (Extensions.HasFlag(SourceDtoExtensions.DynamicValues))
        {
            extensions += "DynamicValues=Yes, ";
        }

        // Each entry keeps its trailing comma, so with both flags the text is
        // 'Extensions=[Metrics=Yes, DynamicValues=Yes, ]' and with neither it is 'Extensions=[]'.
        extensions += "]"; // Close brackets

        return $"Source information Agent Type='{AgentType}', Server='{Server}', Environment='{Environment}', Version='{Version}', {extensions}";
    }
}
