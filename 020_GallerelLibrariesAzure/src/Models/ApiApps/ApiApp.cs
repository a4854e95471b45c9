/*
 * Declares an API app resource that adds no members to its AzureResource base.
 */
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.ApiApps;

public class ApiApp : AzureResource
{
}
