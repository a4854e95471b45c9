/*
 * Wraps a MonitorView as the single property of an API output object, passing the given instance
 * through unchanged.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Models.JsonConverterOutput
{
    public class Api_MonitorView
    {
        public MonitorView MonitorView { get; set; }

        public Api_MonitorView(MonitorView value)
        {
            MonitorView = value;
        }
    }
}
