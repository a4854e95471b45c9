/*
 * Carries one app setting; with no JsonProperty attribute, Newtonsoft.Json maps it by the property
 * name itself.
 */
namespace Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config
{
    public class ConfigProperties
    {
        public string APPINSIGHTS_INSTRUMENTATIONKEY { get; set; }
    }
}
