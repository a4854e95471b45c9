/*
 * Error title and message. The title is "Error" unless set.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels;

public class ActionError
{
    public string Title { get; set; } = "Error";
    public string Message { get; set; } = string.Empty;
}
