/*
 * Holds the name of one child folder. BlobContainerSettings keeps a list of these in
 * ExcludeChildFolders.
 */
namespace Gallerel.Agent.Azure.Settings.Storage
{
    public class ExcludeChildFolder
    {
        #region Properties

        public string Name { get; set; } = string.Empty;

        #endregion
    }
}
