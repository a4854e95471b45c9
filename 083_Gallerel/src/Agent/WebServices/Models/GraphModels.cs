namespace Gallerel.Agent.WebServices.Models;

/// <summary>
/// A resource to plot, as named in a graph request.
/// </summary>
public class SimpleResource
{
    public string Name { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public string? ApplicationName { get; set; }
}

/// <summary>
/// A graph request: chart type, the resources to plot and the time range.
/// </summary>
public class GraphAction
{
    public GraphType GraphType { get; set; }
    public List<SimpleResource> Resources { get; set; } = [];
    public GraphOptions? Options { get; set; }
}

public class GraphOptions
{
    public string? Name { get; set; }

    /// <summary>
    /// "past 15 min", "past hour", "past day", "past week" or "last".
    /// </summary>
    public string? TimeRange { get; set; }
}

public class GraphLineResponse
{
    public string? Name { get; set; }
    public GraphType GraphType => GraphType.Line;

    /// <summary>
    /// Unix times in milliseconds.
    /// </summary>
    public List<double> Labels { get; set; } = [];
    public List<LineDoubleDataSet> Datasets { get; set; } = [];
    public object? Options { get; set; }
}

/// <summary>
/// Lower-case names are the chart's dataset option keys.
/// </summary>
public class LineDoubleDataSet
{
    public List<double> data { get; set; } = [];
    public string? label { get; set; }
    public bool fill { get; set; }
    public float lineTension { get; set; }
    public int borderWidth { get; set; }
    public string? backgroundColor { get; set; }
    public string? borderColor { get; set; }
    public string? pointBorderColor { get; set; }
    public string? pointBackgroundColor { get; set; }
    public int pointRadius { get; set; }
}
