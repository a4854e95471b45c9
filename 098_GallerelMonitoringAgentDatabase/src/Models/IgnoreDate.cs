/*
 * Wraps a single date kept as text, with no parsing.
 */
using System.Security.Policy;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class IgnoreDate
    {
        public string Date { get; set; }
    }
}
