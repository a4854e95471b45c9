/*
 * Holds a count for one status code, which may be null.
 */
namespace Gallerel.Libraries.Model.Config
{
  public class MonitorStatusCount
  {
    public MonitorStatusCount() { }
    public MonitorStatusCode? StatusCode { get; set; }
    public int Count { get; set; }
  }
}
