using System;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    /// <summary>
    /// Base for transformation errors, so callers can catch both stylesheet and message body
    /// failures with one handler.
    /// </summary>
    public class TransformMessageException : Exception
    {
        public TransformMessageException() { }

        public TransformMessageException(string message) : base(message) { }

        public TransformMessageException(string message, System.Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Raised when the stylesheet itself is at fault. LineNumber and LinePosition stay 0 unless the
    /// thrower sets them, since no constructor assigns them.
    /// </summary>
    public class TransformMessageStylesheetException : TransformMessageException
    {
        /// <summary>
        /// Line number of the error in the Stylesheet document
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// Line position of the error in the Stylesheet document
        /// </summary>
        public int LinePosition { get; set; }

        public TransformMessageStylesheetException() { }

        public TransformMessageStylesheetException(string message) : base(message) { }

        public TransformMessageStylesheetException(string message, System.Exception inner) : base(message, inner) { }
    }


    /// <summary>
    /// Raised when the message document is at fault, keeping it apart from stylesheet errors. Its
    /// position fields also default to 0.
    /// </summary>
    public class TransformMessageBodyException : TransformMessageException
    {
        /// <summary>
        /// Line number of the error in the Message document
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// Line position of the error in the Message document
        /// </summary>
        public int LinePosition { get; set; }

        public TransformMessageBodyException() { }

        public TransformMessageBodyException(string message) : base(message) { }

        public TransformMessageBodyException(string message, System.Exception inner) : base(message, inner) { }
    }
}
