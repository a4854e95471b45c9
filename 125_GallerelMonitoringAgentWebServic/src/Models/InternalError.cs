namespace Gallerel.MonitoringAgent.WebServices.Models
{
    /// <summary>
    /// Internal errors class like wrong username or password for properties inside the solution aka. Not dynamic
    /// </summary>
    public class InternalError
    {
        /// <summary>
        /// Starts with no error and no message.
        /// </summary>
        public InternalError()
        {
            HasError = false;
        }

        public InternalError(bool hasError)
        {
            HasError = hasError;
        }

        public bool HasError { get; set; }

        public string Message { get; set; }
    }
}
