using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents an endpoint, a configuration where we store messages for search and transport
    /// </summary>
    [Serializable()]
    public class EndPoint : RepositoryItem
    {
        #region Constructor(s)
        /// <summary>
        /// New endpoints start active; the flag lives on the base class and would otherwise default
        /// to false.
        /// </summary>
        public EndPoint()
        {
            this.IsActive = true;
        }
        #endregion

        #region Properties	

        /// <summary>
        /// Property must be overrun to set specific required and stringlength to fit the detail table structure
        /// </summary>
        /// <value>The name.</value>
        [global::System.ComponentModel.DataAnnotations.Required]
        [global::System.ComponentModel.DataAnnotations.StringLength(1024)]
        public override string Name { get => base.Name; set => base.Name = value; }

        /// <summary>
        /// Null means the endpoint is not stored yet. Zero marks a system endpoint, see
        /// IsSystemProperty.
        /// </summary>
        public int? EndPointId { get; set; }

        /// <summary>
        /// The 4000 limit has to match the width of the storage column.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.StringLength(4000)]
        public string URI { get; set; }

        [global::System.ComponentModel.DataAnnotations.StringLength(4000)]
        public string DynamicURI { get; set; }

        /// <summary>
        /// Gets or sets the log text.
        /// </summary>
        /// <value>The log text.</value>
        public string LogText { get; set; }

        /// <summary>
        /// Gets or sets the type of the direction.
        /// </summary>
        /// <value>The type of the direction.</value>
        public Direction DirectionId { get; set; }

        /// <summary>
        /// Gets or sets the type of the end point.
        /// </summary>
        /// <value>The type of the end point.</value>
        public EndPointType EndPointType { get; set; }

        /// <summary>
        /// Gets or sets the Log Agent.
        /// </summary>
        /// <value>The log agent.</value>
        public LogAgent LogAgent { get; set; }

        /// <summary>
        /// Gets or sets the services.
        /// </summary>
        /// <value>The services.</value>
        public IList<Service> Services { get; set; }

        /// <summary>
        /// The systems of the end point's services, once each (the integration page's overview lists them).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, global::System.Text.Json.Serialization.JsonIgnore]
        public List<System> Systems => (Services ?? new List<Service>()).Where(s => s?.System != null).Select(s => s.System).GroupBy(s => s.SystemId).Select(g => g.First()).ToList();

        /// <summary>
        /// Gets or sets the default type of the message.
        /// </summary>
        /// <value>The type of the default message.</value>
        public MessageType DefaultMessageType { get; set; }
        #endregion

        /// <summary>
        /// Only an id of exactly 0 counts. A null id gives false, because a lifted comparison with
        /// null is false.
        /// </summary>
        public bool IsSystemProperty => this.EndPointId == 0;

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.EndPoint;
        }

        /// <summary>
        /// Write-only setter for binders that supply the direction as a number. Enum.Parse on the
        /// decimal text accepts a value that is not defined and stores it unchanged, so
        /// DirectionName can then be null.
        /// </summary>
        public int DirectionValue { set { this.DirectionId = (Direction)Enum.Parse(typeof(Direction), value.ToString()); } }

        /// <summary>
        /// Gets the name of the direction.
        /// </summary>
        /// <value>The name of the direction.</value>
        public virtual string DirectionName { get { return Enum.GetName(typeof(Direction), this.DirectionId); } }

        /// <summary>
        /// Gets the name of the end point.
        /// </summary>
        /// <value>The name of the end point.</value>
        public virtual string EndPointTypeName { get { if (this.EndPointType != null) { return this.EndPointType.Name; } else { return string.Empty; } } }

        /// <summary>
        /// Event statistics are nullable so that "no data loaded" can be told apart from zero
        /// events.
        /// </summary>
        public long? EventCount { get; set; }

        public DateTime? EventFirstSeen { get; set; }

        public DateTime? EventLastSeen { get; set; }

        public List<LogPoint> LogPoints { get; set; }

        public int? ComponentTypeId { get; set; }
 
        public MessageEncodingType? MessageEncodingType { get; set; }

        public string ComponentTypeName { get; set; }

        public int? ComponentTypeIconSource { get; set; }

        public string ComponentTypeIconReference { get; set; }
 
        public string ComponentTypeDescription { get; set; }

        public string ComponentTypeCategory { get; set; }
    }

    /// <summary>
    /// Equality and hash use only EndPointId. All unsaved endpoints (null id) are therefore equal
    /// to each other, and Distinct keeps only one of them.
    /// </summary>
    public class EndPointComparer : global::System.Collections.Generic.IEqualityComparer<EndPoint>
    {
        /// <summary>
        /// Implements the IEqualityComparer Equals method. We simply check if the items are equal </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(EndPoint x, EndPoint y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x == null || y == null)
                return false;

            //Check whether Ids are equal 
            return x.EndPointId == y.EndPointId;
        }


        /// <summary>
        /// Implements the IEqualityComparer GetHashCode method. We need to use the id since we want to solve same item references saved in different collections
        /// </summary>
        /// <param name="obj">The object to hash</param>
        /// <returns></returns>
        public int GetHashCode(EndPoint obj)
        {
            // A null id hashes to 0, the same as id 0, which is consistent with Equals.
            return obj.EndPointId.GetHashCode();
        }

    }
}
