namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// <para>Provides a list of constant names of available repositories.</para>
    /// </summary>
    public static class RepositoryNames
    {
        /// <summary>
        /// Integrations repository
        /// </summary>
        public const string Integrations = "Integrations";

        /// <summary>
        /// Services repository
        /// </summary>
        public const string Services = "Services";

        /// <summary>
        /// Contracts repository
        /// </summary>
        public const string Contracts = "Contracts";

        /// <summary>
        /// MessageTypes repository
        /// </summary>
        public const string MessageType = "MessageType";

        /// <summary>
        /// EndPoints repository
        /// </summary>
        public const string EndPoint = "EndPoint";

        /// <summary>
        /// Systems repository
        /// </summary>
        public const string Systems = "Systems";
    }
}
