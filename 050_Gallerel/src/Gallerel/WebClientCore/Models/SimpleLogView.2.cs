/*
 * Lightweight log view summary holding an id, a name and a description.
 */
namespace Gallerel.WebClientCore.Models;

public class SimpleLogView
{
   public int LogViewId { get; set; }
   public string Name { get; set; } = null!;
   public string Description { get; set; } = null!;
}
