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
    }
}
