/*
 * Carries a named alarm stylesheet; the transformation helper uses XSLT when it is non-empty,
 * otherwise Liquid.
 */
namespace Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models
{
    public class LightStylesheet
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string XSLT { get; set; }
        public string Liquid { get; set; }
    }
}
