/*
 * Holds one category and action pair parsed from a template file name.
 */
namespace Gallerel.SourceGenerator.ActionControllerBase.ActionController;

public class CategoriesAndActions
{ 
    public string Category { get; set; }
    public string Actions { get; set; }
}
