namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines which type of repository entity a C4 diagram node represents.
    /// Used by LinkSourceResolver to locate the source for INFERRED hyperlinks.
    /// </summary>
    public enum C4NodeEntityType
    {
        /// <summary>No repository entity binding — node is purely visual.</summary>
        None = 0,

        /// <summary>Node represents a repository System (scope via SystemIds).</summary>
        System = 1,

        /// <summary>Node represents a repository Service (scope via ServiceIds).</summary>
        Service = 2,

        /// <summary>Node represents a repository Integration (scope via IntegrationIds).</summary>
        Integration = 3,

        /// <summary>Node represents a repository Contract (scope via ContractIds).</summary>
        Contract = 4,

        /// <summary>Node represents a repository MessageType (scope via MessageTypeIds).</summary>
        MessageType = 5,
        EndPoint = 6,
        NoEntityType = 7,
        Unknown = None,
        Unspecified = None,
        Microservice = Service,
        Application = 8,
        AppGroup = 9,
        Channel = 10,
        Container = 11,
        Component = 12,
        Person = 13,
        Custom = 14,
        ExternalActor = 15,
        ServiceSystem = 16,
        TransportContract = 17,
        Resource = 18,
        C4NodeNotSpecified = None,
        Unresolved = 19,
        SoftwareSystem = System
    }
}
