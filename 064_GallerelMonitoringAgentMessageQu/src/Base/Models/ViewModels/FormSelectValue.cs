/*
 * Holds one form select option: stored value, shown text, title and an attributes string.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;

public class FormSelectValue
{
    public string Value { get; set; }

    public string DisplayValue { get; set; }

    public string Title { get; set; }

    public string Attributes { get; set; }
}
