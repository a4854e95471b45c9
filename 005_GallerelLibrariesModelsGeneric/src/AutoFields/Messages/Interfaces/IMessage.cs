namespace Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces
{
    /// <summary>
    /// Interface holding all message classes
    /// </summary>
    public class IMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IMessage"/> class.
        /// </summary>
        public IMessage()
        {
        }
    }
}
