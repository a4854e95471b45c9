/*
 * Models a monitored resource: its agent, category and source-system application, current and
 * previous status, error code and log text, plus tags, auto-healing rules, articles and custom
 * metadata. Several computed properties sit on top: Status exposes StatusCode as an int,
 * UsingExpectedState and ExpectedStatusCode apply the optional per-status overrides, and
 * UsingAutoHealing checks for a live auto-healing rule. These computed properties have empty
 * private setters, so assigning them does nothing and every read recomputes from the stored
 * fields.
 */
using System.Linq;

using Newtonsoft.Json;

using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class Resource : MonitorItem, IResource, ITaggable, ICustomMetaDataItem
{
    public List<Tag> Tags { get; set; }

    /// <summary>
    /// Overrides Name only to attach the required and 1024-character validation attributes; the
    /// value is still stored in the base MonitorItem property.
    /// </summary>
    [Required]
    [StringLength(1024)]
    public override string Name
    {
        get { return base.Name; }
        set { base.Name = value; }
    }

    public int? ResourceId { get; set; }

    public MonitorAgent MonitorAgent { get; set; }

    public Category Category { get; set; }

    /// <summary>
    /// Resource to Source System-link
    /// </summary>
    public Application Application { get; set; }

    /// <summary>
    /// Monitor Status Code on the Resource
    /// </summary>
    public MonitorStatusCode StatusCode { get; set; }

    /// <summary>
    /// Previous Monitor Status Code on the Resource. 
    /// </summary>
    public MonitorStatusCode PreviousStatusCode { get; set; }

    /// <summary>
    /// Error-code. Mainly used by external providers to set 'external state' on the Resource.
    /// </summary>
    public int ErrorCode { get; set; }

    /// <summary>
    /// Backwards compatibility - use StatusCode
    /// </summary>
    public int Status
    {
        get => (int)StatusCode;
        // Converts through the decimal string, so any integer is accepted: Enum.Parse maps a
        // numeric string to that value even when no named member matches it.
        set => StatusCode = (MonitorStatusCode)Enum.Parse(typeof(MonitorStatusCode), value.ToString());
    }

    /// <summary>
    /// Is the Resource is using a Expected Status code instead of the actual status code?
    /// </summary>
    public bool UsingExpectedState
    {
        get
        {
            // True as soon as any one of the four overrides is set, even when that override does
            // not apply to the current StatusCode.
            if (this.ExpectedOkStatusCode.HasValue ||
                this.ExpectedWarningStatusCode.HasValue ||
                this.ExpectedErrorStatusCode.HasValue ||
                this.ExpectedUnavailableStatusCode.HasValue)
                return true;

            return false;
        }

        private set { }
    }

    /// <summary>
    /// Get the monitor status of the resource, based on the assertion definition registered in the ExpectedXXXX properties.
    /// Example $Value$ is Statuscode with expected Values 7,8,9. StatusCode is stored in Resource.StatusCode field, e.g. value 8.
    /// Using the formula, Get method would the ExpectedStatusCode = MonitorStatusCode.OK from ExpectedOkStatusCode field.
    /// </summary>
    public MonitorStatusCode ExpectedStatusCode
    {
        // Each status is checked only against its own override; e.g. StatusCode WARNING with
        // ExpectedWarningStatusCode = OK yields OK, while StatusCode ERROR with only the warning
        // override set yields ERROR.
        get
        {
            // Check OK state
            if (this.StatusCode == MonitorStatusCode.OK)
            {
                if (this.ExpectedOkStatusCode.HasValue)
                    return this.ExpectedOkStatusCode.Value;
            }

            // Check Warning state
            if (this.StatusCode == MonitorStatusCode.WARNING)
            {
                if (this.ExpectedWarningStatusCode.HasValue)
                    return this.ExpectedWarningStatusCode.Value;
            }

            // check Error state
            if (this.StatusCode == MonitorStatusCode.ERROR)
            {
                if (this.ExpectedErrorStatusCode.HasValue)
                    return this.ExpectedErrorStatusCode.Value;
            }

            // Check Unavailable state
            if (this.StatusCode == MonitorStatusCode.UNAVAILABLE)
            {
                if (this.ExpectedUnavailableStatusCode.HasValue)
                    return this.ExpectedUnavailableStatusCode.Value;
            }

            // Reached when no override matches, including any StatusCode outside the four mapped
            // values.
            return this.StatusCode;
        }
        private set { }
    }

    public string LogText { get; set; }

    public MonitorStatusCode? ExpectedOkStatusCode { get; set; }

    public MonitorStatusCode? ExpectedWarningStatusCode { get; set; }

    public MonitorStatusCode? ExpectedErrorStatusCode { get; set; }

    public MonitorStatusCode? ExpectedUnavailableStatusCode { get; set; }

    public string ExpectedOkStatusCodeComment { get; set; }

    public string ExpectedWarningStatusCodeComment { get; set; }

    public string ExpectedErrorStatusCodeComment { get; set; }

    public string ExpectedUnavailableStatusCodeComment { get; set; }

    public List<AutoHealing> AutoHealings { get; set; }

    public bool UsingAutoHealing
    {
        get
        {
            // Counts only rules that are both active and not deleted; a null list and an empty
            // list both give false.
            if (this.AutoHealings != null)
                return this.AutoHealings.Any(ah => ah.IsActive && !ah.IsDeleted);

            return false;
        }
        private set { }
    }

    public List<Article> Articles { get; set; }

    public int ArticleCount { get; set; }

    public int? MonitorViewsCount { get; set; }

    public List<CustomMetaData> CustomMetaDatas { get; set; }

    /// <summary>
    /// Excluded from JSON, so Newtonsoft.Json neither writes nor reads it when the resource is
    /// serialized.
    /// </summary>
    [JsonIgnore]
    public bool IsActive { get; set; }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.Resource;
    }

    public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType()
    {
        return CustomMetaDataRepositoryTypes.Resources;
    }
}
