using Gallerel.Libraries.Model.Parcels.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Parcels
{
    /// <summary>
    /// Represents a parcel (shipped by truck) - containing data.
    /// </summary>
    public class Parcel
    {
        /// <summary>
        /// Dependencies stays null here; only the ParcelType constructor creates it.
        /// </summary>
        public Parcel()
        {
            Items = new List<object>();
        }

        /// <summary>
        /// Constructs a new Parcel with the specified ParcelType.
        /// </summary>
        /// <param name="ParcelTypeId">The parcel type identifier.</param>
        public Parcel(ParcelType ParcelTypeId)
        {
            Items = new List<object>();
            Dependencies = new List<ParcelType>();

            this.ParcelTypeId = ParcelTypeId;
        }

        /// <summary>
        /// The ParcelTypeId describing which configuration setting has been changed.
        /// </summary>
        public ParcelType ParcelTypeId { get; set; }
        /// <summary>
        /// As a string value - in readable form.
        /// </summary>
        public string ParcelTypeName { get { return Enum.GetName(typeof(ParcelType), ParcelTypeId); } }

        /// <summary>
        /// Configuration items.
        /// </summary>
        public List<Object> Items { get; set; }

        /// <summary>
        /// List of dependencies on other parcels.
        /// </summary>
        public List<ParcelType> Dependencies { get; set; }

        /// <summary>
        /// The number of items, if any, of distributed configuration.
        /// </summary>
        [JsonIgnore]
        public int Count { get { if (Items != null) return Items.Count; else return 0; } }

        /// <summary>
        /// Converts Items to T by a JSON round trip. A generic T, e.g. List&lt;Foo&gt;, receives
        /// every item as an array. Any other T is filled only when there is exactly one item;
        /// otherwise default(T) is returned.
        /// </summary>
        public T ToObject<T>()
        {
            if (typeof(T).IsGenericType)
            {
                List<Object> result = new List<Object>();
                Items?.ForEach(x => { result.Add(x); });
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(result));
            }
            else
            {
                if (Items != null && Items.Count == 1)
                {
                    return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(Items.FirstOrDefault()));
                }
            }
            return default(T);
        }
    }
}
