using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a Resource to be monitored.
    /// </summary>
    [Serializable]
    public class Resource : MonitorItem, IResource
    {

        /// <summary>
        /// Resource name
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [StringLength(1024)]
        public override String Name
        {
            // Overridden only to add the Required and StringLength(1024) checks; the value stays
            // in the base class.
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// The Unique Id of the Resource
        /// </summary>
        public Int32? ResourceId { get; set; }

        /// <summary>
        /// The Unique Id of the Parent MonitorAgent
        /// </summary>
        public MonitorAgent MonitorAgent { get; set; }
        /// <summary>
        /// The Unique Id of the Category to which Resource belongs.
        /// </summary>
        public Category? Category { get; set; }
        /// <summary>
        /// The Unique Id of the Application to which Resource belongs.
        /// </summary>
        public Application? Application { get; set; }


        /// <summary>
        /// GetField or set the StatusCode.
        /// </summary>
        /// <value>
        /// The StatusCode.
        /// </value>
        public MonitorStatusCode StatusCode { get; set; }

        /// <summary>
        /// GetField or set the PreviousStatusCode.
        /// </summary>
        /// <value>
        /// The PreviousStatusCode.
        /// </value>
        public MonitorStatusCode PreviousStatusCode { get; set; }
        /// <summary>
        /// GetField or set the ErrorCode.
        /// </summary>
        /// <value>
        /// The ErrorCode.
        /// </value>
        public int ErrorCode { get; set; }


        /// <summary>
        /// GetField or set the Status (uses StatusCode).
        /// </summary>
        public int Status
        {
            // Integer view of StatusCode for callers that work with plain numbers.
            get
            {
                // Gives the enum's underlying value.
                return (int)this.StatusCode;
            }
            set
            {
                // Going through the number's text means a value with no matching member still
                // parses and is stored unchecked, with no exception.
                this.StatusCode = (MonitorStatusCode)Enum.Parse(typeof(MonitorStatusCode), value.ToString());
            }
        }
        /// <summary>
        /// GetField the UsingExpectedState.
        /// </summary>
        public bool UsingExpectedState
        {
            // True if any of the four expected-state overrides is set.
            get
            {
                if (this.ExpectedOkStatusCode.HasValue || this.ExpectedWarningStatusCode.HasValue || this.ExpectedErrorStatusCode.HasValue || this.ExpectedUnavailableStatusCode.HasValue)
                    return true;
                return false;
            }
            // Empty setter so serializers can write the property; the value is always computed.
            private set
            {
            }
        }
        /// <summary>
        /// GetField the ExpectedStatusCode.
        /// </summary>
        public MonitorStatusCode ExpectedStatusCode
        {
            // Maps the current status through its matching override, for example ERROR with
            // ExpectedErrorStatusCode = OK gives OK.
            get
            {
                if (StatusCode == MonitorStatusCode.OK)
                {
                    if (this.ExpectedOkStatusCode.HasValue)
                        return this.ExpectedOkStatusCode.Value;
                }
                if (StatusCode == MonitorStatusCode.WARNING)
                {
                    if (this.ExpectedWarningStatusCode.HasValue)
                        return this.ExpectedWarningStatusCode.Value;
                }
                if (StatusCode == MonitorStatusCode.ERROR)
                {
                    if (this.ExpectedErrorStatusCode.HasValue)
                        return this.ExpectedErrorStatusCode.Value;
                }
                if (StatusCode == MonitorStatusCode.UNAVAILABLE)
                {
                    if (this.ExpectedUnavailableStatusCode.HasValue)
                        return this.ExpectedUnavailableStatusCode.Value;
                }
                // With no override for the current status, the real status is returned as it is.
                return this.StatusCode;
            }
            // Empty setter; any value written here is discarded.
            private set
            {
            }
        }

        /// <summary>
        /// GetField or set the LogText.
        /// </summary>
        public String LogText { get; set; }



        /// <summary>
        /// GetField or set the ExpectedOkStatusCode.
        /// </summary>
        public MonitorStatusCode? ExpectedOkStatusCode { get; set; }
        /// <summary>
        /// GetField or set the ExpectedWarningStatusCode.
        /// </summary>
        public MonitorStatusCode? ExpectedWarningStatusCode { get; set; }
        /// <summary>
        /// GetField or set the ExpectedErrorStatusCode.
        /// </summary>
        public MonitorStatusCode? ExpectedErrorStatusCode { get; set; }
        /// <summary>
        /// GetField or set the ExpectedUnavailableStatusCode.
        /// </summary>
        public MonitorStatusCode? ExpectedUnavailableStatusCode { get; set; }
        /// <summary>
        /// GetField or set the ExpectedOkStatusCodeComment.
        /// </summary>
        public String ExpectedOkStatusCodeComment { get; set; }
        /// <summary>
        /// GetField or set the ExpectedWarningStatusCodeComment.
        /// </summary>
        public String ExpectedWarningStatusCodeComment { get; set; }
        /// <summary>
        /// GetField or set the ExpectedErrorStatusCodeComment.
        /// </summary>
        public String ExpectedErrorStatusCodeComment { get; set; }
        /// <summary>
        /// GetField or set the ExpectedUnavailableStatusCodeComment.
        /// </summary>
        public String ExpectedUnavailableStatusCodeComment { get; set; }

        /// <summary>
        /// GetField or set the Auto Healings.
        /// </summary>
        public List<AutoHealing> AutoHealings { get; set; }

        /// <summary>
        /// GetField if any active Auto Healing is used.
        /// </summary>
        public bool UsingAutoHealing
        {
            // A null list counts as not using auto healing.
            get
            {
                // Only healings that are active and not deleted count.
                if (this.AutoHealings != null)
                    return this.AutoHealings.Any(ah => ah.IsActive == true && ah.IsDeleted == false);
                return false;
            }
            // Empty setter so serializers can write the property; the value is always computed.
            private set
            {
            }
        }

        /// <summary>
        /// GetField or set Articles.
        /// </summary>
        public List<Article> Articles { get; set; }

        /// <summary>
        /// GetField or set ArticleCount.
        /// </summary>
        public int ArticleCount { get; set; }

        /// <summary>
        /// GetField or set MonitorViewsCount.
        /// </summary>
        public int? MonitorViewsCount { get; set; }


        /// <summary>
        /// GetField or set CustomMetaDatas
        /// </summary>
        public List<CustomMetaData> CustomMetaDatas { get; set; }

        /// <summary>
        /// GetField or set the IsActive.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsActive { get; set; }

        /// <summary>
        /// GetField the ConfigItemTypes
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // Identifies this item as a resource.
            return ConfigItemTypes.Resource;
        }

        /// <summary>
        /// GetField the CustomMetaDataRepositoryTypes
        /// </summary>
        /// <returns></returns>
        public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType()
        {
            // Custom metadata for resources is kept in the Resources repository.
            return CustomMetaDataRepositoryTypes.Resources;
        }
    }
    /// <summary>
    /// Compares Resources by their name, description, log text, status code and error code.
    /// </summary>
    public class ResourceDataComparer : IEqualityComparer<Resource>
    {

        /// <summary>
        /// Compares content rather than identity, so the same resource read twice counts as equal
        /// when its reported data is unchanged.
        /// </summary>
        public bool Equals(Resource x, Resource y)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;

            // Ordinal comparison; Name is compared without null coalescing, and two
            // null names compare equal.
            if (String.CompareOrdinal(x.Name, y.Name) != 0)
                return false;

            // Null and empty text count as the same for Description and LogText.
            if (String.CompareOrdinal(x.Description ?? "", y.Description ?? "") != 0)
                return false;

            if (String.CompareOrdinal(x.LogText ?? "", y.LogText ?? "") != 0)
                return false;

            // PreviousStatusCode and the expected-state fields are left out of the comparison.
            if (x.StatusCode != y.StatusCode)
                return false;


            if (x.ErrorCode != y.ErrorCode)
                return false;

            return true;
        }

        public int GetHashCode(Resource obj)
        {
            // Built from the same fields as Equals so equal resources hash alike; joining with no
            // separator lets different splits hash alike, which is allowed.
            var _valueToHash = String.Join("", new[] { obj.Name, obj.Description ?? "", obj.LogText ?? "", obj.StatusCode.ToString(), obj.ErrorCode.ToString() });
            // String hashes are randomized per process, so this value must not be stored or
            // shared.
            return _valueToHash.GetHashCode();
        }
    }
}
