using System;

namespace Gallerel.Libraries.Model.Config.Permissions
{
    /// <summary>
    /// Exception is thrown when special Permissions Item is missing.
    /// </summary>
    public class PermissionMissingObjectIdException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionMissingObjectIdException"/> class.
        /// </summary>
        public PermissionMissingObjectIdException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionMissingObjectIdException"/> class with a specified error message.
        /// </summary>
        public PermissionMissingObjectIdException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionMissingObjectIdException"/> class with a specified error message and inner exception type.
        /// </summary>
        public PermissionMissingObjectIdException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
