namespace Gallerel.Plugin.SearchField.Formula.FormulaParser;

/// <summary>
/// The formula text to parse.
/// </summary>
public class Source : ISource
{
    public Source(string body, string name = "Formula")
    {
        Body = body ?? string.Empty;
        Name = name;
    }

    public string Body { get; set; }

    public string Name { get; set; }
}
