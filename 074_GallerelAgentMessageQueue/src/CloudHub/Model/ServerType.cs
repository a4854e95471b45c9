namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    /// <summary>
    /// Newtonsoft writes enums as numbers by default, so reordering these members changes the
    /// serialized values.
    /// </summary>
    public enum ServerType
    {
        /// <summary>
        /// CloudHub
        /// </summary>
        CLOUDHUB,

        /// <summary>
        /// Runtime Fabric (on premise or cloud)
        /// </summary>
        RTF,

        /// <summary>
        /// Any Other type of runtime
        /// </summary>
        OTHER
    }
}
