/*
 * Shared card display settings; Icon defaults to empty and NgShowCardBody to the string "true".
 */
#nullable disable


namespace Gallerel.WebClientCore.Models.Cards.Contracts;

public abstract class BaseCard
{
  public string Title { get; set; }
  public string Icon { get; set; } = string.Empty;
  public string NgShow { get; set; }
  public string NgShowCardBody { get; set; } = "true";
}
