/*
 * Turns the Data of a collection response's items into a typed object by serializing it back to
 * JSON and deserializing it as T; every public method ends in the out-parameter ToObject, which
 * also reports the collection's Pagination.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.ApiCollection
{
    /// <summary>
    /// FUnctions to simplify the task of deserializing a collection of objects.
    /// </summary>
    public class ApiCollectionDto
    {
        [JsonPropertyName("Collection")]
        public CollectionDto Collection { get; set; }

        #region Extensions
        public T ToObject<T>()
        {
            PaginationDto pagination;
            return this.ToObject<T>(out pagination);
        }

        /// <summary>
        /// Collection must be non-null, as every path reads it. A generic T, e.g. List&lt;Foo&gt;,
        /// gets the Data of all items as one JSON array; any other T needs exactly one item, else
        /// default(T) comes back.
        /// </summary>
        public T ToObject<T>(out PaginationDto pagination)
        {
            if (typeof(T).IsGenericType)
            {
                List<object> objects = new List<object>();
                // A null Items list gives an empty result on this branch.
                Collection.Items?.ForEach(x => objects.Add(x.Data));
                pagination = Collection.Pagination;
                return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(objects))!;
            }
            else if (Collection.Items != null && Collection.Items.Count == 1) 
            {
                pagination = Collection.Pagination;
                return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(Collection.Items.First().Data))!;
            }
            
            pagination = Collection.Pagination;
            return default(T)!;
        }

        #endregion
        /// <summary>
        /// bool is not a generic type, so this needs exactly one item; zero or two items give
        /// false.
        /// </summary>
        public bool ToBoolean()
        {
            PaginationDto pagination;
            return this.ToObject<bool>(out pagination);
        }
    }
}
