using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Artifacts
{

    /// <summary>
    /// The Artifact Type.
    /// </summary>
    [Serializable]
    public enum ArtifactType
    {
        /// <summary>
        /// Art.Type Windows Service.
        /// </summary>
        WindowsService,

        /// <summary>
        /// Art.Type. WebApplication.
        /// </summary>
        WebApplication,
        
        /// <summary>
        /// Art.Type. Database.
        /// </summary>
        Database
    }
}
