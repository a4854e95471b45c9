#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Thrown when an Article cannot be saved because it carries one or more
	/// ContentParts that no longer belong to its Document Profile. The captured
	/// parts are exposed through <see cref="DanglingParts"/>.
	/// </summary>
	public class DanglingContentPartsException : Exception
	{
		/// <summary>
		/// Gets the list of ContentParts that would become orphaned by the Save.
		/// Empty for the legacy / programmatic constructors.
		/// </summary>
		public IReadOnlyList<DocumentProfileDanglingContentPart> DanglingParts { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DanglingContentPartsException"/> class
		/// with the captured dangling parts. The default <see cref="Exception.Message"/> is
		/// built from the parts list.
		/// </summary>
		/// <param name="danglingParts">The captured dangling parts (may be empty).</param>
		public DanglingContentPartsException(IReadOnlyList<DocumentProfileDanglingContentPart> danglingParts)
			: base(BuildMessage(danglingParts))
		{
			// A null list is stored as empty, so DanglingParts is never null.
			this.DanglingParts = danglingParts ?? Array.Empty<DocumentProfileDanglingContentPart>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DanglingContentPartsException"/> class
		/// WITHOUT a captured parts list.
		/// </summary>
		public DanglingContentPartsException()
			: this(Array.Empty<DocumentProfileDanglingContentPart>())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DanglingContentPartsException"/> class
		/// WITHOUT captured parts.
		/// </summary>
		/// <param name="message">The exception message.</param>
		public DanglingContentPartsException(string message)
			: base(message)
		{
			// Created from a message only, so there are no parts to report.
			this.DanglingParts = Array.Empty<DocumentProfileDanglingContentPart>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DanglingContentPartsException"/> class
		/// WITHOUT captured parts.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="innerException">The inner exception.</param>
		public DanglingContentPartsException(string message, Exception innerException)
			: base(message, innerException)
		{
			this.DanglingParts = Array.Empty<DocumentProfileDanglingContentPart>();
		}

		private static string BuildMessage(IReadOnlyList<DocumentProfileDanglingContentPart> danglingParts)
		{
			// The part names are joined with ", ". A null or empty list gives empty parentheses in
			// the message.
			string names = string.Join(", ", (danglingParts ?? Array.Empty<DocumentProfileDanglingContentPart>()).Select(p => p.PartName));
			return "The Article has content sections that no longer belong to its Document Profile (" + names + "). Delete or move each of them before saving.";
		}
	}
}

#nullable restore
