/*
 * Holds one template's category, action and metadata; the helper groups these by Actions for GET
 * endpoints and by Category for action lists.
 */
namespace Gallerel.SourceGenerators.ActionControllerBase.SourceGenerationHelpers.Dynamic
{
    public class CategoriesAndActions
    {
        public CategoriesAndActions(string category, string actions, ActionMetadata metaData)
        {
            Category = category;
            Actions = actions;
            MetaData = metaData;
        }

        public string Category { get; set; }
        public string Actions { get; set; }
        public ActionMetadata? MetaData { get; set; }
    }
}
