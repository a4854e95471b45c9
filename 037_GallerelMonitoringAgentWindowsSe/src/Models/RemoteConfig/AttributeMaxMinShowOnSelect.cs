/*
 * Builds a field attribute whose ngShow expression shows the field only when another field equals
 * a given value, and which marks the field as required.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.RemoteConfig;

public class AttributeMaxMinShowOnSelect : IAttribute
{
    #region Constructors

    public AttributeMaxMinShowOnSelect(string select, string selectValue)
    {
        // With select "Type" and selectValue "2" this yields "$data.Type == 2". Both parts are
        // concatenated without quoting.
        ngShow = "$data." + select + " == " + selectValue;

        required = true;
    }

    /// <summary>
    /// Chains to the first constructor, so ngShow and required are set before min and max.
    /// </summary>
    public AttributeMaxMinShowOnSelect(string select, string selectValue, int min, int max) : this(select,
        selectValue)
    {
        this.min = min;
        this.max = max;
    }

    #endregion

    #region Public Properties

    public string ngShow { get; set; }

    public int max { get; set; }

    public int min { get; set; }

    public bool required { get; set; }

    #endregion
}
