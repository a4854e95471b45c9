using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the message type retention partial. JSManager and FormName default to empty
    /// strings rather than null.
    /// </summary>
    public class MessageTypeRetentionPart : BasePart
    {
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
        public string JSManager { get; set; } = string.Empty;
        public string FormName { get; set; } = string.Empty;
        /// <summary>Selects which live checkpoint block to render (Single, Resubmit, Rerun, EnvironmentResubmit, EnvironmentRerun). Retain consumers always pass Single.</summary>
        public string Form { get; set; } = "Single";
    }
}
