namespace Gallerel.WebClientCore.Models
{
	/// <summary>
	/// Base exception for transform operations.
	/// </summary>
	public class TransformMessageException : Exception
	{
		public TransformMessageException() { }

		/// <summary>
		/// Catching the base type handles both stylesheet and body failures in one place.
		/// </summary>
		public TransformMessageException(string message) : base(message) { }

		public TransformMessageException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// Exception raised when the transformation stylesheet (XSLT) or parameters are invalid.
	/// </summary>
	public class TransformMessageStylesheetException : TransformMessageException
	{
		/// <summary>
		/// Zero until a caller sets it; no constructor here fills it, so zero can mean the position
		/// was never recorded.
		/// </summary>
		public int LineNumber { get; set; }
		public int LinePosition { get; set; }

		public TransformMessageStylesheetException() { }

		public TransformMessageStylesheetException(string message) : base(message) { }

		public TransformMessageStylesheetException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// Exception raised when the message is invalid or malformed.
	/// </summary>
	public class TransformMessageBodyException : TransformMessageException
	{
		/// <summary>
		/// Zero until a caller sets it, as with the stylesheet exception; read zero as "position
		/// not known".
		/// </summary>
		public int LineNumber { get; set; }
		public int LinePosition { get; set; }

		public TransformMessageBodyException() { }

		public TransformMessageBodyException(string message) : base(message) { }

		public TransformMessageBodyException(string message, Exception inner) : base(message, inner) { }
	}
}
