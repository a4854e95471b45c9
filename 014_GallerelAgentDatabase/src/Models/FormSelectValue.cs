/*
 * Holds one select option: stored value, display text, title and attributes.
 */
namespace Gallerel.Agent.Database.Models;

public class FormSelectValue
{
    public string Value { get; set; }

    public string DisplayValue { get; set; }

    public string Title { get; set; }

    public string Attributes { get; set; }
}
