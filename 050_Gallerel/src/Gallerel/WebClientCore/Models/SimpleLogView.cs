/*
 * A log view reduced to its id, name and description.
 */
namespace Gallerel.WebClientCore.Models;

public class SimpleLogView
{
    public int LogViewId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
}
