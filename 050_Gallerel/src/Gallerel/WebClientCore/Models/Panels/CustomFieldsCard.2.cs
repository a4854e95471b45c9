namespace Gallerel.WebClientCore.Models.Panels;

/// <summary>
/// Custom Fields card model
/// </summary>
public class CustomFieldsCard
{
    /// <summary>
    /// Gets or sets the panel ng show.
    /// </summary>
    /// <value>
    /// The panel ng show.
    /// </value>
    public string PanelNgShow { get; set; }

    private string jsManager;

    /// <summary>
    /// Gets or sets the custom fields.
    /// </summary>
    /// <value>
    /// The custom fields.
    /// </value>
    public string CustomFields { get; set; }

    /// <summary>
    /// Gets or sets the js manager.
    /// </summary>
    /// <value>
    /// The js manager.
    /// </value>
    public string JSManager
    {
        get
        {
            // When the permission object says not permitted, JSManager reads as null whatever was
            // stored. IsReadOnly then becomes true.
            if (this.PermittedCreateOrModify != null && this.PermittedCreateOrModify.NotPermitted)
            {
                return null;
            }

            return jsManager;
        }
        set
        {
            jsManager = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is read only.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    public bool IsReadOnly
    {
        get
        {
            // The card is read-only when no manager is available, whether it was never set or was
            // withheld by PermittedCreateOrModify.
            return string.IsNullOrWhiteSpace(JSManager);
        }
    }

    /// <summary>
    /// Gets or sets the permitted create or modify.
    /// </summary>
    /// <value>
    /// The permitted create or modify.
    /// </value>
    public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
}
