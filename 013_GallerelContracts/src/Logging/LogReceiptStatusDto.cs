namespace Gallerel.Contracts.Logging
{
    /// <summary>
    /// Status of a log receipt.
    /// </summary>
    public enum LogReceiptStatusDto
    {
        /// <summary>
        /// Ok is 0, so a receipt whose status is never set reads as Ok.
        /// </summary>
        Ok = 0,

        Error = 1
    }
}
