using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a Monitor View.
    /// </summary>
    [Serializable]
    public class MonitorView : MessageView
    {
        /// <summary>
        /// The Constructor
        /// </summary>
        public MonitorView()
        {
            // New views start active, unlike the type default of false.
            this.IsActive = true;
        }
        /// <summary>
        /// The Unique Id for the object
        /// </summary>
        public Int32? MonitorViewId
        {
            // MonitorViewId and MessageViewId share the base field, so setting one sets the other.
            get
            {
                return base.MessageViewId;
            }
            set
            {
                // Writes the base field, so any code reading MessageViewId sees the same value.
                base.MessageViewId = value;
            }
        }
        /// <summary>
        /// GetField or set the Alarms.
        /// </summary>
        /// <value>
        /// The Alarms.
        /// </value>
        public List<Alarm>? Alarms { get; set; }

        /// <summary>
        /// GetField or set the Resources.
        /// </summary>
        public List<Resource>? Resources { get; set; }
        /// <summary>
        /// GetField or set the Excluded Resources.
        /// </summary>
        public List<ResourceExcluded>? ExcludedResources { get; set; }

        /// <summary>
        /// GetField or set the Filtered Resources.
        /// </summary>
        public List<ResourcesInMonitorViews> FilteredResources { get; set; }

        /// <summary>
        /// GetField the Status Code.
        /// </summary>
        public MonitorStatusCode? StatusCode { get; set; }
        /// <summary>
        /// GetField the last Status Code change.
        /// </summary>
        public DateTime? LastStatusCodeChange { get; set; }



        /// <summary>
        /// GetField the unique id.
        /// </summary>
        /// <returns></returns>
        public override Int32? GetItemId()
        {
            // Null for a view that has not been stored yet.
            return this.MonitorViewId;
        }

        /// <summary>
        /// GetField the ConfigItemTypes
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // Identifies this item as a monitor view.
            return ConfigItemTypes.MonitorView;
        }
    }
    /// <summary>
    /// Compares Monitor Views by their unique id.
    /// </summary>
    public class MonitorViewComparer : IEqualityComparer<MonitorView>
    {

        /// <summary>
        /// Views count as equal only by id, so two unsaved views, both with a null id, are equal.
        /// </summary>
        public bool Equals(MonitorView? x, MonitorView? y)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;

            //Check whether the objects have equivalent identifier property.
            return x.MessageViewId == y.MessageViewId;
        }

        /// <summary>
        /// Hashes the id alone, in keeping with Equals; a null id gives the same hash for all
        /// unsaved views.
        /// </summary>
        public int GetHashCode(MonitorView obj)
        {
            return obj.MessageViewId.GetHashCode();
        }
    }
}
