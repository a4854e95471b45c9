namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// The direction.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// The error value -2
        /// </summary>
        None = -2,
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// The Receive
        /// </summary>
        Receive,
        /// <summary>
        /// The Send
        /// </summary>
        Send,
        /// <summary>
        /// The receive first
        /// </summary>
        ReceiveFirst,
        /// <summary>
        /// The send last
        /// </summary>
        SendLast,
        /// <summary>
        /// The receive last
        /// </summary>
        ReceiveLast,
        /// <summary>
        /// The send first
        /// </summary>
        SendFirst,
        /// <summary>
        /// Used when there is no Source / Destintation
        /// </summary>
        All,
        /// <summary>
        /// The two way receive
        /// </summary>
        TwoWayReceive = 10,
        /// <summary>
        /// The two way send
        /// </summary>
        TwoWaySend = 11,
        ReceiveEqReceiveRaised = 12,
        SendEqSendRaised = 13,
        ReceiveSystem = 14,
        SendSystem = 15,
        BiDirectional = 16
    }
}
