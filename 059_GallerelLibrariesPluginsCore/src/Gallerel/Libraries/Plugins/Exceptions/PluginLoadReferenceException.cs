/*
 * A serializable exception type with no members of its own; each of its four constructors only
 * passes its arguments to the matching Exception constructor.
 */
using System.Runtime.Serialization;

namespace Gallerel.Libraries.Plugins.Exceptions
{
	[Serializable]
    public class PluginLoadReferenceException : Exception
    {
        public PluginLoadReferenceException()
        {
        }

        public PluginLoadReferenceException(string message)
            : base(message)
        {
        }

        public PluginLoadReferenceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Lets runtime serialization rebuild the exception from stored data.
        /// </summary>
        protected PluginLoadReferenceException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context)
        {
        }
    }
}
