using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
/// Copy model
/// </summary>
public class CopyValueModal : BaseModal
{
    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    /// <value>
    /// The label.
    /// </value>
    public string Label { get; set; }
    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public string Value { get; set; }

    /// <summary>
    /// Gets or sets the show filter.
    /// </summary>
    /// <value>
    /// The show filter.
    /// </value>
    public string ShowFilter { get; set; }
    /// <summary>
    /// Gets or sets the filter.
    /// </summary>
    /// <value>
    /// The filter.
    /// </value>
    public string Filter { get; set; }

    /// <summary>
    /// Gets or sets the show filter system.
    /// </summary>
    /// <value>
    /// The show filter system.
    /// </value>
    public string ShowFilterSystem { get; set; }
    /// <summary>
    /// Gets or sets the filter system.
    /// </summary>
    /// <value>
    /// The filter system.
    /// </value>
    public string FilterSystem { get; set; }

    /// <summary>
    /// Gets or sets the show filter service.
    /// </summary>
    /// <value>
    /// The show filter service.
    /// </value>
    public string ShowFilterService { get; set; }
    /// <summary>
    /// Gets or sets the filter service.
    /// </summary>
    /// <value>
    /// The filter service.
    /// </value>
    public string FilterService { get; set; }

    /// <summary>
    /// Gets or sets the show filter direction.
    /// </summary>
    /// <value>
    /// The show filter direction.
    /// </value>
    public string ShowFilterDirection { get; set; }
    /// <summary>
    /// Gets or sets the filter direction.
    /// </summary>
    /// <value>
    /// The filter direction.
    /// </value>
    public string FilterDirection { get; set; }

    /// <summary>
    /// Gets or sets the show filter type.
    /// </summary>
    /// <value>
    /// The show filter type.
    /// </value>
    public string ShowFilterType { get; set; }
    /// <summary>
    /// Gets or sets the filter type.
    /// </summary>
    /// <value>
    /// The filter type.
    /// </value>
    public string FilterType { get; set; }

    /// <summary>
    /// Gets or sets the show filter log agent.
    /// </summary>
    /// <value>
    /// The show filter log agent.
    /// </value>
    public string ShowFilterLogAgent { get; set; }
    /// <summary>
    /// Gets or sets the filter log agent.
    /// </summary>
    /// <value>
    /// The filter log agent.
    /// </value>
    public string FilterLogAgent { get; set; }

    /// <summary>
    /// Gets or sets the confirm modal identifier.
    /// </summary>
    /// <value>
    /// The confirm modal identifier.
    /// </value>
    public string ConfirmModalId2 { get; set; }

    /// <summary>
    /// Gets or sets the aria labelled by.
    /// </summary>
    /// <value>
    /// The aria labelled by.
    /// </value>
    public string AriaLabelledBy2 { get; set; }

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>
    /// The title.
    /// </value>
    public string Title2 { get; set; }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    /// <value>
    /// The text.
    /// </value>
    public string Text2 { get; set; }

    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    /// <value>
    /// The label.
    /// </value>
    public string Label2 { get; set; }
    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public string Value2 { get; set; }
}
