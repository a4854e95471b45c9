using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Plain DTO with no config base class, so the audit fields are declared here directly.
    /// </summary>
    [Serializable()]
    public class ExternalInstance
    {
        public ExternalInstance()
        {
        }

        /// <summary>
        /// Null means the instance is not saved yet. Zero marks a system instance.
        /// </summary>
        public int? ExternalInstanceId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name of the external instance.</value>
        [global::System.ComponentModel.DataAnnotations.Required]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// URI to the instance
        /// </summary>
        public string URI { get; set; }

        /// <summary>
        /// Stale record identifier
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [online].
        /// </summary>
        /// <value><c>true</c> if [online]; otherwise, <c>false</c>.</value>
        public bool IsAlive { get; set; }

        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime Changed { get; set; }

        /// <summary>
        /// True only when the id is exactly 0. A null id gives false.
        /// </summary>
        public bool IsSystemProperty => this.ExternalInstanceId == 0;
    }

    /// <summary>
    /// Equality uses only ExternalInstanceId. Unsaved instances with a null id are equal to each
    /// other.
    /// </summary>
    public class ExternalInstanceComparer : global::System.Collections.Generic.IEqualityComparer<ExternalInstance>
    {
        /// <summary>
        /// Implements the IEqualityComparer Equals method. We simply check if the items are equal </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(ExternalInstance x, ExternalInstance y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x == null || y == null)
                return false;

            //Check whether Ids are equal 
            return x.ExternalInstanceId == y.ExternalInstanceId;
        }


        /// <summary>
        /// Implements the IEqualityComparer GetHashCode method. We need to use the id since we want to solve same item references saved in different collections
        /// </summary>
        /// <param name="obj">The object to hash</param>
        /// <returns></returns>
        public int GetHashCode(ExternalInstance obj)
        {
            // A null id hashes to 0, the same as id 0.
            return obj.ExternalInstanceId.GetHashCode();
        }

    }
}
