/*
 * Fixed category numbers: 1 for web service resources, 2 for certificate resources.
 */
namespace Gallerel.MonitoringAgent.WebServices.Models;

public static class WebServicesCategories
{
    public static int WebService => 1;
    public static int Certificate => 2;
}
