using System;

namespace Gallerel.Service.UpdateService
{
    /// <summary>
    /// An update that failed and was rolled back (or tried to be).
    /// </summary>
    public class UpdateException : Exception
    {
        public UpdateException(string message) : base(message)
        {
        }

        public UpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
