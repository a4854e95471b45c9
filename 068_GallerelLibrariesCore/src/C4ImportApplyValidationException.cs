using System;

namespace Gallerel.Libraries.Core;

// Thrown when a C4 import-apply request fails validation.
public class C4ImportApplyValidationException : Exception
{
    /// <summary>
    /// The message is passed unchanged to Exception, so Message returns it as given.
    /// </summary>
    public C4ImportApplyValidationException(string message)
        : base(message)
    {
    }
}
