/*
 * Standard Logic App site, adding nothing to the inherited SiteProperties.
 */
using Gallerel.Libraries.Azure.Models.AppServices.WebSites;

namespace Gallerel.Libraries.Azure.Models.LogicApps.Standard;

public class WebSite : SiteProperties
{
}
