namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// <para>Describes the type of repository.</para>
    /// </summary>
    public enum RepositoryTypes
    {
        /// <summary>
        /// Integration object
        /// </summary>
        Integration = 1,

        /// <summary>
        /// Service object
        /// </summary>
        Service = 2,

        /// <summary>
        /// MessageType object
        /// </summary>
        MessageType = 4,

        /// <summary>
        /// EndPoint object
        /// </summary>
        EndPoint = 8,

        /// <summary>
        /// System object
        /// </summary>
        System = 16,

        /// <summary>
        /// Contract object
        /// </summary>
        Contract = 32,

        /// <summary>
        /// Business Process object
        /// </summary>
        BPM = 64,

        /// <summary>
        /// Domain object
        /// </summary>
        Domain = 128,

        /// <summary>
        /// Map object
        /// </summary>
        Map = 256,

        /// <summary>
        /// C4Diagram object
        /// </summary>
        C4Diagram = 512,
        Group = 1024,
        ConfidentialContent = 1025,
        TradingPartner = 1026,
        IntegrationType = 1027,
        DiagramSet = 1028,
        Metadata = 1029,
        TransportType = 1030,
        CustomField = 1031,
        File = 1032,
        Event = 1033,
        EventSource = 1034,
        Action = 1035,
        Menu = 1036,
        MessageFlowViews = 1037,
        Menus = 1038,
        Schedules = 1039,
        Contexts = 1040,
        C4DescriptionSets = 1041,
        Provider = 1042,
        Resource = 1043,
        Template = 1044,
        MonitorView = 1045,
        LogView = 1046,
        SLA = 1047,
        BusinessProcessMonitors = 1048
    }
}
