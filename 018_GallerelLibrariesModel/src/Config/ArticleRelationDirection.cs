namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// The same relation read from each end.
    /// </summary>
    public enum ArticleRelationDirection : byte
    {
        /// <summary>
        /// A uses B.
        /// </summary>
        Uses = 0,
        
        /// <summary>
        /// B refereced by A.
        /// </summary>
        ReferencedBy = 1,
        Outgoing = Uses,
        Inbound = ReferencedBy,
        Incoming = ReferencedBy,
    }
}
