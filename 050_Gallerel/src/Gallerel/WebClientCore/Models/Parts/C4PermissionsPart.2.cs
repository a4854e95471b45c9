namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Defines which C4 architecture element types the current user may view and/or modify.
    /// </summary>
    public class C4PermissionsPart
    {
        /// <summary>
        /// Each element type carries a separate view flag and modify flag, so a partial can show an
        /// item read-only when only the view flag is set.
        /// </summary>
        public bool CanViewSystems { get; set; }
        public bool CanModifySystems { get; set; }

        public bool CanViewServices { get; set; }
        public bool CanModifyServices { get; set; }

        public bool CanViewDomains { get; set; }
        public bool CanModifyDomains { get; set; }

        /// <summary>
        /// Feature switches rather than per-user rights: they gate whether contract and BPM
        /// sections appear at all.
        /// </summary>
        public bool UseContracts { get; set; }
        public bool UseBpm { get; set; }

        public bool CanViewIntegrations { get; set; }
        public bool CanViewContracts { get; set; }
        public bool CanModifyContracts { get; set; }

        public bool CanViewMessageTypes { get; set; }
        public bool CanViewEndPoints { get; set; }

        public bool CanViewLandscape { get; set; }

        /// <summary>
        /// Viewing monitoring and executing monitoring actions are independent, so a user can see
        /// monitoring data without being allowed to act on it.
        /// </summary>
        public bool CanViewMonitoring { get; set; }
        public bool CanExecuteMonitoringActions { get; set; }

        /// <summary>
        /// When <c>true</c>, Mapify features are available to the user.
        /// </summary>
        public bool UseMapify { get; set; }

        // Fine-grained Modify* permissions; null when not set explicitly.
        public bool? CanModifyMessageTypes { get; set; }
        /// <summary>
        /// Nullable, so consumers must handle null separately from false.
        /// </summary>
        public bool? CanModifyDiagram { get; set; }
        public bool? CanModifyArticles { get; set; }
        public bool? CanModifyIntegrations { get; set; }

        // Creation/AI permissions; null when not set explicitly.
        public bool? CanCreateDiagram { get; set; }
        /// <summary>
        /// Nullable like the other creation flags; null means the value was never set.
        /// </summary>
        public bool? CanUseDiagramActions { get; set; }
        public bool? EnableC4AiAssistance { get; set; }
    }
}
