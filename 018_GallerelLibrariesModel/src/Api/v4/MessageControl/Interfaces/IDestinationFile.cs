namespace Gallerel.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    /// <summary>
    /// Markup interface for File
    /// </summary>
    public interface IDestinationFile : IDestinationBase
    {
        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        string Path { get; set; }
    }
}
