/*
 * Converts the whole ApiCollection to a List<T> and replaces its items with new ones, one per
 * element, each holding only that typed object as Data.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebClientCore.Extensions;

public static class StronglyTypeItemDataExtensions
{
    public static void ConvertItemDataToType<T>(this ApiCollection apiCollection)
    {
        //Get Data from Collection
        var data = apiCollection.ToObject<List<T>>();

        //Clear existing items.
        apiCollection.Collection.Items = new List<Item>();

        //Re-populate Items
        foreach (var o in data)
        {
            apiCollection.Collection.Items.Add(new Item { Data = o });
        }
    }

}
