/*
 * Wraps a given MonitorView, unchanged, so output nests it under a MonitorView property.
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
