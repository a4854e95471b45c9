using Gallerel.Libraries.Model.Config;
using System;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Thrown when a row that is a Part of another document is changed on its own; such a row is
    /// changed through its parent document.
    /// </summary>
    public partial class ArticlePartRowException : ArgumentException
    {
        public int? ArticleId { get; } 

        public ArticlePartRowException(string message) : base(message)
        {
        }

        public ArticlePartRowException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ArticlePartRowException() : base("The row is a part of another document; it is changed through that document, not on its own.")
        {
        }

        public static void ThrowIfPartRow(Article stored)
        {
            if (stored?.ParentId != null)
            {
                throw new ArticlePartRowException(stored);
            }
        }
    }
}
