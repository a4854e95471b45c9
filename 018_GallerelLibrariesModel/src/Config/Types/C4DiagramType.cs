namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines the type/level of a C4 diagram following the C4 model hierarchy.
    /// </summary>
    public enum C4DiagramType
    {
        /// <summary>System landscape diagram showing all systems in the organization.</summary>
        SystemLandscape = 0,

        /// <summary>Context diagram showing the system in scope and its relationships with users and other systems.</summary>
        Context = 1,

        /// <summary>Container diagram showing the high-level technology choices and how responsibilities are distributed.</summary>
        Container = 2,

        /// <summary>Component diagram showing how a container is made up of components.</summary>
        Component = 3,

        /// <summary>Dynamic diagram showing how elements collaborate at runtime.</summary>
        Dynamic = 4,

        /// <summary>Deployment diagram showing infrastructure elements and their relationships.</summary>
        Deployment = 5,
        Class = 6,
        C1Context = Context,
        C1_Context = Context,
        C4Context = Context,
        SystemContext = Context,
        System = Context,
        SystemDiagram = Context,
        C2Container = Container,
        C2_Container = Container,
        C4Container = Container,
        ContainerDiagram = Container,
        C3Component = Component,
        C4Component = Component,
        C4Code = Class,
        C4Deployment = Deployment,
        C4Dynamic = Dynamic,
        DynamicStep = Dynamic,
        Landscape = SystemLandscape,
        LandscapeDiagram = SystemLandscape,
        Enterprise = SystemLandscape,
        EnterpriseContext = SystemLandscape,
        Undefined = SystemLandscape,
        Custom = 7,
        DomainDiagram = 8,
        Exchange = 9,
        Flow = 10,
        IntegrationDiagram = 11,
        Legacy = 12,
        None = 13,
        View = 14,
        L2 = Container,
        L3 = Component,
        Application = 15,
        ComponentDiagram = Component,
        ContextDiagram = Context,
        Generic = 16,
        ServiceComponent = 17,
        DistributionItem = 18,
        SoftwareComponent = 19,
        C4ViewConfiguration = View
    }
}
