namespace Gallerel.Libraries.Model.Api.v2
{
    /// <summary>
    /// Holds result request status
    /// </summary>
    public class RequestStatus
    {
        /// <summary>
        /// False means the request failed, and Message carries the reason.
        /// </summary>
        public bool StatusOk { get; set; }

        public string Message { get; set; }
    }
}
