/*
 * Kinds of Azure API that a request can target, with None as the default value.
 */
namespace Gallerel.Libraries.Azure.Models;

public enum AzureApiType
{
    None,
    Managment,
    EventHubs,
    APPLICATIONINSIGHTS
}
