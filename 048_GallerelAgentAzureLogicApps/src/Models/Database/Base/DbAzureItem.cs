/*
 * Base for stored items that carry an Azure identifier of a chosen type, an Azure name and an
 * internal status. It inherits the created and changed audit fields, and builds a portal link from
 * the id.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Database.Base;
/// <summary>
/// Contains a generic AzureItem
/// </summary>
public abstract class DbAzureItem<IdType> : DbCreatedChangedItem
{
    /// <summary>
    /// Represents the Azure Item ID
    /// </summary> 
    public IdType AzureId { get; set; }

    /// <summary>
    /// Represents the Azure Item Name
    /// </summary>  
    public string AzureName { get; set; }

    /// <summary>
    /// Represents the internal 
    /// Status.
    /// </summary>
    public InternalStatus InternalStatus { get; set; }

    public string LinkToDetails
    {
        get
        {
            // Appends AzureId to the portal prefix as it stands, with no separator added; a null
            // id leaves only the prefix.
            string url = $"https://portal.azure.com/#resource{this.AzureId}";

            return url;
        }
    }
}
