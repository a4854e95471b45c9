/*
 * Enumerations for the kind of server and the type of Anypoint MQ API.
 */
#nullable enable

namespace Gallerel.Libraries.CloudHub.Model;

public enum ServerType
{
    Hybrid,
    CloudHub
}

public enum AnypointMqAPIType
{
    Admin,
    Stats,
    Api
}
